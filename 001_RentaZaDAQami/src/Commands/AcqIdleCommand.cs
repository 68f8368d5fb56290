/*
 * Base for commands that may run only while acquisition is idle: CanExecute checks the acquisition
 * service state, and each state change re-raises CanExecuteChanged so bound controls query it
 * again.
 */
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.Service;
using System.Windows;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Commands
{
    public abstract class AcqIdleCommand : AsyncCommand
    {
        public AcqIdleCommand()
        {
            // Subscribed weakly so the service does not keep the command alive; the string must
            // match the service's event name.
            WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(
                App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);
        }

        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            this.FireCanExecuteChangedEvent();
        }

        public override bool CanExecute(object parameter)
        {
            return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
        }

        protected MainWindowViewModel MainWindowViewModel
        {
            get
            {
                return Application.Current.MainWindow.DataContext as MainWindowViewModel;
            }
        }
    }
}
