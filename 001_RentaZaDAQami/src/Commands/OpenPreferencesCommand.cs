/*
 * Shows the preferences window with the main window's DataContext and a null view model, only
 * while acquisition is idle, and returns its result as a completed task.
 */
namespace RentaZa.DAQami.Commands
{
    using RentaZa.DAQami.Helpers;
    using RentaZa.DAQami.Views.Preferences;
    using System.Threading.Tasks;
    using System.Windows;

    public class OpenPreferencesCommand : AcqIdleCommand
    {
        protected override Task<object> DoExecuteAsync(object parameter)
        {
            var result = DialogManager.ShowDialog<PreferencesWindow>(Application.Current.MainWindow.DataContext, null);
            return Task.FromResult<object>(result);
        }
    }
}
