/*
 * Abstract progress type with no members; only subclasses can be instantiated.
 */
namespace RentaZa.DAQami.Hal.Scan
{
    public abstract class ScanProgress
    {
        protected ScanProgress()
        {

        }
    }

}
