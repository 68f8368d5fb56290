using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Helpers.Extensions;
using System.Text.RegularExpressions;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using NationalInstruments.Tdms;
using File = System.IO.File;

namespace RentaZa.DAQami.DataFiles {
	public class TdmsStreamWriter : IDisposable {
		private readonly string _path;
		private Task _writeDataTask;
		private TdmsFile _file;
		private readonly BlockingCollectionSlim<DataContainer> _dataToWrite = new BlockingCollectionSlim<DataContainer>();
		private readonly Dictionary<int, TdmsChannelInfo> _channels = new Dictionary<int, TdmsChannelInfo>();
		private volatile ExceptionDispatchInfo _writeThreadError;
		private bool _closed;
		private bool _isMultiDevice;
		private long _pendingDataCount;

		public const int FORMAT_VERSION = 1;
		public const int MAX_PENDING_DATA_COUNT = 40000000;
		private const long MAX_COUNT_TO_PROCESS = 0x186A0;
		private const double FLUSH_FILE_TIMER_DURATION_MS = 15000;

		// A reasonable number of packets for the size buffer we should have.
		public const int MAX_PENDING_PACKETS = 5;

		// we like to get a packet every 10th of a second
		public const double IDEAL_PACKETS_PER_SECOND = 10;

		// if the scan rate is lower than this, we should write packets immediately
		private const double WRITE_IMMEDIATE_SCAN_RATE_THRESHOLD = 1;

		public TdmsStreamWriter(string path, string projectXml, bool overwrite, bool isMultiDevice) {


            _path = path;
            _isMultiDevice = isMultiDevice;
            if (File.Exists(_path)) {
                if (overwrite) File.Delete(_path);
                else {
                    throw new IOException("The file " + _path + " already exists.");
                }
            }

            string dirName = Path.GetDirectoryName(_path);
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);

            // The short path is computed on the directory because GetShortPathName requires the
            // path to exist, and the file itself has not been created yet. The file name keeps its
            // original form, which is why an ArgumentException is mapped to a locale error.
            string shortDirName = CreateNonUnicodePath(dirName);
            string newPath = Path.Combine(shortDirName, Path.GetFileName(_path));

            try {
                TdmsFileOptions tdmsOptions = new TdmsFileOptions() {
                    BufferingDisabled = false,
                };
                _file = new TdmsFile(newPath, tdmsOptions) { AutoSave = false };
            } catch (ArgumentException) {
                throw new TdmsFileNameDoesNotMatchSystemLocaleException(Path.GetFileName(_path));
            }

            // The project XML is UTF-16 encoded, gzip-compressed and then Base64-encoded so it
            // fits in a TDMS string property. Readers must reverse all three steps.
            string projectXmlZipped = Convert.ToBase64String(Zip(projectXml));

            _file.AddProperty("FormatVersion", TdmsPropertyDataType.I32, FORMAT_VERSION);
            _file.AddProperty("UISettings", TdmsPropertyDataType.TdmsString, projectXmlZipped);
            // Properties are saved and the file is closed here, so a file with its settings exists
            // even if no samples ever arrive. The worker reopens it.
            _file.Save();
            _file.Close();

            _writeDataTask = TaskUtils.RunLongRunning(WriteDataThread);
		}

		private readonly object _pendingDataCountLock = new object();
		public long PendingDataCount {
			get {
				lock (_pendingDataCountLock) {
					return _pendingDataCount;
				}
			}
			private set {
				lock (_pendingDataCountLock) {
					_pendingDataCount = value;
				}
			}
		}

