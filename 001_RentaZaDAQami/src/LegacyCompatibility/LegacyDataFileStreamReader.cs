/*
 * Replays a legacy binary data file as a stream of per-channel sample chunks. BeginRead parses
 * records on a worker thread and gathers each channel's samples in a ChannelInfo cache keyed by
 * its GUID. It hands batched copies to a Progress instance created on the caller's synchronization
 * context, so DataAvailable fires on that thread. Batches go out at most about every 100 ms plus
 * once at the end, and ReadCompleted follows whether or not the read failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using RentaZa.DAQami.DataFiles;

namespace RentaZa.DAQami.LegacyCompatibility
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads 16 bytes and builds the Guid from them using the byte layout of the Guid(byte[])
        /// constructor.
        /// </summary>
        public static Guid ReadGuid(this BinaryReader reader)
        {
            return new Guid(reader.ReadBytes(16));
        }
    }

    public class LegacyDataFileStreamReader : IDataFileStreamReader
    {
        /// <summary>
        /// Minimum time between batched progress reports while reading; the final report is sent
        /// regardless.
        /// </summary>
        private const long UPDATE_POST_LIMIT_MS = 100L;
        private LegacyConfigFileInfo _configFileInfo;

        private string _path;
        private bool _readComplete;
        private Exception _readError;

        public event EventHandler<DataAvailableEventArgs> DataAvailable = delegate { };
        public event EventHandler<ReadCompletedEventArgs> ReadCompleted = delegate { };
        readonly Stopwatch _updatePostTimer = new Stopwatch();
        
        public LegacyDataFileStreamReader(string dataFilePath, LegacyConfigFileInfo fileInfo)
        {
            _configFileInfo = fileInfo;
            _path = dataFilePath;
        }

        public Exception ReadError
        {
            get {return _readError; }
        }

        public bool ReadComplete
        {
            get { return _readComplete; }
        }

        public async Task BeginRead(double configVersion)
        {
            // Only configuration versions below 1.0 use this legacy format; 1.0 and above are
            // rejected before any work starts.
            if(configVersion >= 1.0)
            {
                throw new InvalidOperationException("Invalid config file version.");
            }
            // Progress<T> captures the current context when it is created below, so without one
            // the updates would not be marshalled back to the calling thread.
            if (SynchronizationContext.Current == null)
            {
                throw new InvalidOperationException("BeginRead must be called from a thread with a SynchronizationContext.");
            }
            // A reader that has finished cannot be restarted; a new instance is needed.
            if(_readComplete)
            {
                throw new InvalidOperationException("BeginRead may only be called once. Create a new reader to start again.");
            }
            _readComplete = false;
            _readError = null;

            // This will post progress updates during read to the sync context we're being called on (the GUI thread will be our sync context)
            IProgress<IList<DataAvailableEventArgs>> progress = new Progress<IList<DataAvailableEventArgs>>(HandleDataUpdateProgress);

            // Only IOException is stored in ReadError; whatever the outcome, the finally block
            // marks the read complete and raises ReadCompleted after the await resumes on the
            // caller's context.
            try
            {
                //Read values from binary file
                await Task.Run(() =>
                {
                    //Dictionary of data cache associated with it's guid
                    IDictionary<Guid, ChannelInfo> channelInfo = new Dictionary<Guid, ChannelInfo>();
                    
                    _updatePostTimer.Restart();
                    // FileShare.ReadWrite lets the file be opened even while another handle still
                    // has it open for writing.
                    using (BinaryReader reader = new BinaryReader(File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {

                        //Consume binary file until there are no longer values to read.
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                        {
                            // Each record starts with 32 ignored bytes followed by the channel
                            // GUID.
                            reader.BaseStream.Position += 32; //UNUSED
                            Guid channel = reader.ReadGuid();
                            ChannelInfo ci;
                            // The first record for a channel supplies its start time and rate;
                            // later records skip those same 24 bytes, so every record header is 72
                            // bytes before the length field.
                            if (!channelInfo.TryGetValue(channel, out ci))
                            {
                                reader.BaseStream.Position += 8; //UNUSED 
                                long startTime = reader.ReadInt64();
                                double scanRate = reader.ReadDouble();
                                //new samples available
                                int channelNum = _configFileInfo.ChannelNumDictionary[channel];
                                // The start time is a DateTime binary value, and ScanRate stores
                                // the reciprocal of the file's value, so 1000.0 in the file
                                // becomes 0.001.
                                ci = new ChannelInfo(channelNum, DateTime.FromBinary(startTime),
                                    1.0/scanRate);
                                channelInfo.Add(channel, ci);
                            }
                            else
                            {
                                reader.BaseStream.Position += 24; //UNUSED
                               
                            }
                            // The length is in bytes and each sample is an 8-byte double, so a
                            // length of 80 appends 10 samples to the channel's cache.
                            int bufferSize = reader.ReadInt32();
                            for (int i = 0; i < (bufferSize/8); i++)
                            {
                                ci.DataCache.Add(reader.ReadDouble());
                            }

                            // A batch is sent only once more than 100 ms have passed since the
                            // last one, and the timer restarts after each report.
                            if(_updatePostTimer.ElapsedMilliseconds > UPDATE_POST_LIMIT_MS)
                            {
                                progress.Report(BuildProgressUpdate(channelInfo));
                                _updatePostTimer.Restart();
                            }
                        }
                        _updatePostTimer.Stop();
                        // Always report a final status update to ensure data is 100% updated even if it hasn't met the update interval threshold
                        progress.Report(BuildProgressUpdate(channelInfo));
                    }
                });
            }
            catch (IOException e)
            {
                _readError = e;
            }
            finally
            {
                _readComplete = true;
                ReadCompleted(this, new ReadCompletedEventArgs());
            }
        }

        /// <summary>
        /// Returns a list of populated data available event args, 1 per channel needing an update.
        /// </summary>
        private IList<DataAvailableEventArgs> BuildProgressUpdate(IDictionary<Guid, ChannelInfo> channelInfo)
        {
            // Runs on the worker thread; copying each cache into a fresh array before clearing it
            // gives the receiving thread its own data while reading continues.
            var ret = new List<DataAvailableEventArgs>();

            foreach (var kvp in channelInfo)
            {
                // Only produce an update for channels with more data
                if(kvp.Value.DataCache.Count > 0)
                {
                    var data = new Double[kvp.Value.DataCache.Count];
                    kvp.Value.DataCache.CopyTo(data);

                    //Build data available args arguement
                    DataAvailableEventArgs args = new DataAvailableEventArgs(
                        kvp.Value.NextStartIndex == 0,
                                                       kvp.Value.ChannelNum, 
                                                       data, 
                                                       kvp.Value.NextStartIndex,
                                                       kvp.Value.ScanRate, 
                                                       kvp.Value.StartTime);

                    ret.Add(args);

                    //Move start out.
                    kvp.Value.DataCache.Clear();
                    // Advancing by the batch length keeps indices continuous: a first batch of 10
                    // samples is sent at index 0 and flagged as the first, and the next batch
                    // starts at 10.
                    kvp.Value.NextStartIndex += data.Length;
                }
            }

            return ret;
        }

        /// <summary>
        /// Invoked by Progress&lt;T&gt; on the captured synchronization context, so DataAvailable
        /// handlers run on the thread that called BeginRead.
        /// </summary>
        private void HandleDataUpdateProgress(IList<DataAvailableEventArgs> results)
        {
            // For every update, proxy to the GUI thread
            // Need to iterate the list and call the event handlers manually; can't call DataAvailable(results) because event handler args type is mismatched
            foreach(var update in results)
            {
                DataAvailable(this, update);
            }
        }

        /// <summary>
        /// Per-channel state for one read: identity, timing, the samples gathered since the last
        /// report, and where the next batch starts.
        /// </summary>
        private class ChannelInfo
        {
            readonly List<double> _dataCache = new List<double>();

            public ChannelInfo(int channelNum, DateTime startTime, double scanRate)
            {
                ChannelNum = channelNum;
                StartTime = startTime;
                ScanRate = scanRate;
                NextStartIndex = 0;
            }

            public int ChannelNum { get; private set; }
            public double ScanRate { get; private set; }
            public DateTime StartTime { get; private set; }
            public int NextStartIndex { get; set; }
            public List<double> DataCache
            {
                get { return _dataCache; }
            }
        }
    }
}
