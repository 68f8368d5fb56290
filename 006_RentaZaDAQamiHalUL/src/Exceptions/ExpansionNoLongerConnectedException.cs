using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when a board reports fewer channels than its capabilities expect, because an expansion board has been removed
    /// </summary>
    public class ExpansionNoLongerConnectedException : BoardNumException
    {
        /// <summary>
        /// Carries only the board number of the device that failed.
        /// </summary>
        public ExpansionNoLongerConnectedException(int boardNum) : base(boardNum)
        {

        }
    }
}