		[DllImport("kernel32.dll", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int GetShortPathName(string pathName, StringBuilder shortName, int cbShortName);

		/// <summary>Tdms can have a problem with paths that don't match the current locale, this method will return a path
		/// that is safe to use.</summary>
		private static string CreateNonUnicodePath(string path) {
			// from https://msdn.microsoft.com/en-us/library/aa364989(v=vs.85).aspx

			StringBuilder newPath = new StringBuilder(1024);

			// A zero return means failure. A return larger than the buffer, meaning the path did
			// not fit, is not checked.
			int length = GetShortPathName(path, newPath, newPath.Capacity);
			if (length == 0) {
				int errorCode = Marshal.GetLastWin32Error();
				throw new Exception("GetShortPathName failed, error code " + errorCode);
			}
			return newPath.ToString();
		}

		private static byte[] Zip(string str) {
			byte[] bytes = Encoding.Unicode.GetBytes(str);
			using (MemoryStream msi = new MemoryStream()) {
				// The GZipStream must be disposed before ToArray, otherwise the compressed trailer
				// is never written.
				using (var gs = new GZipStream(msi, CompressionMode.Compress))
					gs.Write(bytes, 0, bytes.Length);
				return msi.ToArray();
			}
		}

		/// <summary>
		/// This is the only thread that touches _file after the constructor, so the TDMS objects
		/// need no locking.
		/// </summary>
		private void WriteDataThread() {
			bool wroteData = false;
			bool flushFile = false;
			
			var timer = new System.Timers.Timer(FLUSH_FILE_TIMER_DURATION_MS);
			timer.Elapsed += (_, __) => flushFile = true;
			timer.Start();

			try {
				_file.Open();

				List<DataContainer> itemsList = new List<DataContainer>();
				TdmsBufferedWriter bufferedWriter = new TdmsBufferedWriter(_file);

				while (!_dataToWrite.IsAddingCompleted || _dataToWrite.Count > 0) {
					DataContainer data;
					// Returns false once adding is completed and the queue is empty. Leaving the
					// loop here still reaches FinalizeData.
					if (!_dataToWrite.TryTakeWait(out data))
						break;
					wroteData = true;
					itemsList.Add(data);

					long totalCount = data.Count;
					// Further items are taken without blocking until about 100000 samples are
					// batched, so several containers share one pass and one Save. One large
					// container can exceed this on its own.
					while (totalCount < MAX_COUNT_TO_PROCESS && _dataToWrite.TryTakeNoWait(out data)) {
						totalCount += data.Count;
						itemsList.Add(data);
					}

					bufferedWriter.AddData(itemsList);
					foreach (DataContainer item in itemsList)
						lock (_pendingDataCountLock)
							PendingDataCount -= item.Count;

					itemsList.Clear();

					// The timer sets the flag from a pool thread. Close and then Open pushes
					// written data to disk roughly every 15 s, so less is lost if the process
					// dies. The flag is not synchronized, so the flush may land one batch late.
					if (flushFile) {
						_file.Close();
						_file.Open();
						flushFile = false;
					}
				}
				// Partial packets left in each group are written here. If the loop throws they are
				// lost, and the error is handed to the caller's next AddData or Close.
				bufferedWriter.FinalizeData();
			}
			catch (Exception ex) {
				_writeThreadError = ExceptionDispatchInfo.Capture(ex);
			}
			finally {
				timer.Stop();
				if (_file.IsOpen)
					_file.Close();

				// A session that received no data leaves no file. Delete errors are ignored
				// because there is nothing to report them to.
				if (!wroteData) {
					try {
						File.Delete(_path);
						File.Delete(Path.ChangeExtension(_path, "tdms_index"));
					} catch { }
				}
			}
		}

		/// <summary>
		/// Allows for the project xml inside the data file to be updated even after the file data has been saved to the file.
		/// </summary>
		public static void UpdateProjectXml(string path, string projectXml) {
			if (!File.Exists(path))
				throw new FileNotFoundException("The data file does not exist", path);

			TdmsFileOptions tdmsOptions = new TdmsFileOptions();
			tdmsOptions.Access = TdmsFileAccess.ReadWrite;
			using (TdmsFile file = new TdmsFile(path, tdmsOptions)) {
				file.AutoSave = true;
				TdmsProperty prop = file.GetProperty("UISettings");
				// AutoSave on the opened file saves the change when the using block disposes it.
				// The value is stored exactly as passed, with no zipping, unlike the constructor.
				prop.SetValue<string>(projectXml);
			}
		}

		public void AddChannel(int channelKey, IHalInputChannel channel, IHalChannelGroup channelGroup, IHalDevice device, bool isIrregularTiming) {
            TdmsChannelInfo ci = new TdmsChannelInfo(channelKey, channel, channelGroup, device, _isMultiDevice, isIrregularTiming);
            _channels.Add(channelKey, ci);
		}

		public void AddData(int channelKey, IList<double> data) {
			// A failure on the write thread surfaces on the next AddData. Throw does not return,
			// so the reset after it never runs and every later call throws again.
			if (_writeThreadError != null) {
				_writeThreadError.Throw();
				_writeThreadError = null;
			}
            // The key must have been registered through AddChannel first, otherwise the dictionary
            // lookup throws.
            AddDataInternal(new DataContainer(_channels[channelKey], data));
		}

		public void AddData(int channelKey, IList<double> data, IList<double> timeStamps) {
			if (_writeThreadError != null) {
				_writeThreadError.Throw();
				_writeThreadError = null;
			}
            AddDataInternal(new DataContainer(_channels[channelKey], data, timeStamps));
		}

		private void AddDataInternal(DataContainer dataContainer) {
			// The count is raised before the item is queued, so the writer can never subtract more
			// than was added.
			lock (_pendingDataCountLock) {
				PendingDataCount += dataContainer.Count;

				_dataToWrite.Add(dataContainer);
				// The item is already queued when this throws, so the exception only signals
				// backpressure. The data is still written.
				if (PendingDataCount > MAX_PENDING_DATA_COUNT)
					throw new DiskWriteTooSlowException();
			}
		}

		#region TdmsBufferedWriter

		private class TdmsBufferedWriter {
			private TdmsFile _file;
			private readonly IList<BufferedChannelGroup> _immediateChannelGroups = new List<BufferedChannelGroup>();
			private readonly IList<BufferedChannelGroup> _nonImmediateChannelGroups = new List<BufferedChannelGroup>();
			private readonly IDictionary<IHalChannelGroup, BufferedChannelGroup> _channelGroupMap = new Dictionary<IHalChannelGroup, BufferedChannelGroup>();

			public TdmsBufferedWriter(TdmsFile file) {
				_file = file;
			}

			public void AddData(IList<DataContainer> dataItems) {
				foreach (var item in dataItems) {
					TdmsChannelInfo channelInfo = item.ChannelInfo;

					BufferedChannelGroup channelGroup = GetBufferedChannelGroup(channelInfo);
					channelGroup.AddData(item);
				}

				// we do this check until we don't write any more data
				while (CheckReadyAndWriteToFile());
			}

			/// <summary> Completely flush out the file from the channel group. Do not wait for full
			/// packets to arrive.</summary>
			public void FinalizeData() {
				foreach (KeyValuePair<IHalChannelGroup, BufferedChannelGroup> item in _channelGroupMap) {
					BufferedChannelGroup channelGroup = item.Value;
					channelGroup.WritePacket(true);
				}
				_file.Save();
			}

			private BufferedChannelGroup GetBufferedChannelGroup(TdmsChannelInfo channelInfo) {
				var halChannelGroup = channelInfo.ChannelGroup;

				if (!_channelGroupMap.ContainsKey(halChannelGroup)) {
					var bufferedChannelGroup = new BufferedChannelGroup(_file, halChannelGroup, channelInfo.IsIrregularTiming);
					_channelGroupMap.Add(halChannelGroup, bufferedChannelGroup);

					if (bufferedChannelGroup.WriteImmediate)
						_immediateChannelGroups.Add(bufferedChannelGroup);
					else
						_nonImmediateChannelGroups.Add(bufferedChannelGroup);
				}
				return _channelGroupMap[halChannelGroup];
			}

			/// <summary> Will check if data is ready to be written to the TDMS file. </summary>
			private bool CheckReadyAndWriteToFile() {
				bool wroteData = false;
				foreach (BufferedChannelGroup immediateChannelGroup in _immediateChannelGroups) {
					if (immediateChannelGroup.IsPacketReady) {
						immediateChannelGroup.WritePacket(false);
						wroteData = true;
					}
				}

				// I call the following scenario "the chunky peanut butter effect". If the scan is slow enough
				// where we aren't writing data immediately AND there are more than one of these channel
				// groups, you can have the following scenario:
				//  ChannelGroup1: Writes 5 packets where each packet is 1/10th of a second
				//  ChannelGroup2: Acquires .7 seconds of data which isn't enough to fill one packet.
				//  ChannelGroup1: Continues to acquire data and have many packets ready to write to the file
				//
				//  So ChannelGroup2 continually holds up the rest of the works. So ChannelGroup1 continues to 
				//  hold many packets in its buffer in an attempt to wait for ChannelGroup2. As time goes on
				//  it wants to hold on the whole chunk of data yet it ChannelGroup2 is no where near ready.
				//  Eventually if the scan is too big of a chunk, we run out of buffer and we blow up.
				//
				//  So, to solve this, we have a tuned number of packets that we should hold for each
				//  channel group (see MAX_PENDING_PACKETS). Also to keep the disk usage maximized we 
				//  always wait until all channel groups are ready so that we don't do disk swapping in 
				//  between channel groups. We only write enough to keep our buffer within desired
				//  boundaries (that's where the second while loop comes in).
				//
				//  Disk usage could be better optimized if we waited until it was time
				//  to hit the limit. i.e. when our automatic writes start, write all data
				//  from all channel groups as a chunk rather than filling up to our limit
				//  from each channel group as time goes on. However it would be extremely
				//  complex to anticipate when hitting that limit would occur.

				// Is at least something ready?
				if (_nonImmediateChannelGroups.Any()) {
					// Is everything ready?
					if (_nonImmediateChannelGroups.All(channelGroup => channelGroup.IsPacketReady)) {
						foreach (var channelGroup in _nonImmediateChannelGroups)
							channelGroup.WritePacket(false);
						wroteData = true;
					}
					else {
						// Is someone's buffer over the limit? If so, just take what we need to make that brick packet.
						var bloatedChannelGroups = _nonImmediateChannelGroups.Where(channelGroup => channelGroup.AvailablePackets > MAX_PENDING_PACKETS);
						if (bloatedChannelGroups.Any()) {
							foreach (var bloatedChannelGroup in bloatedChannelGroups)
								while (bloatedChannelGroup.IsPacketReady) {
									bloatedChannelGroup.WritePacket(false);
								}

							wroteData = true;
						}
					}
				}

				// Saving only after a write avoids touching the file when every group is still
				// buffering.
				if (wroteData)
					_file.Save();

				return wroteData;
			}

			#region BufferedCHannelGroup
			private class BufferedChannelGroup {
				private TdmsFile _file;
				private bool _isIrregularTiming;

				private readonly IList<BufferedChannel> _channels = new List<BufferedChannel>();
				private readonly IDictionary<IHalChannel, BufferedChannel> _channelsMap = new Dictionary<IHalChannel, BufferedChannel>();

				public BufferedChannelGroup(TdmsFile file, IHalChannelGroup halChannelGroup, bool isIrregularTiming) {
					_file = file;
					_isIrregularTiming = isIrregularTiming;
					SetPacketSizeAndWriteImmediate(halChannelGroup);

					if (halChannelGroup is CompositeInChannelGroup) {
						var compositeChannelGroup = (CompositeInChannelGroup)halChannelGroup;
						if (compositeChannelGroup.AiChannelGroup != null)
							InitChannelGroup(compositeChannelGroup.AiChannelGroup);
						if (compositeChannelGroup.DigitalChannelGroup != null)
							InitChannelGroup(compositeChannelGroup.DigitalChannelGroup);
						if (compositeChannelGroup.CiChannelGroup != null)
							InitChannelGroup(compositeChannelGroup.CiChannelGroup);
					}
					else {
						InitChannelGroup(halChannelGroup);
					}
				}

				private void InitChannelGroup(IHalChannelGroup halChannelGroup) {
					if (halChannelGroup is ULDigitalChannelGroup) {
						var digitalChannelGroup = (ULDigitalChannelGroup)halChannelGroup;
						foreach (var digitalPort in digitalChannelGroup.Ports) {
							if (digitalPort.Any(channel => channel.IsActive && channel.Direction == Hal.Enums.IODirection.Input))
								AddChannel(digitalPort);
						}
					}
					else {
						foreach (var channel in halChannelGroup)
							if (channel.IsActive)
								AddChannel(channel);
					}
				}

				private void AddChannel(IHalChannel channel) {
					BufferedChannel bufferedChannel = new BufferedChannel(this);
					_channels.Add(bufferedChannel);
					_channelsMap.Add(channel, bufferedChannel);
				}

				/// <summary>
				/// Determines the number of elements that constitute a 'packet' from this channel group.
				/// A packet is written when all channels in the group have acquired this many data points.
				/// </summary>
				public int PacketSize { get; private set; }

				public void AddData(DataContainer data) {
					_channelsMap[data.ChannelInfo.HalChannel].AddData(data);
				}

				/// <summary>
				/// A group is ready only when every channel holds a full packet, so packets from
				/// one group always append the same count per channel. A group with no active
				/// channels is always ready, because All on an empty list is true.
				/// </summary>
				public bool IsPacketReady { get { return _channels.All(channel => channel.IsPacketReady); } }

				/// <summary>
				/// Min over an empty channel list throws. Non-immediate groups reach this through
				/// the bloated check, so every group must have at least one active channel.
				/// </summary>
				public int AvailablePackets { get { return _channels.Min(channel => channel.AvailablePackets); } }

				/// <summary>
				/// Indicates whether packets should be written immediately (as opposed to being queued up until
				/// enough acquired data exists for a 'packet').
				/// </summary>
				public bool WriteImmediate { get; private set; }

				private IDictionary<BufferedChannel, double[]> GetNextPacket(bool flush) {
					Dictionary<BufferedChannel, double[]> dict = new Dictionary<BufferedChannel, double[]>();
					foreach (var channel in _channels) {
						double[] data = channel.GetNextPacket(flush);
						dict.Add(channel, data);
					}

					return dict;
				}

				/// <summary>
				/// Only to be used when irregular timing is used. Thus, only a single channel
				/// exists in the channel group. Returns the packet of timestamps and packet of data
				/// </summary>
				private IDictionary<BufferedChannel, double[]> GetNextPacket(out double[] timeStamps, bool flush) {
					Dictionary<BufferedChannel, double[]> dict = new Dictionary<BufferedChannel, double[]>();

					BufferedChannel firstChannel = _channels.First();
					double[] data = firstChannel.GetNextPacket(out timeStamps, flush);
					dict.Add(firstChannel, data);

					// Timestamps are taken only from the first channel, so extra channels stay in
					// step with it only if they receive equal-length data.
					if (_channels.Count > 1) {
						foreach (var channel in _channels.Skip(1)) {
							data = channel.GetNextPacket(flush);
							dict.Add(channel, data);
						}
					}
					return dict;
				}

				private void SetPacketSizeAndWriteImmediate(IHalChannelGroup channelGroup) {
					double scanRate = channelGroup.RequestedInputScanRate;
					// Below one scan per second a packet would take longer than a second to fill,
					// so single samples are written as soon as they arrive.
					if (scanRate < WRITE_IMMEDIATE_SCAN_RATE_THRESHOLD) {
						PacketSize = 1;
						WriteImmediate = true;
					}
					else {
						// Aims for about ten packets per second. A 1000 Hz scan gives 100 samples
						// per packet, and a 5 Hz scan gives 0, which is clamped to 1.
						PacketSize = Math.Max((int)(scanRate / IDEAL_PACKETS_PER_SECOND), 1);
						WriteImmediate = false;
					}
				}

				private TdmsChannel FindTimeStampChannelInFile(TdmsStreamWriter.TdmsChannelInfo channelInfo) {
					TdmsChannel dataChannel = null;
					TdmsChannelGroup channelGroup = _file.GetChannelGroup(channelInfo.GroupName);
					if (channelGroup != null)
						channelGroup.GetChannels().TryGetValue("TimeStamps", out dataChannel);
					return dataChannel;
				}

				private bool FindChannelInFile(TdmsChannelInfo channelInfo, out TdmsChannel dataChannel) {
					TdmsChannelGroup channelGroup = _file.GetChannelGroup(channelInfo.GroupName);
					if (channelGroup == null) {
						dataChannel = null;
						return false;
					}

					// Channels are matched by the stored ChannelKey property rather than by name,
					// because names can carry a numeric suffix added to keep them unique.
					dataChannel = channelGroup.GetChannels().FirstOrDefault(container => {
						var channel = (TdmsChannel)container;
						TdmsProperty prop = channel.GetProperty("ChannelKey");
						if (prop == null)
							return false;
						return channelInfo.ChannelKey.Equals(prop.GetValue());
					}) as TdmsChannel;

					if (dataChannel == null)
						return false;
					return true;
				}

				public void WritePacket(bool flush) {
					IDictionary<BufferedChannel, double[]> dict = null;
					double[] timestamps = null;
					if (_isIrregularTiming) {
						dict = GetNextPacket(out timestamps, flush);
						// A composite group spreads its channels over several file groups; each
						// file group the packet fills gets the time stamps.
						if (timestamps.Any())
							foreach (var channelInfo in dict.Where(item => item.Value.Any()).Select(item => item.Key.ChannelInfo)
									.GroupBy(info => info.GroupName).Select(group => group.First()))
								FindOrCreateTimeStampsChannel(channelInfo).AppendData(timestamps);
					}
					else {
						dict = GetNextPacket(flush);
					}

					foreach (var item in dict) {
						BufferedChannel channel = item.Key;
						double[] data = item.Value;
						var channelInfo = channel.ChannelInfo;
						if (data.Any()) {
							TdmsChannel tdmsChannel = FindOrCreateTdmsChannel(channelInfo);
							tdmsChannel.AppendData(data);
						}
					}
				}

				private TdmsChannel FindOrCreateTimeStampsChannel(TdmsChannelInfo channelInfo) {
					TdmsChannel channel;
					TdmsChannelGroup channelGroup = FindOrCreateChannelGroup(channelInfo);
					if (!channelGroup.GetChannels().TryGetValue("TimeStamps", out channel)) {
						channel = new TdmsChannel("TimeStamps", TdmsDataType.DoubleFloat);
						channelGroup.AddChannel(channel);
					}
					return channel;
				}

				private TdmsChannel FindOrCreateTdmsChannel(TdmsChannelInfo channelInfo) {
					TdmsChannel channel;
					if (!FindChannelInFile(channelInfo, out channel)) {
						TdmsChannelGroup channelGroup = FindOrCreateChannelGroup(channelInfo);
						channel = new TdmsChannel(GetUniqueChannelName(channelInfo, channelGroup), TdmsDataType.DoubleFloat);
						channelGroup.AddChannel(channel);
						channel.AddProperty("ChannelKey", TdmsPropertyDataType.I32, channelInfo.ChannelKey);
						return channel;
					}
					return channel;
				}

				private TdmsChannelGroup FindOrCreateChannelGroup(TdmsChannelInfo channelInfo) {
					TdmsChannelGroup group;
					if (!_file.GetChannelGroups().TryGetValue(channelInfo.GroupName, out group)) {
						group = new TdmsChannelGroup(channelInfo.GroupName);
						_file.AddChannelGroup(group);
						group.AddProperty("StartTime", TdmsPropertyDataType.TimeStamp, channelInfo.StartTime);
						group.AddProperty("ScanRate", TdmsPropertyDataType.Double, channelInfo.ScanRate);
						group.AddProperty("IsIrregularTiming", TdmsPropertyDataType.Boolean, channelInfo.IsIrregularTiming);
					}

					return group;
				}

				private static string GetUniqueChannelName(TdmsChannelInfo channelInfo, TdmsChannelGroup channelGroup) {
					int i = 0;
					StringBuilder sb = new StringBuilder(channelInfo.ChannelName);
					int initialLength = sb.Length;
					// Produces the base name, then base_0, base_1 and so on until a name is free
					// in the group.
					while (channelGroup.GetChannel(sb.ToString()) != null) {
						sb.Length = initialLength;
						sb.Append("_");
						sb.Append(i++);
					}
					return sb.ToString();
				}

				#region BufferedChannel
				private class BufferedChannel {
					private int _qItemOffset;
					private readonly BufferedChannelGroup _channelGroup;
					private readonly List<double> _data;
					private List<double> _timeStamps;
					private readonly Queue<DataContainer> _dataContainers = new Queue<DataContainer>();

					public BufferedChannel(BufferedChannelGroup channelGroup) {
						_channelGroup = channelGroup;
						PacketSize = channelGroup.PacketSize;
						_data = new List<double>(PacketSize);
					}

					/// <summary> Counts the total number of data points that have not yet been returned from GetNextPacket 
					/// (including the data in _data).</summary>
					public long AvailableCount { get; private set; }

					/// <summary>
					/// Whole packets only. For example, 950 available samples with PacketSize 100
					/// gives 9.
					/// </summary>
					public int AvailablePackets { get { return (int)(AvailableCount / PacketSize); } }
					public int PacketSize { get; private set; }

					public void AddData(DataContainer data) {
						if (ChannelInfo == null)
							ChannelInfo = data.ChannelInfo;
						if (data.Count == 0)
							return;

						AvailableCount += data.Count;
						_dataContainers.Enqueue(data);
					}

					public double[] GetNextPacket(bool flush) {
						_data.Clear();
						GetNextPacket(_data, null, flush);
						return _data.ToArray();
					}

					public double[] GetNextPacket(out double[] timeStamps, bool flush) {
						if (_timeStamps == null)
							_timeStamps = new List<double>(PacketSize);
						_data.Clear();
						_timeStamps.Clear();

						GetNextPacket(_data, _timeStamps, flush);

						timeStamps = _timeStamps.ToArray();
						return _data.ToArray();
					}

					private void GetNextPacket(List<double> data, List<double> timeStamps, bool flush) {
						bool useTimeStamps = timeStamps != null;
						int sizeToTransfer;
						// if flush is active, we will take all remaining data
						if (flush)
							sizeToTransfer = (int)AvailableCount;
						// if we got here it would mean we want a new packet and there is enough data to make it
						else
							sizeToTransfer = PacketSize;

						data.Capacity = sizeToTransfer;
						if (useTimeStamps)
							timeStamps.Capacity = sizeToTransfer;
						while (sizeToTransfer > 0) {

							DataContainer container = _dataContainers.Peek();

							int containerSize = container.Count - _qItemOffset;
							// A container with no unread samples would never be dequeued and would
							// loop forever, so it is treated as a broken invariant. Zero-length
							// containers are never queued, so this is not expected.
							if (containerSize <= 0)
								throw new InvalidOperationException();

							// if whole container will fit into the requested packet, add whole thing
							if (containerSize <= sizeToTransfer) {
								if (_qItemOffset == 0) {
									data.AddRange(container.Data);
									if (useTimeStamps)
										timeStamps.AddRange(container.TimeStamps);
								}
								else {
									data.AddRange(container.Data.Skip(_qItemOffset));
									if (useTimeStamps)
										timeStamps.AddRange(container.TimeStamps.Skip(_qItemOffset));
									_qItemOffset = 0;
								}

								sizeToTransfer -= containerSize;
								_dataContainers.Dequeue();
							}
							// otherwise, we can fit some packet from this container and end our packet here.
							else {
								// A partial take leaves the container at the head of the queue,
								// and the offset records how far it has been read. Example:
								// PacketSize 100 with a 250-sample container gives offsets 100,
								// then 200, then a whole-fit of the last 50 that resets the offset
								// to 0.
								if (_qItemOffset == 0) {
									data.AddRange(container.Data.Take(sizeToTransfer));
									if (useTimeStamps)
										timeStamps.AddRange(container.TimeStamps.Take(sizeToTransfer));
									_qItemOffset = sizeToTransfer;
								}
								else {
									data.AddRange(container.Data
											.Skip(_qItemOffset)
											.Take(sizeToTransfer));
									if (useTimeStamps)
										timeStamps.AddRange(container.TimeStamps
												.Skip(_qItemOffset)
												.Take(sizeToTransfer));
									_qItemOffset += sizeToTransfer;
								}
								sizeToTransfer = 0;
							}
						}
						// all data has been gathered, ready to write to file.

						AvailableCount -= data.Count;
					}

					public bool IsPacketReady { get { return AvailableCount >= PacketSize; } }

					public TdmsChannelInfo ChannelInfo { get; private set; }
				}
				#endregion
			}
			#endregion
		}
		#endregion

		public async Task CloseAsync() {
			if (!_closed) {
				_closed = true;
				_dataToWrite.CompleteAdding();
				await _writeDataTask.ConfigureAwait(false);

				if(_writeThreadError != null)
					_writeThreadError.Throw();
			}
		}

		/// <summary>
		/// Blocks until the writer has finished; errors from CloseAsync are raised to the caller.
		/// </summary>
		public void Close() {
			CloseAsync().GetAwaiter().GetResult();
		}

		public void Dispose() {
			Close();
		}

		public bool IsClosed { get { return _closed; } }

		public string FilePath { get { return _path; } }

		#region DataContainer

		private class DataContainer {
			public DataContainer(TdmsChannelInfo channel, IList<double> data)
				: this(channel, data, null) {
			}

			public DataContainer(TdmsChannelInfo channel, IList<double> data, IList<double> timeStamps) {
				ChannelInfo = channel;
				Data = data;
				TimeStamps = timeStamps;
			}

			public TdmsChannelInfo ChannelInfo { get; private set; }
			public IList<double> Data { get; private set; }
			public int Count { get { return Data.Count; } }
			public IList<double> TimeStamps { get; private set; }

		}
		#endregion

		#region TdmsChannelInfo

		private class TdmsChannelInfo {
			public TdmsChannelInfo(int channelKey, IHalInputChannel channel, IHalChannelGroup channelGroup, IHalDevice device,
                bool isMultiDevice, bool isIrregularTiming) {
				ChannelKey = channelKey;
				HalChannel = channel;
				ChannelGroup = channelGroup;

				GroupName = GetGroupName(device, channel, isMultiDevice);

				ChannelName = GetChannelName(channel);

                IsIrregularTiming = isIrregularTiming;

                // Value assumes the actual scan rate is already known when the channel is added,
                // which means after the scan has started.
                ScanRate = (double) channelGroup.ActualInputScanRate.Value;
                StartTime = channelGroup.InputStartTime;
			}

			private string GetChannelName(IHalInputChannel channel) {
				if (channel is ULAnalogInputChannel)
					return "AI" + channel.ChannelNumber;
				if (channel is ULCiChannel)
					return "CI" + channel.ChannelNumber;
				if (channel is ULInputChannel)
					return ((ULInputChannel)channel).InternalName;
				throw new InvalidOperationException("Unexpected channel type");
			}

			private string GetGroupName(IHalDevice device, IHalChannel channel, bool isMultiDevice) {
				StringBuilder sb = new StringBuilder();

				if (isMultiDevice) {
					sb.Append("Board#");
					sb.Append(device.BoardNum);
					sb.Append(" - ");
				}

				if (channel is ULDigitalChannel || channel is ULDigitalPort) {
					sb.Append("Digital");
				}
				else if (channel is ULAnalogInputChannel) {
					sb.Append("Analog");
				}
				else if (channel is ULCiChannel) {
					sb.Append("Counter");
				}
				else {
					throw new InvalidOperationException("Unknown Channel Type");
				}
				return sb.ToString();
			}

			public int ChannelKey { get; private set; }
			public string ChannelName { get; private set; }
			public string GroupName { get; private set; }
			public bool IsIrregularTiming { get; private set; }
			public double ScanRate { get; private set; }
			public DateTime StartTime { get; private set; }
			public IHalChannelGroup ChannelGroup { get; private set; }
			public IHalInputChannel HalChannel { get; private set; }
		}

		#endregion

	}

}
