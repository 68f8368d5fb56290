/*
 * Backs the popup menu that adds displays. It lists every known display type and offers a command
 * that takes one of them as its parameter. The command creates that type's display model, gives it
 * a name no display in the selected tab already uses, and adds it on a new row after that tab's
 * existing rows. A close-popups event from the shared aggregator, subscribed in the constructor,
 * closes the menu by clearing IsOpen.
 */
namespace RentaZa.DAQami.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using Telerik.Windows.Controls;
    using ViewModels.Displays;
    using Views;

    public class DisplayMenuViewModel : ViewModel
    {
        private ICommand _addDisplayCommand;

        private bool _isOpen;

        private readonly ReadOnlyObservableCollection<DisplayType> _availableDisplayTypes;

        public DisplayMenuViewModel()
        {
            // Copies the display type list into an observable collection and exposes it read-only,
            // so bound views can list the entries but not add or remove them.
            _availableDisplayTypes =
                new ReadOnlyObservableCollection<DisplayType>(new ObservableCollection<DisplayType>(DisplayTypes.AllDisplayTypes));
            
            CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Subscribe(OnClosePopupsEvent);
            _addDisplayCommand = new DelegateCommand(DoAddDisplay);
        }

        private void DoAddDisplay(object obj)
        {
            // The command parameter must be a DisplayType; any other object makes this cast throw.
            DisplayType displayTypeVM = (DisplayType)obj;
            DisplayPanelViewModel tabVm = MainWindowViewModel.DisplayTabs.SelectedTab;

            DisplayModel displayModel = displayTypeVM.CreateDisplayModel();
            displayModel.Name = CreateInstanceName(displayTypeVM.Name, tabVm.DisplayRows);
            // Passing the current row count as the index places the new display after the last
            // existing row.
            tabVm.AddDisplayToNewRow(tabVm.DisplayRows.Count, displayModel);
        }

        internal static string CreateInstanceName(string baseName, IList<DisplayRowViewModel> displayRows)
        {
            string name = baseName;

            string evaluatedName = name;
            int nameCount = 0;
            // Tries the bare name first, then appends a counter starting at zero: if Chart and
            // Chart_0 are taken, the result is Chart_1. With no rows the base name comes back
            // unchanged.
            while (IsNameUnique(evaluatedName, displayRows) == false)
            {
                evaluatedName = String.Format("{0}_{1}", name, nameCount++);
            }

            return evaluatedName;
        }

        private static bool IsNameUnique(string name, IList<DisplayRowViewModel> displayRows)
        {
            // evaluate the display names...
            foreach (DisplayRowViewModel displayRow in displayRows)            
            {
                foreach (DisplayModel displayModel in displayRow.Displays)
                {
                    // The comparison is ordinal and case-sensitive, so chart and Chart count as
                    // different names.
                    if (displayModel.Name.Equals(name))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public ICommand AddDisplayCommand
        {
            get { return _addDisplayCommand; }
        }

        public ReadOnlyObservableCollection<DisplayType> AvailableDisplayTypes
        {
            get { return _availableDisplayTypes; }
        }

        /// <summary>
        /// Gets or sets whether the popup menu is open
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;
                    OnPropertyChanged(() => IsOpen);
                }
            }
        }

        private void OnClosePopupsEvent(object parameter)
        {
            IsOpen = false;
        }

    }
}
