using System.Windows.Input;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;


namespace RentaZa.DAQami.ViewModels.StatusBar
{
    /// <summary>
    /// Represents the view model for the logging disabled warning, which is displayed
    /// on the status bar in the main window when log to disk is disabled.
    /// </summary>
    public class LoggingDisabledWarningViewModel : ViewModel
    {
        #region Data

        private ICommand _purchaseButtonCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingDisabledWarningViewModel"/> class.
        /// </summary>
        public LoggingDisabledWarningViewModel()
        {
            _purchaseButtonCommand = new DelegateCommand(DoPurchaseCommand);
        }

        #endregion

        #region Private Methods

        private void DoPurchaseCommand(object obj)
        {
            // No state is kept here; each press just opens the purchase page again.
            LicensingService.LaunchPurchasePage();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the purchase button command.
        /// </summary>
        public ICommand PurchaseCommand
        {
            get
            {
                return _purchaseButtonCommand;
            }
        }

        #endregion
    }
}
