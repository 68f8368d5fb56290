/*
 * Derives AI scan-rate limits from the selected data rate of each counted channel plus a fixed
 * per-channel switching time. The constructor subscribes to each channel's IsActiveChanged and
 * SelectedDataRateChanged events, and either one reruns UpdateLimits. UpdateLimits passes the
 * computed maximum, together with the device AI caps, to the base ScanRateLimitsCalculator. Every
 * channel in the group is cast to IDataRateChannel, so each one must implement it.
 */
namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RentaZa.DAQami.Hal.Channels;
    using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;

    #endregion

    /// <summary>
    /// Defines the min, max, and resolution of the input scan rate based upon the channels
    /// in the channel group.
    /// </summary>
    public class DataRateAiScanRateLimitsCalculator : ScanRateLimitsCalculator
    {
        #region Consts
        /// <summary>
        /// Added to each channel's sample period when summing the time one scan takes.
        /// </summary>
        private const double SWITCHING_TIME = .64E-3; // 640 us
        #endregion // Consts

        #region Fields
        private ULAiChannelGroup _channelGroup;

        /// <summary>
        /// True when the device cannot scale a channel queue or its queue must be contiguous. In
        /// that case every channel between the lowest and highest active numbers counts toward the
        /// scan time.
        /// </summary>
        private bool _requiresContiguousChannels;

        /// <summary>
        /// Reference to the device capabilities.
        /// </summary>
        private DeviceCaps _devCaps;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataRateAiScanRateLimitsCalculator"/> class.
        /// </summary>
        /// <param name="channelGroup">The channel group.</param>
        /// <param name="devCaps">The device caps.</param>
        public DataRateAiScanRateLimitsCalculator(ULAiChannelGroup channelGroup, DeviceCaps devCaps)
        {

            this._devCaps = devCaps;
            this._channelGroup = channelGroup;

            foreach (IHalChannel channel in channelGroup)
            {
                channel.IsActiveChanged += OnChannelIsActiveChanged;
                ((IDataRateChannel)channel).SelectedDataRateChanged += OnChannelSelectedDataRateChanged;
            }

            var aiCaps = devCaps.Ai;
            this._requiresContiguousChannels = !aiCaps.ScaleQueueSupport || aiCaps.QueueRequiresContiguousChannels;
            
            this.UpdateLimits();
        }
        #endregion

        #region Events
        private void OnChannelSelectedDataRateChanged(object sender, EventArgs e)
        {
            this.UpdateLimits();
        }

        private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
        {
            this.UpdateLimits();
        }
        #endregion //Events

        #region Private Methods
        private void UpdateLimits()
        {
            var aiCaps = this._devCaps.Ai;

            double maxScanRate = this.GetMaxScanRate();

            // The overall maximum is the computed rate without a cap. The software-paced maximum
            // and the hardware-paced maximum are each the smaller of their device limit and that
            // rate.
            this.UpdateLimits(
                aiCaps.MinSoftwarePacedScanRate,
                this.GetMaxScanRate(),
                aiCaps.MinSoftwarePacedScanRate,
                Math.Min(aiCaps.MaxSoftwarePacedScanRate, maxScanRate),
                aiCaps.MinHardwarePacedScanRate,
                Math.Min(aiCaps.MaxThroughput, maxScanRate));
        }

        private double GetMaxScanRate()
        {
            IList<IHalChannel> activeChannels;
            if (this._requiresContiguousChannels)
            {
                activeChannels = this.GetContiguousActiveChannels();
            }
            else
            {
                activeChannels = this.GetActiveChannels();
            }

            if (activeChannels.Count == 0)
            {
                return this._devCaps.Ai.MaxThroughput;
            }

            // Example: two channels at 100 samples per second each take 0.01 + 0.00064 = 0.01064
            // s, a total of 0.02128 s, so the maximum is about 47 scans per second.
            double totalTime = 0;
            foreach (IHalChannel chan in activeChannels)
            {
                var dataChan = (IDataRateChannel)chan;
                totalTime += (1.0 / dataChan.SelectedDataRate + SWITCHING_TIME);
            }

            return 1.0 / totalTime;
        }

        private IList<IHalChannel> GetActiveChannels()
        {
            List<IHalChannel> activeChannels = new List<IHalChannel>();

            foreach (IHalChannel channel in this._channelGroup)
            {
                if (channel.IsActive)
                {
                    activeChannels.Add(channel);
                }
            }

            return activeChannels;
        }

        private IList<IHalChannel> GetContiguousActiveChannels()
        {
            List<int> activeChannels = new List<int>();

            foreach (IHalChannel channel in this._channelGroup)
            {
                if (channel.IsActive)
                {
                    activeChannels.Add(channel.ChannelNumber);
                }
            }

            // No active channel yields an empty array, which GetMaxScanRate treats as the
            // no-channel case and answers with the maximum throughput.
            if (activeChannels.Count < 1)
            {
                return new IHalChannel[] { };
            }

            List<IHalChannel> continguousChannels = new List<IHalChannel>();

            // Inactive channels between the extremes are included. Active channels 1 and 4 yield
            // channels 1, 2, 3 and 4, each looked up through the group indexer by its number, so
            // the gaps add their own data-rate time.
            for (int activeChannel = activeChannels.Min(); activeChannel <= activeChannels.Max(); activeChannel++)
            {
                continguousChannels.Add(this._channelGroup[activeChannel]);
            }

            return continguousChannels;
        }
        #endregion //Private Methods
    }
}
