using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when attempting to prepare a scan using a CI subsystem needed by triggers configured to use that subsystem when no CI channels are enabled
    /// </summary>
    public class TriggerRequiresCiChannelsEnabledException : BoardNumException
    {
        /// <summary>
        /// Carries only the board number of the device that failed.
        /// </summary>
        public TriggerRequiresCiChannelsEnabledException(int boardNum) : base(boardNum)
        {

        }
    }
}
