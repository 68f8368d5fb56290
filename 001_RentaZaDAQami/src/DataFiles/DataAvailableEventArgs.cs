using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// One block of samples read from a data file for one channel.
    /// </summary>
    public class DataAvailableEventArgs : EventArgs
    {
        public DataAvailableEventArgs(bool isFirstPacket, int channelNumber, IList<double> data,
                                      long startIndex, double scanRate, DateTime startTime)
            : this(isFirstPacket, channelNumber, data, null, startIndex, scanRate, startTime)
        {
        }

        /// <summary>
        /// Adds the per-sample time stamps of irregularly timed data.
        /// </summary>
        public DataAvailableEventArgs(bool isFirstPacket, int channelNumber, IList<double> data, IList<double> timeStamps,
                                      long startIndex, double scanRate, DateTime startTime)
        {
            IsFirstPacket = isFirstPacket;
            ChannelNumber = channelNumber;
            Data = data;
            TimeStamps = timeStamps;
            StartIndex = startIndex;
            ScanRate = scanRate;
            StartTime = startTime;
        }

        /// <summary>
        /// True for the first block of a channel.
        /// </summary>
        public bool IsFirstPacket { get; private set; }

        /// <summary>
        /// The key the channel was stored under, looked up in the data file channel map.
        /// </summary>
        public int ChannelNumber { get; private set; }

        public IList<double> Data { get; private set; }

        public IList<double> TimeStamps { get; private set; }

        /// <summary>
        /// True exactly when time stamps were given.
        /// </summary>
        public bool IsIrregularTiming
        {
            get { return TimeStamps != null; }
        }

        /// <summary>
        /// Index of the first sample of Data within the channel's series.
        /// </summary>
        public long StartIndex { get; private set; }

        public double ScanRate { get; private set; }

        public DateTime StartTime { get; private set; }
    }
}
