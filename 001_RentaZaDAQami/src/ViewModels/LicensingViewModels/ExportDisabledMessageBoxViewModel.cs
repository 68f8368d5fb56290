/*
 * View model for the export-disabled message box whose only behaviour is a Purchase command,
 * created once in the constructor, that opens the purchase page through LicensingService.
 */
using RentaZa.DAQami.Controls;
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.LicensingViewModels
{
    public class ExportDisabledMessageBoxViewModel : ViewModel
    {
        private ICommand _purchaseButtonCommand;

        public ExportDisabledMessageBoxViewModel()
        {
            _purchaseButtonCommand = new DelegateCommand(DoPurchaseCommand);
        }

        private void DoPurchaseCommand(object obj)
        {
            LicensingService.LaunchPurchasePage();
        }

        public ICommand PurchaseCommand
        {
            get { return _purchaseButtonCommand; }
        }
    }
}
