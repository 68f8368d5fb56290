using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;
using NationalInstruments;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.ViewModels.ChannelModels.Data
{
    /// <summary>
    /// Presents one bit of a digital port as its own channel. It stores no samples: every read goes
    /// to the port's ChannelData and masks out this channel's bit, so value, count, offset and
    /// timestamps all follow the port.
    /// </summary>
    public class DigitalChannelData : ChannelDataBase
    {
        #region Public Methods

        public DigitalChannelData(int portIndex, ChannelData portData)
        {
            // Also sets StartTime and ScanRate from the port and subscribes to their changes.
            SetPortInfo(portIndex, portData);
        }

        public DigitalChannelData()

        {
            // With no port yet, the time info stays at these empty values until SetPortInfo is
            // called.
            StartTime = PrecisionDateTime.MinValue;
            ScanRate = 0;
        }

        /// <summary>
        /// Set the info about the port associated with this channel.
        /// </summary>
        /// <param name="portIndex"></param>
        /// <param name="portData"></param>
        public void SetPortInfo(int portIndex, ChannelData portData)
        {
            // Unhook from the old port first so a reassigned channel stops copying time info from
            // a port it no longer reads.
            if (_portData != null)
            {
                PropertyChangedEventManager.RemoveHandler(_portData, OnPortDataStartTimeChanged, "StartTime");
                PropertyChangedEventManager.RemoveHandler(_portData, OnPortDataScanRateChanged, "ScanRate");
            }

            _portData = portData;
            _portIndex = portIndex;
            // A bit index of 3 gives a mask of 0x8; the index must be 0..31 for the shift to pick
            // a real bit.
            _portMask = 1 << _portIndex;


            if (_portData != null)
            {
                // Write StartTime and ScanRate together under the time lock so a reader never sees
                // one port's start time with another port's rate.
                lock (TimeInfoLock)
                {
                    StartTime = _portData.StartTime;
                    ScanRate = _portData.ScanRate;
                }
                // The weak event manager keeps the port from holding this channel alive through
                // the subscription.
                PropertyChangedEventManager.AddHandler(_portData, OnPortDataStartTimeChanged, "StartTime");
                PropertyChangedEventManager.AddHandler(_portData, OnPortDataScanRateChanged, "ScanRate");
            }
        }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Copies the StartTime or ScanRate of the port data to this channel when it changes.
        /// </summary>
        private void OnPortDataScanRateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ScanRate = _portData.ScanRate;
        }

        private void OnPortDataStartTimeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            StartTime = _portData.StartTime;
        }
        #endregion

        /// <summary>
        ///     gets the synchronization object for this channel data.
        ///     Subclasses should override this so that channel specific datalocks can be used as necessary.
        /// </summary>
        internal override ReaderWriterLockSlim DataLock
        {
            // Sharing the port's lock means a read of this channel blocks the port's writers,
            // because the samples live in the port's buffer.
            get
            {
                //if we haven't been told about our parent yet, just return our temp lock
                if (_portData == null)
                    return _tempLock;

                //otherwise, return the lock object for our parent
                return _portData.DataLock;
            }
        }

        //The Port index on the device for this channel.
        public int PortIndex
        {
            get { return _portIndex; }
        }

        //The bitmask used on the port data to get the value for this channel.
        //This is equal to 1 << PortIndex
        public int PortMask
        {
            get { return _portMask; }
        }

        /// <summary>
        /// Returns 0 or 1 for this bit, or NaN when there is no port or the port has no value at
        /// that index.
        /// </summary>
        public override double GetDataPoint(long index)
        {
            if (_portData == null)
                return double.NaN;

            double portData = _portData.GetDataPoint(index);
            if (double.IsNaN(portData))
                return double.NaN;

            // Get the bits for this channel port from the Port data.
            return (((uint)portData & _portMask) >> _portIndex);
        }

        /// <summary>
        /// Returns all data of the port after applying masking to erase the data from other channels.
        /// </summary>
        public override IList<double> GetAllAvailableData()
        {
            return ReadLock(() =>
            {
                var retData = new List<double>();
                if (_portData == null)
                    return retData;
                foreach (double portData in _portData.UnsafeData)
                {
                    //mask it so only data for this channel is stored
                    double masked = (double)(((uint)portData & _portMask) >> _portIndex);
                    retData.Add(masked);
                }
                return retData;
            });
        }

        /// <summary>
        /// Returns the absolute index of the first sample whose bit matches the level asked for.
        /// Values below 0.5 count as low, the rest as high. Returns 0 when nothing matches, the
        /// same as a match at the very start.
        /// </summary>
        public override long GetIndexOfClosestValue(double value)
        {
            return ReadLock(() =>
            {
                if (_portData == null)
                    return 0;

                CircularBuffer<double> data = _portData.UnsafeData;

                for (int i = 0; i < data.Count; i++)
                {
                    double portData = data[i];

                    // This is left unshifted because only zero versus nonzero matters here.
                    long pValue = (uint)portData & _portMask;
                    if (value < 0.5)
                    {
                        if (pValue == 0)
                            return (i + UnsafeStartIndexOffset);
                    }
                    else
                    {
                        if (pValue != 0)
                            return (i + UnsafeStartIndexOffset);
                    }
                }

                return 0;
            });
            
        }

        /// <summary>
        /// startIndex is absolute. Subtracting the port offset turns it into a buffer position, so
        /// the caller must keep the range inside the data that is held.
        /// </summary>
        public override IList<double> GetRange(long startIndex, int count)
        {
            return ReadLock(() =>
            {
                var retData = new List<double>();
                // Returns an empty list after Clear until new data arrives, even though the port
                // buffer may still hold old samples.
                if (_portData == null || !_portDataValid)
                    return retData;
                CircularBuffer<double> data = _portData.UnsafeData;

                for (int i = 0; i < count; i++)
                {
                    // For example, with an offset of 1000 and startIndex 1005, the reads begin at
                    // buffer slot 5.
                    double portData = data[(int)(i + startIndex - UnsafeStartIndexOffset)];
                    double masked = (double)(((uint)portData & _portMask) >> _portIndex);
                    retData.Add(masked);
                }
                return retData;
            });
        }

        /// <summary>
        ///     returns the timestamps at the specified location
        /// </summary>
        /// <param name="startIndex">the index that indicates where to start in the data</param>
        /// <param name="count">the number of items to retrieve</param>
        /// <returns>the timestamps of the data</returns>
        private IList<double> GetTimeStamps(long startIndex, int count)
        {
            return ReadLock(() => UnsafeTimeStamps.GetRange((int)(startIndex - UnsafeStartIndexOffset), count));            
        }

        /// <summary>
        /// Detemines the start index offset for this channel, synthesizing it from the parent port
        /// </summary>
        internal override long UnsafeStartIndexOffset
        {
            get
            {
                //if we don't have a valid data reference, simply return 0
                if (_portData == null || !_portDataValid)
                    return 0;

                //otherwise, return the same offset as the port
                return _portData.UnsafeStartIndexOffset;
            }
        }

        /// <summary>
        ///     provides the ability to decimate timestamped digital input data
        /// </summary>
        /// <param name="startTime">the absolute time of the first data point to include</param>
        /// <param name="endTime">the absolute time of the last data point to include</param>
        /// <param name="targetCount">the goal for the number of points that should be returned</param>
        /// <param name="data">the data</param>
        /// <param name="timeStamps">the timestamps</param>
        public override void GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime,
                                              int targetCount, out IList<double> data, out IList<double> timeStamps)
        {
            // Timestamped data is decimated by time. Regularly sampled data must use the
            // interval-based overload.
            if (!IsIrregularTiming)
                throw new InvalidOperationException("For channels with regular timing, use the other version of GetDecimatedData");

            List<double> internalData = null;
            List<double> internalTimeStamps = null;

            ReadLock(() =>
            {
                // A missing port, an empty or backward time window, or a target count below 1 all
                // give empty output rather than an exception.
                if (_portData == null || endTime <= startTime || targetCount < 1)
                {
                    internalData = new List<double>();
                    internalTimeStamps = new List<double>();
                    return;
                }

                if (UnsafeCount < 1)
                {
                    internalData = new List<double>();
                    internalTimeStamps = new List<double>();
                    return;
                }

                long startIndex = UnsafeIndexFromAbsoluteTime(startTime, false).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1);

                long endIndex = UnsafeIndexFromAbsoluteTime(endTime, true).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1);
                // The decimator works on the whole port buffer and the relative times in seconds.
                // It is given the mask and the index so it extracts this bit itself.
                Decimator.DecimateTimestampedDigitalData(targetCount, _portData.UnsafeData, _portData.UnsafeTimeStamps, RelativeFromAbsoluteTime(startTime).TotalSeconds,
                                                         RelativeFromAbsoluteTime(endTime).TotalSeconds, _portMask,
                                                         _portIndex, out internalData, out internalTimeStamps);
            });


            data = internalData;
            timeStamps = internalTimeStamps;
        }

        /// <summary>
        ///     provides the ability to decimate non-timestamped digital input data
        /// </summary>
        /// <param name="startTime">the absolute time of the first data point to include</param>
        /// <param name="endTime">the absolute time of the last data point to include</param>
        /// <param name="targetCount">the goal for the number of points that should be returned</param>
        /// <param name="interval">the actual decimation interval that was used for the data</param>
        /// <param name="startTimeOffset">specifies the relative time of the first data point</param>
        /// <returns>the decimated data</returns>
        public override IList<double> GetDecimatedData(PrecisionDateTime startTime, PrecisionDateTime endTime,
                                                       int targetCount, out double interval, out double startTimeOffset)
        {
            if (IsIrregularTiming)
                throw new InvalidOperationException("For channels with irregular timing, use the other version of GetDecimatedData");

            IList<double> res = null;

            double internalInterval = 0;
            double internalStartTimeOffset = 0;

            res = ReadLock(() =>
            {
                if (_portData == null || endTime <= startTime || targetCount < 1)
                {
                    internalInterval = 1;
                    internalStartTimeOffset = 0;
                    return new List<double>();
                }

                // If no data is available
                if (UnsafeCount < 1)
                {
                    internalInterval = 1;
                    internalStartTimeOffset = 0;
                    return new List<double>();
                }

                // The clamped absolute index is turned back into a position within the port
                // buffer.
                int startIndex = (int)(UnsafeIndexFromAbsoluteTime(startTime, false).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1) - UnsafeStartIndexOffset);

                int endIndex =
                    (int)(UnsafeIndexFromAbsoluteTime(endTime, true).Clamp(UnsafeStartIndexOffset, UnsafeCount - 1) - UnsafeStartIndexOffset);

                int indexCount = endIndex - startIndex + 1;

                if (indexCount < 1)
                {
                    internalInterval = 1;
                    internalStartTimeOffset = 0;
                    return new List<double>();
                }

                // The division is integer, done before the assignment, so the interval is
                // truncated. For example, 1000 samples with a target of 100 give 20, while 40
                // samples with a target of 100 give 0.
                internalInterval = (indexCount * 2) / targetCount;

                if (internalInterval > 1.0)
                {
                    // Aligning the start to a multiple of the interval keeps the bins in the same
                    // place as the view scrolls. For example, with an interval of 20, a start of
                    // 47 becomes 40.
                    startIndex -= startIndex % (int)internalInterval;
                }

                // Tells the plot how far the first returned sample lies from the requested start
                // time, after the alignment.
                internalStartTimeOffset = startTime.Subtract(UnsafeAbsoluteTimeFromIndex(startIndex + UnsafeStartIndexOffset)).TotalSeconds;


                // The interval passed here is the truncated whole number.
                return Decimator.DecimateDigitalData((int)internalInterval, _portData.UnsafeData, startIndex, indexCount, _portMask, _portIndex);
            });

            interval = internalInterval;
            startTimeOffset = internalStartTimeOffset;
            return res;

        }

        /// <summary>
        ///     gets the timestamps associated with this channel data
        /// </summary>
        internal override CircularBuffer<double> UnsafeTimeStamps
        {
            get
            {
                if (_portData == null || !_portDataValid)
                    return new CircularBuffer<double>(0);

                return _portData.UnsafeTimeStamps;
            }
        }


        public override bool Any()
        {
            //If there is a port with data, then we have data.
            return _portData != null && _portDataValid && _portData.Any();
        }


        internal override long UnsafeCount
        {
            get
            {
                if (_portData != null && _portDataValid)
                    return _portData.UnsafeCount;

                return 0;
            }
        }


        #region Protected Methods
        public override void AddData(IList<double> data)
        {
            // The incoming data is ignored because the port already holds the samples. This only
            // marks the port data as valid again and raises a notice that the available range
            // changed.
            _portDataValid = true;
            RaiseAvailableDataRangeChanged(false);
        }

        public override void AddData(IList<double> data, IList<double> timeStamps)
        {
            _portDataValid = true;
            RaiseAvailableDataRangeChanged(false);
        }

        public override void Clear()
        {
            // Samples stay in the port buffer. This channel just stops reporting them until the
            // next AddData call.
            _portDataValid = false;
            RaiseAvailableDataRangeChanged(true);
        }


        #endregion

        #region Private members

        /// <summary>
        /// Volatile because the acquisition thread writes this flag while UI readers check it
        /// without the lock.
        /// </summary>
        private volatile bool _portDataValid;
        private int _portIndex;
        private int _portMask = 0x1;
        private ChannelData _portData;


        //this is the ReaderWriterLockSlim used by this object if it doesn't have a valid reference
        //to the port data.
        private readonly ReaderWriterLockSlim _tempLock = new ReaderWriterLockSlim();

        #endregion
    }
}
