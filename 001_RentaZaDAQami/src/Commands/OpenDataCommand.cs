/*
 * Opens the data file named by the string parameter through the history data service and returns
 * its success flag.
 */
using System.Threading.Tasks;

namespace RentaZa.DAQami.Commands
{
	public class OpenDataCommand : AcqIdleCommand
	{
		protected override async Task<object> DoExecuteAsync( object parameter )
		{
			var filePath  = parameter as string;
			var openOk    = await App.Services.HistoryDataService.OpenDataFileAsync( filePath, false );

			return openOk;
		}
	}
}
