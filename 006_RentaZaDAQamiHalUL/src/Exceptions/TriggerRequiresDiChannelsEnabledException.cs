using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when attempting to prepare a scan using a DI subsystem needed by triggers
    /// configured to use that subsystem when no DI channels are configured for input
    /// </summary>
    public class TriggerRequiresDiChannelsEnabledException : BoardNumException
    {
        /// <summary>
        /// Carries only the board number of the device that failed.
        /// </summary>
        public TriggerRequiresDiChannelsEnabledException(int boardNum) : base(boardNum)
        {

        }       
    }
}
