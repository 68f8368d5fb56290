/*
 * View model for the dialog shown when the trial period ends, offering an OK command and a
 * Purchase command. OK writes the suppression preference only when SuppressDialog is checked and
 * then sets DialogResult to true; Purchase opens the purchase page and leaves the dialog result
 * unchanged.
 */
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.LicensingViewModels
{
    public class TrialPeriodCompleteDialogViewModel : ViewModel
    {
        #region data members
        private bool _suppressDialog;
        private ICommand _purchaseCommand;
        private ICommand _okButtonCommand;
        private bool? _dialogResult;
        #endregion

        #region Constructor
        public TrialPeriodCompleteDialogViewModel()
        {
            _okButtonCommand = new DelegateCommand(DoOkButtonCommand);
            _purchaseCommand = new DelegateCommand(DoPurchaseCommand);
        }

        private void DoOkButtonCommand(object obj)
        {
            if (SuppressDialog)
            {
                // Only ever sets the preference to true; leaving the box unchecked doesn't clear
                // an earlier suppression.
                App.Services.Preferences.SuppressTrialCompleteDialog.Value = true;
            }
            // Set after the preference write so the stored choice is in place before the result
            // notification is raised.
            DialogResult = true;
        }

        private void DoPurchaseCommand(object obj)
        {
            LicensingService.LaunchPurchasePage();
        }
        #endregion

        #region Dependency Properties
        public bool SuppressDialog
        {
            get { return _suppressDialog; }
            set
            {
                if (_suppressDialog != value)
                {
                    _suppressDialog = value;
                    OnPropertyChanged("SuppressDialog");
                }
            }
        }
        #endregion

        #region Command Properties
        public ICommand PurchaseCommand
        {
            get
            {
                return _purchaseCommand;
            }
        }
        public ICommand OkButtonCommand
        {
            get
            {
                return _okButtonCommand;
            }
        }
        #endregion

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => DialogResult);
                }
            }
        }
    }
}
