/*
 * Backs a dialog for renaming a display tab. The edited name starts as the tab's current header
 * but is kept apart from it, so the header changes only when the OK command runs. The command is
 * enabled only while the name has non-whitespace text, and Name's setter re-queries that state on
 * each change.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays
{
    public class RenameTabDialogViewModel : ViewModel
    {
        private DisplayPanelViewModel _tab;
        private string _name;
        private bool? _dialogResult;
        private DelegateCommand _okButtonCommand;

        public RenameTabDialogViewModel(DisplayPanelViewModel tab)
        {
            _tab = tab;
            _name = tab.Header;
            _okButtonCommand = new DelegateCommand(DoOkButtonCommand, CanDoOkButtonCommand);
        }

        private bool CanDoOkButtonCommand(object obj)
        {
            return !string.IsNullOrWhiteSpace(Name);
        }

        /// <summary>
        /// Repeats the whitespace check because Execute can be called without a CanExecute query.
        /// On success it writes the header and sets DialogResult to true.
        /// </summary>
        private void DoOkButtonCommand(object obj)
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                _tab.Header = Name;
                DialogResult = true;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                    _okButtonCommand.InvalidateCanExecute();
                }
            }
        }
        public ICommand OkButtonCommand { get { return _okButtonCommand; } }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                var field = _dialogResult;
                
                if (field != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => DialogResult);
                }
            }
        }
    }
}
