using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs when a hardware start trigger is set up for a channel
    /// group whose scan rate is below the lowest hardware-paced rate.
    /// </summary>
    public class ScanRateTooLowForTriggerException : BoardNumException
    {
        /// <summary>
        /// Carries the channel group, the lowest rate the trigger allows and the board number.
        /// </summary>
        public ScanRateTooLowForTriggerException(HalChannelGroup channelGroup, double minRate, int boardNum) : base(boardNum)
        {
            ChannelGroup = channelGroup;
            MinRate = minRate;
        }

        public HalChannelGroup ChannelGroup
        {
            get;
            private set;
        }

        public double MinRate
        {
            get;
            private set;
        }
    }
}
