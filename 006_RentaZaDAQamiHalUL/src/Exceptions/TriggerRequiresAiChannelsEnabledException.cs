using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when attempting to prepare a scan using an AI subsystem needed by triggers configured to use that subsystem when no AI channels are enabled
    /// </summary>
    public class TriggerRequiresAiChannelsEnabledException : BoardNumException
    {
        /// <summary>
        /// Carries only the board number of the device that failed.
        /// </summary>
        public TriggerRequiresAiChannelsEnabledException(int boardNum) : base(boardNum)
        {

        }
    }
}
