using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when the range configured for a channel in the driver's board configuration no longer matches the range selected for it
    /// </summary>
    public class InstaCalRangeChangedException : BoardNumException
    {
        /// <summary>
        /// Carries only the board number of the device that failed.
        /// </summary>
        public InstaCalRangeChangedException(int boardNum) : base(boardNum)
        {

        }
    }
}
