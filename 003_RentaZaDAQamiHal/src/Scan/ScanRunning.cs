/*
 * Defines a ScanProgress subtype with no data of its own, usable with PrepAcq's progress argument.
 */
namespace RentaZa.DAQami.Hal.Scan
{
	public class ScanRunning : ScanProgress
	{
		public ScanRunning()
		{
		}
	}
}
