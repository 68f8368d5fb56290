using System;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    /// <summary>
    /// Calculates scan rate limits for a Basic device.
    /// </summary>
    public class BasicAiScanRateLimitsCalculator : ScanRateLimitsCalculator
    {
        private ULAiChannelGroup _channelGroup;
        private bool _requiresContiguousChannels;
        private DeviceCaps _devCaps;

        public BasicAiScanRateLimitsCalculator(ULAiChannelGroup channelGroup, DeviceCaps devCaps)
        {
            _channelGroup = channelGroup;
            _devCaps = devCaps;

            // hook some events
            foreach (var channel in channelGroup)
            {
                channel.IsActiveChanged += OnChannelIsActiveChanged;
            }

            UpdateLimits();
        }

        private void UpdateLimits()
        {
            AiCapsSubsystem ai = _devCaps.Ai;

            // Channels must form one contiguous block when the gain queue is unsupported or when
            // the queue itself requires contiguous channels.
            _requiresContiguousChannels = (!ai.ScaleQueueSupport || ai.QueueRequiresContiguousChannels);

            // no hw pacing, scan limits max not adjusted by active channels
            if (!ai.IsPacerSupported)
            {
                // Without a hardware pacer, both hardware paced limits are reported as zero and
                // the overall range is the software paced range.
                UpdateLimits(
                    ai.MinSoftwarePacedScanRate,
                    ai.MaxSoftwarePacedScanRate,

                    ai.MinSoftwarePacedScanRate,
                    ai.MaxSoftwarePacedScanRate,

                    0d,
                    0d);

                return;
            }

            // if simultaneous is not supported, maximum scan rate may vary depending on the number of active channels
            // (as a device's Maximum Throughput is shared across all channels)
            var maxHwPacedScanRate = GetMaxHwPacedScanRate();

            double minScanRate = ai.MinSoftwarePacedScanRate;
            double maxScanRate = maxHwPacedScanRate;
            double minSWPacedScanRate = ai.MinSoftwarePacedScanRate;
            // The software paced maximum is shared among active channels, e.g. 100 S/s over 4
            // active channels gives 25. With no active channel this divides a double by zero,
            // giving infinity, or NaN when the maximum is also zero.
            double maxSWPacedScanRate = ai.MaxSoftwarePacedScanRate / _channelGroup.Count(
                channel => channel.IsActive);

            double minHWPacedScanRate = ai.MinHardwarePacedScanRate;
            double maxHWPacedScanRate = maxHwPacedScanRate;

            UpdateLimits(minScanRate, maxScanRate, minSWPacedScanRate, maxSWPacedScanRate, minHWPacedScanRate, maxHWPacedScanRate);
        }

        private double GetMaxHwPacedScanRate()
        {
            // if a device supports simultaneous acquisition, the max throughput sampling rate
            // is always the maximum rate
            if (_devCaps.Ai.SimultSupport)
            {
                // Simultaneous sampling does not split throughput among channels, so the channel
                // count plays no part.
                return _devCaps.Ai.MaxHardwarePacedScanRate;
            }

            // if the device requires contiguous channels, the number of channels being used is the High channel - Low
            // channel
            // otherwise, it's number of active channels
            int numActiveChannels;
            if (_requiresContiguousChannels)
            {
                // Contiguous devices scan every channel between the lowest and highest active one,
                // so inactive channels in that span still consume throughput.
                numActiveChannels = GetContiguousActiveChannelCount();
            }
            else
            {
                numActiveChannels = _channelGroup.Count(channel => channel.IsActive);
            }

            double maxThroughput = _devCaps.Ai.MaxThroughput;

            // a zero channel count means all channels are off (not scanning).
            if (numActiveChannels == 0)
            {
                return _devCaps.Ai.MaxHardwarePacedScanRate;
            }
            // Throughput is split per channel but never exceeds the device's paced maximum, e.g.
            // 400000 throughput over 8 channels gives 50000, capped by MaxHardwarePacedScanRate.
            return Math.Min(maxThroughput / numActiveChannels, _devCaps.Ai.MaxHardwarePacedScanRate);
        }

        /// <summary>
        /// Only channels present when the calculator was constructed are subscribed; the handlers
        /// are never removed.
        /// </summary>
        private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
        {
            // update the limits whenever an individual channel's IsActive changes
            // they must be done this way because of the type of limits calculation used for Basic devices
            UpdateLimits();
        }

        private int GetContiguousActiveChannelCount()
        {
            var activeChannels = _channelGroup.Where(channel => channel.IsActive);

            // no active channels found, so count is 0
            if (!activeChannels.Any())
            {
                return 0;
            }

            // With active channels 2 and 5, the count is 5 - 2 + 1 = 4, because 3 and 4 are
            // scanned too.
            return activeChannels.Max(channel => channel.ChannelNumber) - 
                activeChannels.Min(channel => channel.ChannelNumber) + 1;
        }
    }
}
