/*
 * Opens the configuration at the path given as the parameter and returns the success flag; a
 * non-string parameter is passed on as null.
 */
using System.Threading.Tasks;

namespace RentaZa.DAQami.Commands
{
	public class OpenConfigCommand : AcqIdleCommand
	{
		protected override async Task<object> DoExecuteAsync( object parameter )
		{
			var filePath  = parameter as string;
			var openOk    = await App.Services.ConfigManager.OpenConfigAsync( filePath );

			return openOk;
		}
	}
}
