/*
 * Works out the input scan-rate limits for a composite input group from the device caps and from
 * which of the group's channels are active. The constructor subscribes to IsActiveChanged on every
 * channel the group holds at that moment. Each change reruns UpdateLimits, which hands the
 * recomputed values to the base ScanRateLimitsCalculator.
 */
namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    #region Using

    using System;
    using System.Linq;

    using RentaZa.DAQami.Hal.Channels;
    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.Channels;
    using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;

    #endregion

    /// <summary>
    /// Calculates the scan rate limits for a composite input.
    /// </summary>
    public class CompositeInputScanRateCalculator : ScanRateLimitsCalculator
    {
        private readonly CompositeInChannelGroup _channelGroup;
        private readonly DeviceCaps _devCaps;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeInputScanRateCalculator"/> class.
        /// </summary>
        /// <param name="channelGroup">The channel group.</param>
        /// <param name="devCaps">The device caps.</param>
        public CompositeInputScanRateCalculator(CompositeInChannelGroup channelGroup, DeviceCaps devCaps)
        {
            this._channelGroup = channelGroup;
            this._devCaps = devCaps;

            foreach (IHalChannel channel in channelGroup)
            {
                channel.IsActiveChanged += this.OnChannelIsActiveChanged;
            }

            this.UpdateLimits();
        }

        private void UpdateLimits()
        {
            var compiCaps = this._devCaps.Compi;

            var maxScanRate = this.GetMaxScanRate();

            var minHwPacedScanRate = compiCaps.MinHardwarePacedScanRate;

            // The software-paced minimum is passed as both the first and third argument. The
            // computed maximum is passed as both the second and the last argument, so it serves as
            // the overall maximum and the hardware-paced maximum.
            this.UpdateLimits(compiCaps.MinSoftwarePacedScanRate, maxScanRate, compiCaps.MinSoftwarePacedScanRate, compiCaps.MaxSoftwarePacedScanRate, minHwPacedScanRate, maxScanRate);
        }

        private double GetMaxScanRate()
        {
            // With simultaneous AI support, the hardware-paced maximum is returned regardless of
            // which channels are active.
            if (this._devCaps.Ai.SimultSupport)
            {
                return this._devCaps.Compi.MaxHardwarePacedScanRate;
            }

            var compiCaps = this._devCaps.Compi;
            var ciCaps = this._devCaps.Ci;

            // The USB_CTR04 and USB_CTR08 share their rate limits between counter and digital input
            // channels instead of AI channels.
            if (this._devCaps.ProductId == (uint)Enums.ProductId.USB_CTR04 || this._devCaps.ProductId == (uint)Enums.ProductId.USB_CTR08)
            {
                // Example: a hardware-paced maximum of 1000 with two active counters gives
                // floor(1000/4) = 250. If an active digital input is also present, it gives
                // floor(1000/5) = 200. With no active counter, the maximum throughput is used.
                int ciActiveChannelCount = 0;
                if (this._channelGroup.CiChannelGroup != null)
                {
                    ciActiveChannelCount = this._channelGroup.CiChannelGroup.Count(channel => channel.IsActive);
                }
                bool hasDigInChannels = false;
                if (this._channelGroup.DigitalChannelGroup != null)
                {
                    hasDigInChannels = this._channelGroup.DigitalChannelGroup.Any(
                        channel => (channel.IsActive && ((ULDigitalChannel)channel).Direction == IODirection.Input));
                }
                if (hasDigInChannels && ciActiveChannelCount > 0)
                {
                    return Math.Floor(compiCaps.MaxHardwarePacedScanRate / (ciActiveChannelCount * 2 + 1));
                }
                else if (ciActiveChannelCount > 0)
                {
                    return Math.Floor(compiCaps.MaxHardwarePacedScanRate / (ciActiveChannelCount * 2));
                }
                else
                {
                    return compiCaps.MaxThroughput;
                }
            }

            // Otherwise the throughput is shared among the active AI channels. A throughput of
            // 400000 with 4 active channels gives 100000, which is then capped at the
            // hardware-paced maximum. No active AI channel, or no AI sub-group, yields the full
            // throughput.
            var aiactiveChannelCount = 0;
            if (this._channelGroup.AiChannelGroup != null)
            {
                aiactiveChannelCount = this._channelGroup.AiChannelGroup.Count(channel => channel.IsActive);
            }

            if (aiactiveChannelCount == 0)
            {
                return compiCaps.MaxThroughput;
            }

            return Math.Min(compiCaps.MaxThroughput / aiactiveChannelCount, compiCaps.MaxHardwarePacedScanRate);
        }

        private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
        {
            this.UpdateLimits();
        }
    }
}
