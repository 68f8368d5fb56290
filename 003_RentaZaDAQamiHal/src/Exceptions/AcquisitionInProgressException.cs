/*
 * Board-numbered exception with no custom message; it keeps the default Exception text.
 */
namespace RentaZa.DAQami.Hal.Exceptions
{
    public class AcquisitionInProgressException : BoardNumException
    {
        public AcquisitionInProgressException(int boardNum)
            : base(boardNum)
        {

        }
    }
}
