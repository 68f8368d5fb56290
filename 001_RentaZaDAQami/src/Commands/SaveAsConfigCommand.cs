/*
 * Awaits the configuration manager's save-as operation and always returns null as the command
 * result.
 */
using System.Threading.Tasks;

namespace RentaZa.DAQami.Commands
{
	public class SaveAsConfigCommand : AcqIdleCommand
	{
		protected override async Task<object> DoExecuteAsync( object parameter )
		{
			await App.Services.ConfigManager.SaveAsConfig();
			return null;
		}
	}
}
