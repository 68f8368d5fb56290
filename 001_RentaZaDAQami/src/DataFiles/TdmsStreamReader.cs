/*
 * Streams sample data out of a TDMS file in fixed-size chunks and hands each chunk to subscribers
 * as events raised on the caller's synchronization context. The constructor opens the file once to
 * build a TdmsDataFileInfo. BeginRead then reopens the file on a background task, turns the
 * optional relative start and end times into per-subsystem index ranges through GetReadIndices and
 * the EnsurePointBounds helper, and walks those ranges in chunks. Each channel chunk goes through
 * an IProgress to DataAvailable. ReadCompleted is raised once the task ends, and an IOException is
 * kept in ReadError rather than thrown.
 */
using NationalInstruments.Tdms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace RentaZa.DAQami.DataFiles
{
    public class TdmsStreamReader : IDataFileStreamReader
    {
        /// <summary>
        /// Number of points read per channel on each pass of the chunk loop; the last chunk of a
        /// range may be smaller.
        /// </summary>
        const int READ_CHUNK_SIZE = 10000;

        /// <summary>
        /// Built once in the constructor and shared by FileInfo, GetReadIndices and the background
        /// read, which takes its subsystem list from it.
        /// </summary>
        private TdmsDataFileInfo _fileInfo;
        /// <summary>
        /// Set to true only in BeginRead's finally block, so a read that is still running does not
        /// count as complete.
        /// </summary>
        private bool _readComplete;
        /// <summary>
        /// Holds an IOException raised during the background read; any other exception reaches the
        /// caller awaiting BeginRead instead.
        /// </summary>
        private Exception _readError;
        private string _path;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// if nobody subscribes.
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable = (sender, data) => { };
        public event EventHandler<ReadCompletedEventArgs> ReadCompleted = (sender, data) => { };

        public TdmsStreamReader(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }

            _path = path;

            TdmsFileOptions options = new TdmsFileOptions();
            options.Access = TdmsFileAccess.Read;

            // With the start time left at 0 and the end at infinity, GetReadIndices takes its fast
            // path and returns each subsystem's full range.
            this.RelativeReadEndTime = double.PositiveInfinity;

            // The file is opened here only long enough to read its metadata; BeginRead opens its
            // own handle to read the data.
            using (TdmsFile tdmsFile = new TdmsFile(path, options))
            {
                // Create the file info object so that handlers of the 'Initialized' event
                // can access it.
                _fileInfo = new TdmsDataFileInfo(tdmsFile);
            }
        }

        public TdmsDataFileInfo FileInfo
        {
            get
            {
                return _fileInfo;
            }
        }

        /// <summary>
        /// Seconds from the earliest subsystem start time, which is the zero point GetReadIndices
        /// uses for every subsystem.
        /// </summary>
        public double RelativeReadStartTime
        {
            get;
            set;
        }

        public double RelativeReadEndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Must be awaited on a thread with a SynchronizationContext, because Progress captures
        /// that context and sends each DataAvailable chunk back to it. Set the relative read times
        /// before calling, since GetReadIndices reads them once the background task starts.
        /// </summary>
        public async Task BeginRead(double configVersion)
        {
            if (configVersion < 3.1)
            {
                throw new InvalidOperationException("Invalid config file version.");
            }

            if (SynchronizationContext.Current == null)
            {
                throw new InvalidOperationException("BeginRead must be called from a thread with a SynchronizationContext.");
            }

            if (_readComplete)
            {
                throw new InvalidOperationException("BeginRead may only be called once. Create a new reader to start again.");
            }

            // The progress object will invoke the callback on the UI thread.
            IProgress<DataAvailableEventArgs> progress = new Progress<DataAvailableEventArgs>(OnDataAvailable);

            // Run the data read on a background thread so as not to hog the UI thread.
            Action processData = () =>
            {
                TdmsFileOptions options = new TdmsFileOptions();
                options.Access = TdmsFileAccess.Read;

                // In case the TDMS file is already open in Excel.
                // Read short circuits if the file can't be opened/read. Consumers
                // should use ReadError to check for an error after the read completes.
                using (TdmsFile file = new TdmsFile(_path, options))
                {
                    // To keep memory requirements to a minimum, limit to 1 million data points.

                    long maxDataCount = Math.Min(1000000, _fileInfo.Subsystems.Max(subsystem => subsystem.MaxDataCount));

                    // A subsystem whose range is (-1, -1) has nothing in the requested window and
                    // is skipped in every pass.
                    Dictionary<TdmsSubsystemInfo, Tuple<long, long>> readStartAndEndIndices = GetReadIndices(file);

                    // Loop by data chunks to improve memory usage.
                    for (long currentIndex = 0; currentIndex < maxDataCount; currentIndex += READ_CHUNK_SIZE)
                    {
                        int numCurrentChunkItems;

                        foreach (TdmsSubsystemInfo subsystem in _fileInfo.Subsystems)
                        {
                            TdmsChannelGroup channelGroup = file.GetChannelGroup(subsystem.Name);
                            TdmsChannelCollection channels = channelGroup.GetChannels();

                            long subsystemReadStartIndex = readStartAndEndIndices[subsystem].Item1;
                            long subsystemReadEndIndex = readStartAndEndIndices[subsystem].Item2;

                            if (subsystemReadStartIndex == -1 && subsystemReadEndIndex == -1)
                            {
                                continue;
                            }

                            if (currentIndex + subsystemReadStartIndex >= subsystem.MaxDataCount)
                            {
                                // The index is out-of-bounds; this means that this subsystem has finished.
                                continue;
                            }

                            // End index is inclusive, hence the +1. With range (100, 250) and
                            // currentIndex 0 this gives 151, so the chunk holds 151 points rather
                            // than 10000.
                            long numRemainingItems = subsystemReadEndIndex - currentIndex - subsystemReadStartIndex + 1;

                            if (numRemainingItems <= 0)
                            {
                                continue;
                            }

                            // Remaining counts at or above int.MaxValue cannot be cast to int, but
                            // they are always larger than the chunk size anyway.
                            if (numRemainingItems < int.MaxValue)
                            {
                                numCurrentChunkItems = Math.Min(READ_CHUNK_SIZE, (int)numRemainingItems);
                            }
                            else
                            {
                                numCurrentChunkItems = READ_CHUNK_SIZE;
                            }

                            long chunkStartIndex = currentIndex + subsystemReadStartIndex;

                            if (subsystem.IsIrregularTiming)
                            {
                                // The first channel is always the time channel for irregularly-timed data.
                                IList<double> time = channels[0].GetData<double>(chunkStartIndex, numCurrentChunkItems);

                                for (int i = 1; i < subsystem.ChannelCount; ++i)
                                {
                                    TdmsChannel channel = channels[i];

                                    // Skip reading further into the data if the file is being written to and
                                    // the data is getting ahead of the reads.
                                    long channelDataCount = channel.DataCount;
                                    // If the channel holds fewer points than the chunk asks for,
                                    // only the points present are read. A zero or negative result
                                    // means the channel has no data at this offset, and the
                                    // channel is skipped.
                                    int numItemsForCurrentChannel = (int)Math.Min(numCurrentChunkItems, channelDataCount - chunkStartIndex);

                                    if (numItemsForCurrentChannel > 0)
                                    {
                                        IList<double> data = channel.GetData<double>(currentIndex + subsystemReadStartIndex, numItemsForCurrentChannel);

                                        // The time list and the data list are cut to the shorter
                                        // length so the reported pairs line up one to one. The
                                        // shortened time list is then kept for the channels that
                                        // follow.
                                        if (data.Count < time.Count)
                                        {
                                            // The file is being written to. Get the minimum number of items
                                            // from the time and data.
                                            time = time.ToList().GetRange(0, data.Count);
                                        }
                                        else if (data.Count > time.Count)
                                        {
                                            data = data.ToList().GetRange(0, time.Count);
                                        }

                                        // The first flag is true only for the first chunk, at
                                        // currentIndex 0, so a consumer can reset its state for a
                                        // channel.
                                        progress.Report(new DataAvailableEventArgs(currentIndex == 0, subsystem.ChannelKeys[i], data, time, chunkStartIndex, subsystem.ScanRate, subsystem.StartTime));
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < subsystem.ChannelCount; ++i)
                                {
                                    TdmsChannel channel = channels[i];

                                    // Skip reading further into the data if the file is being written to and
                                    // the data is getting ahead of the reads.
                                    long channelDataCount = channel.DataCount;
                                    int numItemsForCurrentChannel = (int)Math.Min(numCurrentChunkItems, channelDataCount - chunkStartIndex);

                                    if (numItemsForCurrentChannel > 0)
                                    {
                                        IList<double> data = channel.GetData<double>(chunkStartIndex, numItemsForCurrentChannel);

                                        // Regularly timed channels carry no time list; the
                                        // consumer can rebuild times from the start index, the
                                        // scan rate and the start time.
                                        progress.Report(new DataAvailableEventArgs(currentIndex == 0, subsystem.ChannelKeys[i], data, chunkStartIndex, subsystem.ScanRate, subsystem.StartTime));
                                    }
                                }
                            }
                        }
                    }
                }
            };

            try
            {
                // The read runs on a pool thread. Because of the await, the finally block and
                // ReadCompleted run back on the captured context.
                await Task.Run(processData);
            }
            catch (IOException readIOException)
            {
                // Catch the IOException in case the file is still being written to and the Excel
                // data recorder tries to read the partially written file.
                _readError = readIOException;
            }
            finally
            {
                // Runs even after a failure, so ReadCompleted is raised after a stored IOException
                // and also before any other exception reaches the awaiting caller.
                _readComplete = true;
                ReadCompleted(this, new ReadCompletedEventArgs());
            }
        }

        /// <summary>
        /// Maps each subsystem to an inclusive (start, end) index pair, or to (-1, -1) when it has
        /// nothing in the window.
        /// </summary>
        private Dictionary<TdmsSubsystemInfo, Tuple<long, long>> GetReadIndices(TdmsFile file)
        {
            Dictionary<TdmsSubsystemInfo, Tuple<long, long>> readIndices = new Dictionary<TdmsSubsystemInfo, Tuple<long, long>>();

            IList<TdmsSubsystemInfo> subsystems = _fileInfo.Subsystems;
            // Every subsystem's times are measured from this earliest start, which lines them up
            // on one shared timeline.
            DateTime acqStartTime = subsystems.Min(subsystem => subsystem.StartTime);

            double readStartRelativeTime = RelativeReadStartTime;
            double readEndRelativeTime = RelativeReadEndTime;

            // Fast path for the default window: the whole data range of every subsystem, with no
            // search.
            if (readStartRelativeTime == 0 && double.IsInfinity(readEndRelativeTime))
            {
                foreach (TdmsSubsystemInfo subsystem in subsystems)
                {
                    readIndices[subsystem] = new Tuple<long, long>(0, subsystem.MaxDataCount - 1);
                }
                return readIndices;
            }

            foreach (TdmsSubsystemInfo subsystem in subsystems)
            {
                TdmsChannelGroup channelGroup = file.GetChannelGroup(subsystem.Name);

                if (subsystem.IsIrregularTiming)
                {
                    readIndices[subsystem] = GetReadIndicesSwPaced(subsystem, channelGroup, acqStartTime, readStartRelativeTime, readEndRelativeTime);
                }
                else
                {
                    readIndices[subsystem] = GetReadIndicesHwPaced(subsystem, acqStartTime, readStartRelativeTime, readEndRelativeTime);
                }
            }

            return readIndices;
        }

        /// <summary>
        /// Software-paced data has no fixed rate, so the window is found by binary search on the
        /// time channel, which is channel 0. The window is first shifted into the subsystem's own
        /// time frame, and the channel's first and last time values act as the subsystem bounds.
        /// </summary>
        private static Tuple<long, long> GetReadIndicesSwPaced(TdmsSubsystemInfo subsystem, TdmsChannelGroup channelGroup, DateTime acqStartTime, double acqReadStartTime, double acqReadEndTime)
        {
            long startIndex;
            long endIndex;

            TdmsChannel timeChannel = channelGroup.GetChannels()[0];

            // With a single timestamp there is nothing to search, so that one point is the range.
            if (timeChannel.DataCount == 1)
            {
                return new Tuple<long, long>(0, 0);
            }

            double subsystemStartTime;
            double readStartTime;
            double readEndTime;

            subsystemStartTime = subsystem.StartTime.Subtract(acqStartTime).TotalSeconds;

            readStartTime = acqReadStartTime - subsystemStartTime;
            readEndTime = acqReadEndTime - subsystemStartTime;

            startIndex = timeChannel.BinarySearch<double>(readStartTime, true);
            endIndex = timeChannel.BinarySearch<double>(readEndTime, false);

            return EnsurePointBounds(startIndex, endIndex, TdmsExtensions.First<double>(timeChannel), TdmsExtensions.Last<double>(timeChannel), readStartTime, readEndTime, subsystem.MaxDataCount);
        }

        /// <summary>
        /// Hardware-paced indices follow from time times scan rate. Example: at 100 Hz, with the
        /// subsystem starting 2 s after the acquisition, a window of 3.0 to 4.5 s becomes 1.0 to
        /// 2.5 s, giving start ceil(100) = 100 and end floor(250) = 250.
        /// </summary>
        private static Tuple<long, long> GetReadIndicesHwPaced(TdmsSubsystemInfo subsystem, DateTime acqStartTime, double acqReadStartTime, double acqReadEndTime)
        {
            if (subsystem.MaxDataCount == 1)
            {
                return new Tuple<long, long>(0, 0);
            }

            long startIndex;
            long endIndex;

            double subsystemStartTime;
            double subsystemEndTime;
            double readStartTime;
            double readEndTime;

            subsystemStartTime = subsystem.StartTime.Subtract(acqStartTime).TotalSeconds;
            subsystemEndTime = subsystem.EndTime.Subtract(acqStartTime).TotalSeconds;

            readStartTime = acqReadStartTime - subsystemStartTime;
            readEndTime = acqReadEndTime - subsystemStartTime;

            // Ceiling for the start and floor for the end keep both indices on samples inside the
            // window.
            startIndex = (long)Math.Ceiling(readStartTime * subsystem.ScanRate);
            // The Min keeps an infinite end time from turning into an overflowing index;
            // EnsurePointBounds then clamps the result to MaxDataCount - 1.
            endIndex = (long)Math.Floor(Math.Min(readEndTime * subsystem.ScanRate, subsystem.MaxDataCount));

            // Here the subsystem times and the window are both measured from the acquisition
            // start, unlike the software-paced call, which uses subsystem-relative times.
            return EnsurePointBounds(startIndex, endIndex, subsystemStartTime, subsystemEndTime, acqReadStartTime, acqReadEndTime, subsystem.MaxDataCount);
        }

        /// <summary>
        /// Turns raw computed indices into a usable inclusive range. The bounds arguments only need
        /// to share one time frame with each other.
        /// </summary>
        private static Tuple<long, long> EnsurePointBounds(long startIndex, long endIndex, double subsystemStartTime, double subsystemEndTime, double readStartTime, double readEndTime, long dataCount)
        {
            if (endIndex - startIndex < 1)
            {
                // If the read interval is too small to get a point after the floor() and ceil()
                // calculations, get the point belonging to the high-end value.
                if (subsystemStartTime > readEndTime || subsystemEndTime < readStartTime)
                {
                    // The 'current' scan doesn't overlap with the requested range at all. End the read.
                    return new Tuple<long, long>(-1, -1);
                }

                // Exactly one sample falls in the window, so a neighbour is added to give two
                // points. For example, (5, 5) becomes (4, 6), while a match on the last index
                // becomes (dataCount - 2, dataCount - 1).
                if (startIndex == endIndex)
                {
                    // Return the single point within the read interval.
                    // If the point is the last point (or first point), just get the previous (or next) point.
                    if (startIndex == dataCount - 1)
                    {
                        startIndex -= 1;
                    }
                    else if (startIndex == 0)
                    {
                        endIndex += 1;
                    }
                    else
                    {
                        startIndex -= 1;
                        endIndex += 1;
                    }

                    return new Tuple<long, long>(startIndex, endIndex);
                }

                // The end is below the start when the window falls between two samples. At 10 Hz,
                // a window of 0.42 to 0.48 s gives start 5 and end 4, which are swapped to (4, 5),
                // the two samples around the window.
                long tempEndIndex = endIndex;
                endIndex = startIndex;
                startIndex = tempEndIndex;

                return new Tuple<long, long>(startIndex, endIndex);
            }

            // Clamping keeps the range inside the stored data, e.g. an end of MaxDataCount becomes
            // MaxDataCount - 1.
            endIndex = Math.Min(endIndex, dataCount - 1);
            startIndex = Math.Max(0, startIndex);

            // Check that after adjusting for out-of-bound indices we still have a range greater than 0.
            if (endIndex <= startIndex)
            {
                return new Tuple<long, long>(-1, -1);
            }

            return new Tuple<long, long>(startIndex, endIndex);
        }

        #region IDataFileStreamReader Implementation
        public bool ReadComplete
        {
            get
            {
                return _readComplete;
            }
        }

        public Exception ReadError
        {
            get
            {
                return _readError;
            }
        }
        #endregion

        /// <summary>
        /// Called by Progress on the captured context, so DataAvailable handlers run there and not
        /// on the background read thread.
        /// </summary>
        private void OnDataAvailable(DataAvailableEventArgs results)
        {
            DataAvailable(this, results);
        }
    }
}
