/*
 * Awaits saving the current configuration through the configuration manager and always returns
 * null.
 */
using System.Threading.Tasks;

namespace RentaZa.DAQami.Commands
{
	public class SaveConfigCommand : AcqIdleCommand
	{
		protected override async Task<object> DoExecuteAsync( object parameter )
		{
			await App.Services.ConfigManager.SaveCurrentConfig();
			return null;
		}
	}
}
