/*
 * Shows the getting-started window, passing the main window's DataContext and a null view model,
 * and returns the dialog's result as an already completed task; it keeps the idle-only rule.
 */
namespace RentaZa.DAQami.Commands
{
    using RentaZa.DAQami.Helpers;
    using RentaZa.DAQami.Views;
    using System.Threading.Tasks;
    using System.Windows;

    public class OpenGettingStartedCommand : AcqIdleCommand
    {
        public OpenGettingStartedCommand()
        {
        }

        protected override Task<object> DoExecuteAsync(object parameter)
        {
            var result = DialogManager.ShowDialog<GettingStartedWindow>(Application.Current.MainWindow.DataContext, null);
            return Task.FromResult<object>(result);
        }
    }
}
