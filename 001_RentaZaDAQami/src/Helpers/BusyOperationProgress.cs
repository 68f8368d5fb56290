/*
 * Read-only pair of a status message and a progress percentage, both set by the constructor.
 */
namespace RentaZa.DAQami.Helpers
{
	public class BusyOperationProgress
	{
		public string Message { get; private set; }
		public double ProgressPercent { get; private set; }

		public BusyOperationProgress(string message, double progressPercent)
		{
			Message = message;
			ProgressPercent = progressPercent;
		}
	}
}
