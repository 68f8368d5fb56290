/*
 * Lets a signal expose its preferred scan rate as a read-only value.
 */
namespace RentaZa.DAQami.Hal.UL.OutputSignals
{
    public interface IScanBasedSignal
    {
        double IdealScanRate { get; }
    }
}
