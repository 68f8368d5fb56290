/*
 * Carries one chunk of loaded file data for a single input channel to progress handlers. It holds
 * the sample values with their starting index, scan rate and start time. It also flags whether
 * this is the first chunk, so handlers can reset state before appending. Every property is set
 * only in the constructors and read-only afterwards.
 */
using System;
using System.Collections.Generic;

using RentaZa.DAQami.Hal.Channels;

namespace RentaZa.DAQami.Service
{
    public class FileLoadProgressChangedEventArgs : EventArgs
    {

        #region Constructor Section

        /// <summary>
        /// Regular-timing form: TimeStamps stays null, so IsIrregularTiming is false and sample
        /// times follow from StartIndex and ScanRate.
        /// </summary>
        public FileLoadProgressChangedEventArgs(IHalInputChannel channel, IList<double> data, 
                                                long startIndex, double scanRate, DateTime startTime, bool isFirstPacket)
        {
            Channel = channel;
            Data = data;
            StartIndex = startIndex;
            ScanRate = scanRate;
            StartTime = startTime;
            IsFirstPacket = isFirstPacket;
        }

        /// <summary>
        /// Irregular-timing form: passing timestamps makes IsIrregularTiming true.
        /// </summary>
        public FileLoadProgressChangedEventArgs(IHalInputChannel channel, IList<double> data, IList<double> timeStamps,
                                                long startIndex, double scanRate, DateTime startTime, bool isFirstPacket)
        {
            Channel = channel;
            Data = data;
            StartIndex = startIndex;
            ScanRate = scanRate;
            StartTime = startTime;
            TimeStamps = timeStamps;
            IsFirstPacket = isFirstPacket;
        }

        #endregion Constructor Section

        #region Property Section

        public bool IsFirstPacket
        {
            get;
            private set;
        }

        /// <summary>
        /// True whenever TimeStamps is non-null, even if the list is empty; it does not check the
        /// length against Data.
        /// </summary>
        public bool IsIrregularTiming
        {
            get
            {
                return (TimeStamps != null);
            }
        }

        public IHalInputChannel Channel
        {
            get;
            private set;
        }

        public IList<double> Data
        {
            get;
            private set;
        }

        public IList<double> TimeStamps
        {
            get;
            private set;
        }

        public long StartIndex
        {
            get;
            private set;
        }

        public double ScanRate
        {
            get;
            private set;
        }

        public DateTime StartTime
        {
            get;
            private set;
        }

        #endregion Property Section
    }
}
