using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// What a data file holds for one channel group (one subsystem of one device).
    /// </summary>
    public class TdmsSubsystemInfo
    {
        public TdmsSubsystemInfo(string name, DateTime startTime, DateTime endTime, double scanRate, bool isIrregularTiming,
                                 IList<int> channelKeys, long maxDataCount)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            ScanRate = scanRate;
            IsIrregularTiming = isIrregularTiming;
            ChannelKeys = channelKeys;
            MaxDataCount = maxDataCount;
        }

        /// <summary>
        /// Name of the channel group in the file.
        /// </summary>
        public string Name { get; private set; }

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Time of the last sample of the longest channel.
        /// </summary>
        public DateTime EndTime { get; private set; }

        public double ScanRate { get; private set; }

        /// <summary>
        /// When true the first channel of the group holds the time stamps (seconds from StartTime)
        /// of the samples.
        /// </summary>
        public bool IsIrregularTiming { get; private set; }

        /// <summary>
        /// ChannelKey of each channel of the group, by channel position; the time stamp channel has -1.
        /// </summary>
        public IList<int> ChannelKeys { get; private set; }

        /// <summary>
        /// Number of channels in the group, the time stamp channel included.
        /// </summary>
        public int ChannelCount
        {
            get { return ChannelKeys.Count; }
        }

        /// <summary>
        /// Sample count of the longest channel.
        /// </summary>
        public long MaxDataCount { get; private set; }
    }
}
