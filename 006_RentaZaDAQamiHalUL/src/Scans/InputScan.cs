using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.Scans.Buffers;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Hal.UL.Scans
{
	/// <summary> A Universal Library input scan</summary>
	internal abstract class InputScan : Scan
	{
		/// <summary> The interval to use for the hardware scan start trigger.</summary>
		/// <remarks> This value is used when a hardware scan start trigger is used.</remarks>
		private const double HW_SCAN_START_TRIG_TIMER_INTERVAL_MS = 10;

		/// <summary> The interval to use for the hardware acquisition thread.</summary>
		private const double HW_SCAN_TIMER_INTERVAL_MS = 4000d / 96;

		/// <summary> The timer manager that drives software paced sampling.</summary>
		private readonly TimedOperationManager _softwareTimer;

		/// <summary>
		/// The requested scan rate for all active input channels in the form of Hz [scans/second] = 
		/// [samples/second/channels]
		/// </summary>
		protected float _scanRate;

		/// <summary> The controlled channel number of the first channel in a contiguous channel group.</summary>
		private readonly int _lowChan;

		/// <summary> The controlled channel number of the last channel in a contiguous channel group.</summary>
		private readonly int _highChan;

		/// <summary>
		/// Actual number of samples collected by the scan operation on all active input channels.
		/// </summary>
		private int _actualSampleCount;

		/// <summary> The <see cref="TimedOperation" /> used for a software paced scan.</summary>
		/// <remarks> Only used when the scan is software paced.</remarks>
		private TimedOperation _operation;

		/// <summary>
		/// Sample limit from a sample-count stop trigger; 0 when there is none.
		/// </summary>
		private int _stopTrigSampleCount;

		/// <summary>
		/// Determines if the scan is software paced or not. This value is set while the scan is prepared.
		/// </summary>
		private bool _isSoftwarePaced;

		/// <summary>
		/// Timestamp of the last data point acquired. Only used in a software paced scan.
		/// </summary>
		private double _lastTimeStamp;

		/// <summary>
		/// A holding place for data we receive prior to triggering.
		/// </summary>
		private CountLimitedDataBuffer _prebuffer;

		/// <summary>
		/// An object which is used to await signals about the prebuffer being filled. It is set by the
		/// sampling threads while prebuffering.
		/// </summary>
		private EventWaitHandle _prebufferReadyWaitHandle;

		/// <summary>
		/// True while data are collected before the start trigger has fired.
		/// </summary>
		public bool _prebuffering;


		/// <summary> For Universal Library scans, this is the Universal Library controller for the scan.</summary>
		private ULx.GalsarenDaqController _controller;

		/// <summary>
		/// Elapsed time in seconds of the first published software sample, subtracted so published
		/// time stamps start at zero.
		/// </summary>
		private double _acqStartTimeDiff;

		/// <summary>
		/// Samples per channel already given to the channels; it sets each block's start index and
		/// is compared against the stop limits.
		/// </summary>
		private int _publishedCount;

		/// <summary> The time span in seconds the prebuffer holds.</summary>
		private const double PREBUFFER_MAX_SIZE_SECONDS = .5;

		/// <summary> Task that kicks off the sampling operation.</summary>
		private Task _scanTask;

		/// <summary> Sink for input scan progress that can be updated from a background scan thread..</summary>
		private IProgress<ScanProgress> _progress;

		/// <summary> A <see cref="CancellationTokenSource" /> used to control the scanning loop in <see 
		/// cref="InputScan" />.</summary>
		private CancellationTokenSource _cancelSignal;

		/// <summary>
		/// Bounded to 12 entries, so the producer blocks when the consumer falls behind and memory
		/// stays limited.
		/// </summary>
		private readonly BlockingCollection<IRawSampleResult> _rawSampleQueue =
			new BlockingCollection<IRawSampleResult>(12);

		/// <summary> active channels in a contiguous list for Universal Library scans.</summary>
		private IList<IHalInputChannel> _activeChannels;

		private ScanManager _scanManager;

		/// <summary>
		/// When true, the scan is software paced even if the device could pace it in hardware.
		/// </summary>
		private readonly bool _forceSoftwareTiming;

		public InputScan(ULChannelGroup channelGroup, TimedOperationManager softwareTimer, IEnumerable<IHalChannel> activeChannels, ScanManager scanManager, bool forceSoftwareTiming) : base(channelGroup)
		{
			_forceSoftwareTiming = forceSoftwareTiming;
			_scanManager = scanManager;
			_activeChannels = activeChannels.Cast<IHalInputChannel>().ToList();
			_softwareTimer = softwareTimer;
			_lowChan = GetLowChan(ChannelGroup);
			_highChan = GetHighChan(ChannelGroup);
		}

		/// <summary>Get the low channel of the appropriate ChannelGroup</summary>
		/// <param name="channelGroup">The <see cref="HalChannelGroup"> whose channel number to return</see></param>
		/// <returns>The low channel of the channelGroup</returns>
		protected abstract int GetLowChan(HalChannelGroup channelGroup);

		/// <summary>Get the high channel of the appropriate ChannelGroup</summary>
		/// <param name="channelGroup">The <see cref="HalChannelGroup"> whose channel number to return</see></param>
		/// <returns>The high channel of the channelGroup</returns>
		protected abstract int GetHighChan(HalChannelGroup channelGroup);

		/// <summary> Prepares the scan for execution.</summary>
		internal override async Task Prep(
			IProgress<ScanProgress> progress,
			CancellationToken cancelToken,
			ScanTrigger startTrigger,
			ScanTrigger stopTrigger)
		{
			// A linked source lets a manual stop, a sample limit or a failure end the scan without
			// cancelling the caller's token.
			_cancelSignal = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
			_progress = progress;
			_scanTask = null;
			await base.Prep(progress, _cancelSignal.Token, startTrigger, stopTrigger);
			await Task.Run(() =>
			{
				_controller = CreateController();

				_scanRate = Convert.ToSingle(ChannelGroup.RequestedInputScanRate);
				float max = Controller.MaxScanRate;
				// A rate above the device maximum is lowered to it, and the group's requested rate
				// is updated to show the change.
				if (_scanRate > max)
				{
					_scanRate = max;
					ChannelGroup.RequestedInputScanRate = max;
				}

				_isSoftwarePaced = _forceSoftwareTiming || IsSoftwarePacedScan(Controller, _scanRate);

				AddChannelsToController(Controller, _isSoftwarePaced);
				PrepStartTriggers();
				PrepStopTriggers();
			}, _cancelSignal.Token);

			if (_prebuffering)
			{
				// Start sampling into the prebuffer and wait until data arrive or the scan is canceled
				_prebufferReadyWaitHandle = new ManualResetEvent(false);
				_scanTask = StartScans();
				var prebufferReady = _prebufferReadyWaitHandle.AsTask();
				var canceled = _cancelSignal.Token.WaitHandle.AsTask();
				// Prep returns once the first prebuffered data arrive, so the start trigger can
				// cover data taken before Start is called.
				Task.WaitAny(new[] { prebufferReady, canceled }, _cancelSignal.Token);
				// After cancellation the scan task is awaited so its exceptions and cleanup finish
				// before prep returns.
				if (_cancelSignal.IsCancellationRequested)
					await _scanTask;
			}
		}

		protected ULx.GalsarenDaqController Controller
		{
			get
			{
				return _controller;
			}
		}

		/// <summary> For Universal Library scanning, obtain the controller specific to the scan's requested parameters.</summary>
		protected abstract ULx.GalsarenDaqController CreateController();

		/// <summary>
		/// For anticipating data samples, prepare the optimum structure to hold data prior to a trigger starting the scan
		/// </summary>
		private void PrepStartTriggers()
		{
			if (StartTrigger is SoftwareLinkedScanTrigger)
			{
				// Without prebuffering, a linked start is awaited in software before sampling
				// begins, and earlier data are not kept.
				if (SupportsPrebufferring)
				{
					_prebuffering = true;
					_prebuffer = GetPrebufferInfo();
				}
			}
			else if (!(StartTrigger.Trigger is ManualTrigger) && !SetupHardwareStartTrigger(StartTrigger, Controller))
				throw new InvalidOperationException("Unsupported start trigger selected");
		}

		/// <summary> Prepares the stop triggers for being fired.</summary>
		private void PrepStopTriggers()
		{
			_stopTrigSampleCount = 0;
			if (StopTrigger.Trigger is SampleCountStopTrigger)
			{
				var countStopTrigger = (SampleCountStopTrigger)StopTrigger.Trigger;
				_stopTrigSampleCount = countStopTrigger.SampleCount;
			}
			else if (StopTrigger.Trigger is ManualTrigger)
			{
				// We have to stop this guy later
				StopTrigger.Fired += OnManualStopTriggerTriggered;
			}
			else if (!(StopTrigger is SoftwareLinkedScanTrigger))
			{
				throw new InvalidOperationException("Unknown stop trigger type");
			}
		}

		/// <summary>
		/// Prepares the scan for trigger if necessary and starts the loops which will process samples.
		/// </summary>
		/// <returns></returns>
		internal override async Task Start()
		{
			await base.Start();
			if (_scanTask == null)
			{
				_scanTask = StartScans();
			}
			// With prebuffering the scan task was already started during prep, so only its
			// completion is awaited here.
			await _scanTask;
		}

		/// <summary>Runs the software or hardware paced sampling loops until the scan ends.</summary>
		/// <returns>Task of the running scan.</returns>
		private async Task StartScans()
		{
			if (_isSoftwarePaced)
			{
				_operation = new TimedOperation(
					1.0 / _scanRate,
					DoSoftwareSample,
					_cancelSignal.Token);
				// The timed operation may adjust the period, so the actual rate is taken from it,
				// not from the request.
				ChannelGroup.ActualInputScanRate = 1.0 / _operation.DT;
				try
				{
					if (StartTrigger is SoftwareLinkedScanTrigger && !SupportsPrebufferring)
						await WaitForTrigger(((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger, _cancelSignal.Token);
					var tasks = new List<Task>
					{
						ProcessSoftwareSampleLoop(),
						_softwareTimer.HandleOperationAsync(_operation)
					};
					// If we don't throw an exception or end cleanly then we've been canceled
					await TaskUtils.WhenAllCancelOnException(tasks, _cancelSignal);
				}
				finally
				{
					if (_prebuffering)
						_prebufferReadyWaitHandle.Set();
				}
			}
			else
			{
				try
				{
					if (StartTrigger is SoftwareLinkedScanTrigger && !SupportsPrebufferring)
						await WaitForTrigger(((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger, _cancelSignal.Token);
					var hardwareSampleLoop = HardwareSampleLoop();
					var tasks = new List<Task>
					{
						hardwareSampleLoop,
						ProcessHardwareSampleLoop(hardwareSampleLoop)
					};
					// If we don't throw an exception or end cleanly then we've been canceled
					await TaskUtils.WhenAllCancelOnException(tasks, _cancelSignal);
				}
				finally
				{
					var startTimeStamp = StartTrigger.TimeOfFire;
					var actualRate = ChannelGroup.ActualInputScanRate;
					// The end time is the start trigger time plus published samples over the
					// actual rate, e.g. 5000 at 1000 Hz gives 5 s; with no known rate the current
					// time is used.
					var endTime = actualRate != null
									  ? startTimeStamp.AddSeconds(_publishedCount / actualRate.Value)
									  : DateTime.Now;
					ChannelGroup.InputEndTime = endTime;
					// The stop trigger is fired on every way out, so linked scans are told this
					// scan has ended.
					StopTrigger.Fire(endTime);
					if (StopTrigger != null)
						StopTrigger.Fired -= OnManualStopTriggerTriggered;
				}
			}
		}

		/// <summary> Finds the scan whose stop trigger is the given trigger.</summary>
		private Scan GetScanWithStopTrigger(ScanTrigger internalStopTrig)
		{
			return _scanManager.Scans.FirstOrDefault(scan => ReferenceEquals(scan.StopTrigger, internalStopTrig));
		}

		protected IList<IHalInputChannel> ActiveChannels { get { return _activeChannels; } }

		/// <summary>Prepares the prebuffer for a scan that has a start trigger.</summary>
		private CountLimitedDataBuffer GetPrebufferInfo()
		{
			// The prebuffer holds half a second of scans, but never fewer than 10 entries.
			int sz = (int)Math.Max(HW_SCAN_START_TRIG_TIMER_INTERVAL_MS, _scanRate * PREBUFFER_MAX_SIZE_SECONDS);

			if (RequiresContiguousChannels)
			{
				var activeChannelCount = _highChan - _lowChan + 1;
				return new CountLimitedDataBuffer(activeChannelCount, sz);
			}
			return new CountLimitedDataBuffer(ActiveChannels.Count, sz);
		}

		void OnManualStopTriggerTriggered(object sender, TriggeredEventArgs e)
		{
			_cancelSignal.Cancel();
		}

		/// <summary>Handles all of the raw hardware data as it's passed to the ChannelGroups.</summary>
		/// <returns>Task of the operation</returns>
		private async Task ProcessHardwareSampleLoop(Task sampleLoop)
		{
			await TaskUtils.RunLongRunning(() =>
			{
				// The loop runs until sampling ends and every queued block has been handled, so
				// the last blocks are published.
				while (!sampleLoop.IsCompleted || _rawSampleQueue.Count > 0)
				{
					IRawSampleResult rawSample;
					if (_rawSampleQueue.TryTake(out rawSample, -1, _cancelSignal.Token))
					{
						bool stop;
						var rawHwSampleResult = (RawHardwareSampleResult)rawSample;
						ProcessedHardwareSampleResult processed = ProcessHardwareSampleResult(rawHwSampleResult, out stop);
						if (processed != null)
						{
							AddHardwareDataToChannels(processed);
							// The published count grows by the samples in one channel's row, which
							// all rows share.
							_publishedCount += processed.Data[0].Count;
						}

						if (stop)
							_cancelSignal.Cancel();
					}
				}
			}, _cancelSignal.Token);

		}

		private ProcessedHardwareSampleResult ProcessHardwareSampleResult(RawHardwareSampleResult rawHwSampleResult, out bool stop)
		{
			if (_prebuffering)
			{
				return HandleHardwarePrebuffer(rawHwSampleResult, out stop);
			}
			// The block at index 0 marks the first acquired data, so its start time becomes the
			// scan's start time.
			if (rawHwSampleResult.StartIndex == 0)
			{
				var fireTimeStamp = rawHwSampleResult.StartTime;
				ChannelGroup.InputStartTime = fireTimeStamp;
				StartTrigger.Fire(fireTimeStamp);
				_progress.Report(new ScanRunning());
			}

			if (StopTrigger.Trigger is SampleCountStopTrigger)
			{
				return ProcessHardwarePacedSampleCountStopTrigger(rawHwSampleResult, out stop);
			}
			if (StopTrigger is SoftwareLinkedScanTrigger)
			{
				return ProcessHardwarePacedSoftwareLinkedStopTrigger(rawHwSampleResult, out stop);
			}
			stop = false;
			return new ProcessedHardwareSampleResult(rawHwSampleResult.Data, _publishedCount);
		}

		private ProcessedHardwareSampleResult HandleHardwarePrebuffer(RawHardwareSampleResult rawSampleResult, out bool stop)
		{
			var allData = rawSampleResult.Data;
			_prebuffer.AppendData(allData);
			var internalStartTrigger = ((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger;
			if (internalStartTrigger.HasFired)
			{
				_prebuffering = false;
				var fireTime = internalStartTrigger.TimeOfFire.Subtract(rawSampleResult.StartTime).TotalSeconds;

				var sampleRate = (double)ChannelGroup.ActualInputScanRate.Value;
				// The start index is where the start trigger's time falls within the prebuffer,
				// measured in samples from the block's start time, but never before the oldest
				// sample still held; e.g. a fire 0.25 s after start at 1000 Hz gives index 250.
				var startIndex = Math.Max((int)(fireTime * sampleRate), _prebuffer.StartIndexOffset);
				var sampleCount = (int)(_prebuffer.Count - startIndex);

				stop = false;

				// If the stop trigger has already fired at this point, we return only the samples up to it
				// and note that we should stop.  This can happen if, for example, the 
				// stop trigger occurs milliseconds after the start trigger.
				if (StopTrigger is SoftwareLinkedScanTrigger)
				{
					var internalStopTrigger = ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger;
					if (internalStopTrigger.HasFired)
					{
						var stopFireTime = internalStopTrigger.TimeOfFire.Subtract(rawSampleResult.StartTime).TotalSeconds;
						var latestSampleTime = (_prebuffer.Count - 1) / sampleRate;
						if (stopFireTime <= latestSampleTime)
						{
							// Rounding up keeps the sample that straddles the stop time. The count
							// is then held between 2 and the prebuffer length, so a stop fired
							// just after the start still publishes two samples.
							var stopIndex = (int)Math.Ceiling(stopFireTime * sampleRate);
							sampleCount = (int)(stopIndex - startIndex);
							if (sampleCount < 2)
								sampleCount = 2;
							if (sampleCount > _prebuffer.Count)
								sampleCount = (int)_prebuffer.Count;
							stop = true;
						}
					}
				}
				// A count of zero or less means the start trigger falls at or past the newest
				// buffered sample, so only that last sample is published.
				if (sampleCount <= 0)
				{
					startIndex = _prebuffer.Count - 1;
					sampleCount = 1;
				}
				else if (StopTrigger.Trigger is SampleCountStopTrigger && sampleCount >= _stopTrigSampleCount)
				{
					sampleCount = _stopTrigSampleCount;
					stop = true;
				}


				var vals = _prebuffer.GetData(startIndex, sampleCount);
				// The published start time is moved forward from the block's start time by the
				// skipped samples, e.g. index 250 at 1000 Hz adds 0.25 s.
				var diff = (double)startIndex / sampleRate;
				var fireTimeStamp = rawSampleResult.StartTime.AddSeconds(diff);
				ChannelGroup.InputStartTime = fireTimeStamp;
				StartTrigger.Fire(fireTimeStamp);
				_progress.Report(new ScanRunning());
				// Prebuffered data are published from index 0, since they start the channels'
				// series.
				return new ProcessedHardwareSampleResult(vals, 0);
			}

			stop = false;
			return null;
		}

		/// <summary> Handles data received from hardware as the result of a hardware paced sample count stop trigger.</summary>
		/// <returns>data that should be processed</returns>
		private ProcessedHardwareSampleResult ProcessHardwarePacedSampleCountStopTrigger(RawHardwareSampleResult rawSampleResult, out bool stop)
		{
			IList<IList<double>> newHardwareData = rawSampleResult.Data;
			// Once the published count has reached the limit, nothing more is returned and the
			// scan is told to stop.
			if (_stopTrigSampleCount <= _publishedCount)
			{
				stop = true;
				return null;
			}
			// The total the published count would reach after this block; it decides whether the
			// block ends exactly on the limit, runs past it or falls short.
			var countAfterBlock = newHardwareData[0].Count + _publishedCount;
			if (_stopTrigSampleCount == countAfterBlock)
			{
				stop = true;
				return new ProcessedHardwareSampleResult(newHardwareData, _publishedCount);
			}
			if (_stopTrigSampleCount < countAfterBlock)
			{
				// Only the part that reaches the limit is kept, e.g. with a limit of 1000, 900
				// published and a block of 200, each channel keeps its first 100 values.
				int newValCount = _stopTrigSampleCount - _publishedCount;
				var ret = new double[newHardwareData.Count][];
				for (int i = 0; i < newHardwareData.Count; i++)
				{
					ret[i] = newHardwareData[i].Take(newValCount).ToArray();
				}
				stop = true;
				return new ProcessedHardwareSampleResult(ret, _publishedCount);
			}
			stop = false;
			return new ProcessedHardwareSampleResult(newHardwareData, _publishedCount);
		}

		/// <summary> Handles data received from hardware as the result of a hardware paced software linked stop trigger.</summary>
		private ProcessedHardwareSampleResult ProcessHardwarePacedSoftwareLinkedStopTrigger(RawHardwareSampleResult rawSampleResult, out bool stop)
		{
			var newValues = rawSampleResult.Data;
			var stopTrigger = (SoftwareLinkedScanTrigger)StopTrigger;
			var stopSampleCountTiming = stopTrigger.InternalTrigger;
			// A linked stop can only be placed in time once its trigger has fired, or when it is a
			// sample-count stop whose end can be computed from the other scan's start time and
			// rate.
			if (stopSampleCountTiming.Trigger is SampleCountStopTrigger || stopSampleCountTiming.HasFired)
			{
				DateTime internalTriggerTime;
				if (stopSampleCountTiming.Trigger is SampleCountStopTrigger)
				{
					var ourTrigger = (SampleCountStopTrigger)stopSampleCountTiming.Trigger;
					var ourScan = GetScanWithStopTrigger(stopSampleCountTiming);
					if (!ourScan.StartTrigger.HasFired)
						WaitForTrigger(ourScan.StartTrigger, _cancelSignal.Token).Wait();
					if (_cancelSignal.IsCancellationRequested)
					{
						stop = true;
						return null;
					}

					var ourSampleRate = ourScan.ChannelGroup.ActualInputScanRate.Value;
					var sampleCount = (double)ourTrigger.SampleCount;
					var startFireTime = ourScan.StartTrigger.TimeOfFire;
					// The other scan stops after its sample count at its own rate, e.g. 500
					// samples at 100 Hz end 5 s after it starts.
					internalTriggerTime = startFireTime.AddSeconds(sampleCount / ourSampleRate);
				}
				else
				{
					internalTriggerTime = StopTrigger.TimeOfFire;
				}

				// Seconds from this scan's start to the linked stop, compared below with the time
				// covered by the published samples.
				var delta = internalTriggerTime.Subtract(StartTrigger.TimeOfFire).TotalSeconds;

				var sampleRate = (double)ChannelGroup.ActualInputScanRate.Value;
				var currentT = (double)_publishedCount / sampleRate;
				if (delta <= currentT)
				{
					// we've hit the stop trigger
					stop = true;
					return null;
				}

				var newValCount = newValues[0].Count + _publishedCount;
				var endT = (double)newValCount / sampleRate;

				if (delta <= endT)
				{
					// Rounding up keeps the sample at the stop time; one sample past it is kept as
					// well, so the data run up to the stop point.
					var nextSampleCnt = (int)Math.Ceiling(delta * sampleRate);
					if (nextSampleCnt < newValCount - 1)
					{
						// we'll need to truncate
						int newValCnt = nextSampleCnt + 1 - _publishedCount;
						var ret = new double[newValues.Count][];
						for (int i = 0; i < newValues.Count; i++)
						{
							ret[i] = newValues[i].Take(newValCnt).ToArray();
						}
						stop = true;
						return new ProcessedHardwareSampleResult(ret, _publishedCount);
					}
					stop = false;
					return new ProcessedHardwareSampleResult(newValues, _publishedCount);
				}
				stop = false;
				return new ProcessedHardwareSampleResult(newValues, _publishedCount);
			}
			stop = false;
			return new ProcessedHardwareSampleResult(newValues, _publishedCount);
		}

		/// <summary>The loop that runs the hardware input.</summary>
		/// <returns>a task which represents the loop</returns>
		private async Task HardwareSampleLoop()
		{
			await TaskUtils.RunLongRunning(() =>
			{
				// Created signaled, so the first wait passes at once and the controller is polled
				// without waiting for a timer tick.
				var resetEventHandle = new AutoResetEvent(true);
				// We're only going to wait until we have the start trigger to resume
				// if we don't have a start trigger, it will happen on the first pass anyway
				var hwScanTimer = new System.Timers.Timer { Interval = HW_SCAN_START_TRIG_TIMER_INTERVAL_MS };

				System.Timers.ElapsedEventHandler _ = (__, ___) => resetEventHandle.Set();
				hwScanTimer.Elapsed += _;
				try
				{
					var actualScanCount = _scanRate;
					int numScansToDo;
					// A count of 0 asks the controller for a continuous scan. Limits above 100000
					// and prebuffered scans run this way, and the sample limit is then applied in
					// software.
					if (_stopTrigSampleCount > 100000 || _prebuffering)
					{
						// if we exceed the size of the largest possible buffer, we'll go with continuous
						// if, however, we have prebuffering on, we really need a large buffer anyway
						numScansToDo = 0;
					}
					else
					{
						numScansToDo = _stopTrigSampleCount;
					}

					hwScanTimer.Start();
					_controller.Start(ref actualScanCount, numScansToDo);
					CheckError(Controller, true);
					ChannelGroup.ActualInputScanRate = actualScanCount;

					// Samples read per block, from the rate times the timer interval; e.g. 1000 Hz
					// times 41.67 ms rounds up to 42. At least one sample is read per block.
					int numScansPerIteration = Math.Max((int)Math.Ceiling(actualScanCount * HW_SCAN_TIMER_INTERVAL_MS / 1000), 1);

					WaitHandle[] readWaitHandles = { resetEventHandle, _cancelSignal.Token.WaitHandle };

					int acqsTaken = 0;
					DateTime startTime = DateTime.MinValue;
					while (true)
					{
						int acquiredCount;
						if (acqsTaken == 0)
						{
							// With a hardware start trigger, polling waits on the short timer or
							// cancellation; with a manual start it begins at once.
							if (!(StartTrigger.Trigger is ManualTrigger))
							{
								WaitHandle.WaitAny(readWaitHandles);
							}
							if (_cancelSignal.IsCancellationRequested)
								break;

							_controller.UpdateStatus();

							acquiredCount = _controller.ScanCount;
							// Nothing has been acquired yet, so a hardware trigger may still be
							// pending; polling continues until the first samples appear.
							if (acquiredCount == 0)
								continue;
							// The scan start is worked back from now by the samples already taken,
							// e.g. 11 samples at 100 Hz put it 0.1 s ago.
							startTime =
								DateTime.Now
									.AddSeconds(-(acquiredCount - 1) / actualScanCount);
							CheckError(Controller, true);

							// After the first data, the timer moves from quick trigger polling to
							// the slower block-reading interval.
							hwScanTimer.Interval = HW_SCAN_TIMER_INTERVAL_MS;
						}
						else
						{
							// we should be gettimg at least numScansActual values 
							// each time around
							WaitHandle.WaitAny(readWaitHandles);
							if (_cancelSignal.IsCancellationRequested)
								break;

							_controller.UpdateStatus();
							CheckError(Controller, true);
							acquiredCount = _controller.ScanCount;
						}
						int count;

						if (numScansToDo == 0)
						{
							count = acquiredCount;
						}
						else
						{
							count = Math.Min(acquiredCount, numScansToDo);
						}

						var diff = count - acqsTaken;


						// Only full blocks are read while more than one block is waiting; any rest
						// stays until the next pass, unless it is the end of a finite scan.
						while (diff > numScansPerIteration)
						{
							bool buffOverrun;
							var newData = GetNextScanBlock(numScansPerIteration, _controller, out buffOverrun);
							_controller.UpdateStatus();
							CheckError(Controller, true);

							if (_prebuffering)
							{
								// Wakes a prep that is waiting on the prebuffer as soon as the
								// first block is queued.
								_prebufferReadyWaitHandle.Set();
							}

							// The queue holds at most 12 blocks, so Add blocks this loop when
							// processing falls behind.
							_rawSampleQueue.Add(new RawHardwareSampleResult(acqsTaken, newData, startTime));
							acqsTaken += numScansPerIteration;
							diff = (count - acqsTaken);
							// The block is queued before the overrun is reported, so data read up
							// to that point are not lost.
							if (buffOverrun)
							{
								_controller.Stop();
								throw new BufferOverrunException(Device.BoardNum);
							}
						}
						// A finite scan has reached its requested count, so the remaining partial
						// block is read at once instead of waiting for a full block.
						if (diff > 0 && numScansToDo > 0 && count == numScansToDo)
						{
							bool buffOverrun;
							var newData = GetNextScanBlock(diff, _controller, out buffOverrun);
							_controller.UpdateStatus();
							CheckError(Controller, true);

							if (_prebuffering)
							{
								_prebufferReadyWaitHandle.Set();
							}

							_rawSampleQueue.Add(new RawHardwareSampleResult(acqsTaken, newData, startTime));
							acqsTaken += diff;
							diff = (count - acqsTaken);
							if (buffOverrun)
							{
								_controller.Stop();
								throw new BufferOverrunException(Device.BoardNum);
							}
						}

						Thread.Sleep(1);
					}
					_controller.UpdateStatus();
					CheckError(Controller, true);
				}
				catch (Exception)
				{
					// A waiting prep is released on failure too, otherwise it would wait until
					// cancellation.
					if (_prebuffering)
					{
						_prebufferReadyWaitHandle.Set();
					}
					throw;
				}
				finally
				{
					_controller.Stop();
					hwScanTimer.Stop();
					hwScanTimer.Elapsed -= _;
				}
			}, _cancelSignal.Token);
		}

		/// <summary> Adds the processed hardware data to their respective <see cref="IHalInputChannel"/>s</summary>
		/// <param name="sampleResult">the processed data, the first dimension being one entry per channel and
		/// the second dimension being the set of samples for that respective <see cref="IHalInputChannel"/>.</param>
		private void AddHardwareDataToChannels(ProcessedHardwareSampleResult sampleResult)
		{

			if (RequiresContiguousChannels)
			{
				// With contiguous channels the data hold every channel from the first active one,
				// so each channel's row is its group position less that of the first active
				// channel.
				var firstChanNum = ChannelGroup.IndexOf(ActiveChannels.First());
				foreach (var chan in ActiveChannels)
				{
					var idx = ChannelGroup.IndexOf(chan) - firstChanNum;
					chan.AddData(sampleResult.StartIndex, sampleResult.Data[idx], ChannelGroup);
				}
			}
			else
			{
				foreach (var chan in ActiveChannels)
				{
					var idx = _activeChannels.IndexOf(chan);
					chan.AddData(sampleResult.StartIndex, sampleResult.Data[idx], ChannelGroup);
				}
			}
		}
		
		/// <summary>Add the data to the channels which are being actively sampled.</summary>
		/// <param name="sampleResult">our new raw data from the acquisition.</param>
		private void AddSoftwareDataToChannels(ProcessedSoftwareSampleResult sampleResult)
		{
			if (RequiresContiguousChannels)
			{
				var firstChanNum = ChannelGroup.IndexOf(ActiveChannels.First());
				foreach (var chan in ActiveChannels)
				{
					var idx = ChannelGroup.IndexOf(chan) - firstChanNum;
					chan.AddData(sampleResult.StartIndex, sampleResult.Data[idx], sampleResult.TimeStamps, ChannelGroup);
				}
			}
			else
			{
				foreach (var chan in ActiveChannels)
				{
					var idx = _activeChannels.IndexOf(chan);
					chan.AddData(sampleResult.StartIndex, sampleResult.Data[idx], sampleResult.TimeStamps, ChannelGroup);
				}
			}
		}

		/// <summary>Handles all of the raw software paced samples as they're passed to the ChannelGroups.</summary>
		/// <returns>Task of the operation</returns>
		private async Task ProcessSoftwareSampleLoop()
		{
			await TaskUtils.RunLongRunning(() =>
			{
				// Entries still queued after cancellation are drained so no samples are lost.
				while (!_cancelSignal.IsCancellationRequested || _rawSampleQueue.Count > 0)
				{
					IRawSampleResult rawSample;
					if (_rawSampleQueue.TryTake(out rawSample))
					{
						var sampleResult = (RawSoftwareSampleResult)rawSample;
						if (_prebuffering)
						{
							HandleSoftwarePrebuffer(sampleResult);
						}
						else
						{
							if (sampleResult.StartIndex == 0)
							{
								// The first published sample's elapsed time becomes the zero point
								// of this scan's time stamps.
								_acqStartTimeDiff = sampleResult.TimeStamp;
								var fireTimestamp = sampleResult.StartTime.AddSeconds(_acqStartTimeDiff);
								ChannelGroup.InputStartTime = fireTimestamp;
								StartTrigger.Fire(fireTimestamp);
								_progress.Report(new ScanRunning());
							}

							var stop = false;
							if (StopTrigger.Trigger is SampleCountStopTrigger)
							{
								if (_publishedCount >= _stopTrigSampleCount)
								{
									_cancelSignal.Cancel();
									stop = true;
								}
							}
							else if (StopTrigger is SoftwareLinkedScanTrigger)
							{
								var stopSampleCountTiming = ((SoftwareLinkedScanTrigger) (StopTrigger)).InternalTrigger;
								DateTime internalTriggerTime;
								if (stopSampleCountTiming.Trigger is SampleCountStopTrigger)
								{
									var ourTrigger = (SampleCountStopTrigger) (stopSampleCountTiming.Trigger);
									var ourScan = GetScanWithStopTrigger(stopSampleCountTiming);
									if (!ourScan.StartTrigger.HasFired)
										WaitForTrigger(ourScan.StartTrigger, _cancelSignal.Token).Wait();
									if (ourScan.StartTrigger.HasFired)
									{
										var sampleRate = ourScan.ChannelGroup.ActualInputScanRate.Value;
										var sampleCount = (double) ourTrigger.SampleCount;
										var fireTime = ourScan.StartTrigger.TimeOfFire;
										internalTriggerTime = fireTime.AddSeconds(sampleCount/sampleRate);
									}
									else
										internalTriggerTime = DateTime.MinValue;
								}
								else if (stopSampleCountTiming.HasFired)
								{
									internalTriggerTime = StopTrigger.TimeOfFire;
								}
								else
									internalTriggerTime = DateTime.MinValue;

								if (internalTriggerTime != DateTime.MinValue)
								{
									var delta = internalTriggerTime.Subtract(sampleResult.StartTime).TotalSeconds;
									// Cancellation starts when a sample's time reaches the linked
									// stop time; this sample is dropped if the last published time
									// stamp already lies at or beyond it.
									if (delta <= sampleResult.TimeStamp)
									{
										_cancelSignal.Cancel();
										if (_lastTimeStamp >= delta)
										{
											// We don't want to publish these data, since they were sampled within the time span of the
											// stop trigger
											stop = true;
										}
									}
								}
							}
							if (!stop)
							{
								// Time stamps are relative to the first published sample, since
								// the start offset is taken off.
								_lastTimeStamp = sampleResult.TimeStamp - _acqStartTimeDiff;
								AddSoftwareDataToChannels(new ProcessedSoftwareSampleResult(this.BuildSoftwarePacedChannelData(sampleResult.Data), new[] { _lastTimeStamp }, _publishedCount));
								_publishedCount++;
							}
						}
					}
					Thread.Sleep(1);
				}
				if (StopTrigger != null)
					StopTrigger.Fired -= OnManualStopTriggerTriggered;
				// The end time is the start trigger time plus the last published relative time
				// stamp.
				var endTime = StartTrigger.TimeOfFire.AddSeconds(_lastTimeStamp);
				ChannelGroup.InputEndTime = endTime;
				StopTrigger.Fire(endTime);
			}, _cancelSignal.Token);

		}

		/// <summary>Handle data that's read before the start trigger has fired.</summary>
		private void HandleSoftwarePrebuffer(RawSoftwareSampleResult sampleResult)
		{
			_prebuffer.AppendData(sampleResult.TimeStamp, sampleResult.Data);
			if (((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger.HasFired)
			{
				_prebuffering = false;
				var fireTime = (StartTrigger.TimeOfFire.Subtract(sampleResult.StartTime).TotalSeconds);
				// The first buffered sample at or after the start trigger time marks where
				// published data begin.
				var startIndex = _prebuffer.BinarySearchTimeStamps(fireTime, false);
				var sampleCount = (int)(_prebuffer.Count - startIndex);

				var stop = false;
				if (StopTrigger is SoftwareLinkedScanTrigger
					&& ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger.HasFired)
				{
					// If the stop trigger has already fired at this point, we return only the samples up to it
					// and note that we should stop.  This can happen if, for example, the 
					// stop trigger occurs milliseconds after the start trigger.
					var stopFireTime = StopTrigger.TimeOfFire.Subtract(sampleResult.StartTime).TotalSeconds;
					if (stopFireTime <= _prebuffer.GetTimestamp(_prebuffer.Count - 1))
					{
						var newStopIndex = _prebuffer.BinarySearchTimeStamps(stopFireTime, true);
						sampleCount = (int)(newStopIndex - startIndex);
						if (sampleCount < 2)
							sampleCount = 2;
						if (sampleCount > _prebuffer.Count)
							sampleCount = (int)_prebuffer.Count;
						stop = true;
					}
				}

				// When the trigger falls after the newest sample, only that last sample is
				// published.
				if (sampleCount <= 0)
				{
					startIndex = _prebuffer.Count - 1;
					sampleCount = 1;
				}
				else if (StopTrigger.Trigger is SampleCountStopTrigger && sampleCount > _stopTrigSampleCount)
				{
					sampleCount = _stopTrigSampleCount;
					stop = true;
				}

				// Time stamps are rebased so the first published sample is at zero.
				_acqStartTimeDiff = _prebuffer.GetTimestamp(startIndex);
				var timeStampData = _prebuffer.GetTimestamps(startIndex, sampleCount, _acqStartTimeDiff);
				var sampleData = _prebuffer.GetData(startIndex, sampleCount);
				var fireTimeStamp = sampleResult.StartTime.AddSeconds(_acqStartTimeDiff);
				ChannelGroup.InputStartTime = fireTimeStamp;
				StartTrigger.Fire(fireTimeStamp);
				_progress.Report(new ScanRunning());
				_lastTimeStamp = timeStampData.Last();
				AddSoftwareDataToChannels(new ProcessedSoftwareSampleResult(sampleData, timeStampData, 0));
				_publishedCount += sampleCount;
				if (stop)
					_cancelSignal.Cancel();
			}
		}

		/// <summary>Construct the raw data to be passed into the software paced channels.</summary>
		/// <returns>data</returns>
		private IList<IList<double>> BuildSoftwarePacedChannelData(IList<double> data)
		{
			var ret = new double[data.Count][];
			for (int i = 0; i < data.Count; i++)
			{
				ret[i] = new[] { data[i] };
			}
			return ret;
		}

		/// <summary> Gets the data for a single software paced sample and queues it for processing.</summary>
		/// <param name="elapsedSeconds">time since the start of the timed operation [s].</param>
		private void DoSoftwareSample(double elapsedSeconds)
		{
			try
			{
				// Ticks after cancellation take no sample.
				if (_cancelSignal.IsCancellationRequested)
					return;

				var sample = GetSingleIO(Controller);
				// Each sample carries its running index, the timer's start time and seconds since
				// it started, from which start and stop times are later worked out. The add gives up
				// on a stop: a full queue whose reader has stopped would block the timer thread forever.
				_rawSampleQueue.Add(new RawSoftwareSampleResult(_actualSampleCount++, _softwareTimer.StartTime, elapsedSeconds, sample), _cancelSignal.Token);
			}
			finally
			{
				// Each sample wakes a prep waiting on the prebuffer, even when reading it failed.
				if (_prebuffering)
					_prebufferReadyWaitHandle.Set();
			}
		}

		/// <summary>Get a new block of data for the scan.</summary>
		/// <param name="countToGet">How many buffer-scans to retrieve</param>
		/// <param name="controller">the Universal Library controller to use</param>
		/// <param name="bufferOverrun">return if there was a buffer overflow</param>
		protected abstract double[][] GetNextScanBlock(int countToGet, ULx.GalsarenDaqController controller,
													   out bool bufferOverrun);

		/// <summary>Adds the scan's channels to the controller.</summary>
		/// <param name="controller">the Universal Library controller to use</param>
		/// <param name="isSoftwarePaced">is the scan to be software paced, not hardware triggered</param>
		protected abstract void AddChannelsToController(ULx.GalsarenDaqController controller, bool isSoftwarePaced);

		/// <summary>if a device can only run scans from low to high with no holes, it returns true here</summary>
		protected abstract bool RequiresContiguousChannels { get; }

		/// <summary>Reads a single sample of each channel.</summary>
		/// <param name="controller">the Universal Library controller to use</param>
		protected abstract double[] GetSingleIO(ULx.GalsarenDaqController controller);

		/// <summary>For optionally supporting a start trigger, defines the way to set it up</summary>
		/// <param name="startTrigger">the <see cref="ScanTrigger"> specifying the start trigger</see></param>
		/// <param name="controller">the Universal Library controller to use</param>
		protected virtual bool SetupHardwareStartTrigger(ScanTrigger startTrigger, ULx.GalsarenDaqController controller)
		{
			var device = Device;
			if (startTrigger.Trigger is AnalogTrigger)
			{
				var trigMinRate = device.Caps.Ai.MinHardwarePacedScanRate;
				if (_scanRate < trigMinRate)
				{
					throw new ScanRateTooLowForTriggerException(ChannelGroup, trigMinRate, device.BoardNum);
				}
				var analogTrigger = (AnalogTrigger)startTrigger.Trigger;
				// must be analog
				controller.TriggerMode = ULx.TriggerMode.Normal;
				switch (analogTrigger.SelectedMode)
				{
					case Hal.Enums.AnalogTriggerMode.TrigAbove:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Analog;
						controller.BasicTrigger.Slope = ULx.TriggerSlope.Positive;
						controller.BasicTrigger.AnalogLevel = analogTrigger.Level1;
						break;
					case Hal.Enums.AnalogTriggerMode.TrigBelow:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Analog;
						controller.BasicTrigger.Slope = ULx.TriggerSlope.Negative;
						controller.BasicTrigger.AnalogLevel = analogTrigger.Level1;
						break;
					case Hal.Enums.AnalogTriggerMode.TrigRising:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.AnalogSlope;
						controller.BasicTrigger.AnalogSlopeTriggerSlope = ULx.TriggerSlope.Positive;
						controller.BasicTrigger.AnalogSlopeTriggerLowLevel = analogTrigger.Level1;
						controller.BasicTrigger.AnalogSlopeTriggerHighLevel = analogTrigger.Level2;
						break;
					case Hal.Enums.AnalogTriggerMode.TrigFalling:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.AnalogSlope;
						controller.BasicTrigger.AnalogSlopeTriggerSlope = ULx.TriggerSlope.Negative;
						controller.BasicTrigger.AnalogSlopeTriggerLowLevel = analogTrigger.Level1;
						controller.BasicTrigger.AnalogSlopeTriggerHighLevel = analogTrigger.Level2;
						break;
					default:
						throw new InvalidOperationException("Unsupported analog trigger mode");
				}
				return true;
			}
			if (startTrigger.Trigger is DigitalTrigger)
			{
				var trigMinRate = GetMinHWRate();
				if (_scanRate < trigMinRate)
				{
					throw new ScanRateTooLowForTriggerException(ChannelGroup, trigMinRate, device.BoardNum);
				}
				var digitalTrigger = (DigitalTrigger)startTrigger.Trigger;
				// must be digital bit
				controller.TriggerMode = ULx.TriggerMode.Normal;
				switch (digitalTrigger.SelectedMode)
				{
					case Hal.Enums.DigitalTriggerMode.PositiveEdge:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Digital8;
						controller.BasicTrigger.Edge = ULx.TriggerEdge.Rising;
						break;
					case Hal.Enums.DigitalTriggerMode.NegativeEdge:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Digital8;
						controller.BasicTrigger.Edge = ULx.TriggerEdge.Falling;
						break;
					case Hal.Enums.DigitalTriggerMode.High:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Digital4Pattern;
						controller.BasicTrigger.DigitalLevel = ULx.DigitalLevel.EqualTo;
						break;
					case Hal.Enums.DigitalTriggerMode.Low:
						controller.BasicTrigger.Type = ULx.BasicTriggerType.Digital4Pattern;
						controller.BasicTrigger.DigitalLevel = ULx.DigitalLevel.NotEqualTo;
						break;
					default:
						throw new InvalidOperationException("Unsupported digital trigger mode");
				}
				return true;
			}
			return false;
		}

		/// <summary>For optionally supporting a stop trigger, defines the way to set it up</summary>
		protected virtual bool SetupHardwareStopTrigger(ScanTrigger stopTrigger, ULx.GalsarenDaqController controller)
		{
			return false;
		}

		/// <summary>If the device doesn't support prebuffering, some applications may not work as desired</summary>
		protected abstract bool SupportsPrebufferring { get; }

		/// <summary>Convert a rectangular 2D array into a jagged array holding the same data.</summary>
		protected static double[][] ToJagged(double[,] newData)
		{
			var rows = newData.GetLength(0);
			var cols = newData.GetLength(1);
			const int doubleSize = sizeof(double);
			var buf = new double[rows][];
			for (var i = 0; i < rows; i++)
			{
				buf[i] = new double[cols];
				// Each row of the rectangular array is stored contiguously, so it is copied in one
				// block of cols times 8 bytes.
				Buffer.BlockCopy(newData, doubleSize * cols * i, buf[i], 0, doubleSize * cols);
			}
			return buf;
		}
		protected abstract double GetMinHWRate();

		private interface IRawSampleResult
		{
		}

		private class RawHardwareSampleResult : IRawSampleResult
		{
			public RawHardwareSampleResult(int newDataStartIndex, IList<IList<double>> data, DateTime startTriggerTime)
			{
				StartIndex = newDataStartIndex;
				StartTime = startTriggerTime;
				Data = data;
			}

			public int StartIndex { get; private set; }
			public DateTime StartTime { get; private set; }
			public IList<IList<double>> Data { get; set; }
		}

		private class RawSoftwareSampleResult : IRawSampleResult
		{
			public RawSoftwareSampleResult(int startIndex, DateTime startTime, double timeStamp, IList<double> data)
			{
				StartIndex = startIndex;
				TimeStamp = timeStamp;
				Data = data;
				StartTime = startTime;
			}

			public DateTime StartTime { get; private set; }
			public int StartIndex { get; private set; }
			public double TimeStamp { get; private set; }
			public IList<double> Data { get; private set; }
		}

		private class ProcessedHardwareSampleResult
		{
			public ProcessedHardwareSampleResult(IList<IList<double>> data, int startIndex)
			{
				Data = data;
				StartIndex = startIndex;
			}

			public IList<IList<double>> Data { get; private set; }
			public int StartIndex { get; private set; }
		}

		private class ProcessedSoftwareSampleResult
		{
			public ProcessedSoftwareSampleResult(IList<IList<double>> data, IList<double> timeStamps, int startIndex)
			{
				Data = data;
				TimeStamps = timeStamps;
				StartIndex = startIndex;
			}

			public IList<IList<double>> Data { get; private set; }
			public IList<double> TimeStamps { get; private set; }
			public int StartIndex { get; private set; }
		}
	}
}
