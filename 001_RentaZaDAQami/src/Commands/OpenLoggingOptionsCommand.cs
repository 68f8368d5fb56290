/*
 * Opens the logging options dialog when features are unlocked and shows the export-disabled
 * message box otherwise; whichever dialog appears, its result becomes the command result, wrapped
 * in an already completed task.
 */
namespace RentaZa.DAQami.Commands
{
    using RentaZa.DAQami.Helpers;
    using RentaZa.DAQami.Views;
    using RentaZa.DAQami.Views.Licensing;
    using System.Threading.Tasks;
    using System.Windows;

    public class OpenLoggingOptionsCommand : AcqIdleCommand
    {
        public OpenLoggingOptionsCommand()
        {
        }

        protected override Task<object> DoExecuteAsync(object parameter)
        {
            bool? result = null;
            if (App.Services.Licensing.FeaturesUnlocked)
            {
                result = DialogManager.ShowDialog<LoggingOptionsWindow>(Application.Current.MainWindow.DataContext, null);
            }
            else
            {
                // The locked path still yields a dialog result, unlike the export command, which
                // returns null.
                result = DialogManager.ShowDialog<ExportDisabledMessageBox>(Application.Current.MainWindow.DataContext, null);
            }
            return Task.FromResult<object>(result);
        }
    }
}
