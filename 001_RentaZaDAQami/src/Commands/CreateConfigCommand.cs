/*
 * Shows the new-configuration options dialog for the main window view model and returns the
 * dialog's result unchanged.
 */
using System.Threading.Tasks;

using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Views;

namespace RentaZa.DAQami.Commands
{
	public class CreateConfigCommand : AcqIdleCommand
	{
		protected override Task<object> DoExecuteAsync( object parameter )
		{
			var result = DialogManager.ShowDialog<NewConfigOptionsWindow>( MainWindowViewModel, null );
			return Task.FromResult<object>( result );
		}
	}
}
