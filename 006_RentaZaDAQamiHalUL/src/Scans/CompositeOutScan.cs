using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.Scans.Buffers;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.UL.OutputSignals;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Shared;
using ULx;
using AnalogMeasurementType = ULx.AnalogMeasurementType;
using ChannelInfo = ULx.GalsarenDaq.ChannelInfo;
using ResourceType = ULx.GalsarenDaq.ResourceType;

namespace RentaZa.DAQami.Hal.UL.Scans
{
    /// <summary>
    /// Each scan owns its own controllers, timers and wait handles, and the wait handles are shared
    /// between the output loops and the event handlers that set them.
    /// </summary>
    internal class CompositeOutScan : Scan
    {
        /// <summary>
        /// Target length of one output buffer in seconds: the buffer holds desiredScanRate *
        /// BUFFER_SIZE_SECONDS samples per channel before DoPacedOutput applies its minimum and
        /// packet rounding.
        /// </summary>
        private const double BUFFER_SIZE_SECONDS = 1;

        private readonly ULDevice _device;
        private readonly CompositeOutChannelGroup _channelGroup;
        /// <summary>
        /// Combined analog-plus-digital controller, used only when both the analog side and the
        /// digital side have a scan-based signal; AddChannels registers every active channel here
        /// as well.
        /// </summary>
        private CompoDaqController _compoController;
        /// <summary>
        /// Analog-only controller, used when analog output runs alone or beside a separately driven
        /// digital side.
        /// </summary>
        private AoDaqController _aoController;
        /// <summary>
        /// Digital-only controller, the digital counterpart of _aoController.
        /// </summary>
        private DoDaqController _doController;
        /// <summary>
        /// During paced output this timer fires four times per buffer duration and wakes
        /// DoPacedOutput through _timerWaitHandle; its interval is recomputed whenever the buffer
        /// is rebuilt.
        /// </summary>
        private System.Timers.Timer _scanTimer;
        /// <summary>
        /// One-shot 250 ms timer (Prep turns AutoReset off) that reopens _restartLimiterWaitHandle,
        /// so a re-primed paced output cannot restart the hardware sooner than 250 ms after its
        /// previous start.
        /// </summary>
        private readonly System.Timers.Timer _restartLimitTimer = new System.Timers.Timer(250);

        /// <summary>
        /// Auto-reset, so each WaitAny that returns on it consumes the timer tick. It is created
        /// signaled, so the first WaitAny in DoPacedOutput returns at once and priming starts
        /// without waiting for the timer.
        /// </summary>
        private readonly EventWaitHandle _timerWaitHandle;
        /// <summary>
        /// Manual-reset flag that is set when any output channel changes its selected signal; both
        /// output loops exit on it. It is created signaled, but RunOutput resets it before every
        /// pass, including the first.
        /// </summary>
        private readonly EventWaitHandle _signalsDirtyWaitHandle;
        /// <summary>
        /// Manual-reset flags set when a property of an analog or a digital signal changes. Each
        /// stays set until the output loop that watches it resets it during a rebuild, and both
        /// start signaled, so the first pass counts as dirty.
        /// </summary>
        private readonly EventWaitHandle _aoSignalPropertyChangedWaitHandle;
        private readonly EventWaitHandle _doSignalPropertyChangedWaitHandle;
        /// <summary>
        /// Gate that is open when a hardware restart is allowed: DoPacedOutput closes it after each
        /// start, and _restartLimitTimer reopens it 250 ms later. It is created open.
        /// </summary>
        private readonly EventWaitHandle _restartLimiterWaitHandle;

        private IProgress<ScanProgress> _progress;
        /// <summary>
        /// Linked to the caller's token in Prep so that the stop-trigger handlers can cancel the
        /// scan themselves; its WaitHandle also takes part in every output loop's WaitAny.
        /// </summary>
        private CancellationTokenSource _cancelSignal;

        public CompositeOutScan(CompositeOutChannelGroup channelGroup)
            : base(channelGroup)
        {
            _device = channelGroup.Device;
            _channelGroup = channelGroup;

            _timerWaitHandle = new AutoResetEvent(true);
            _signalsDirtyWaitHandle = new ManualResetEvent(true);
            _aoSignalPropertyChangedWaitHandle = new ManualResetEvent(true);
            _doSignalPropertyChangedWaitHandle = new ManualResetEvent(true);
            _restartLimiterWaitHandle = new ManualResetEvent(true);
        }

        /// <summary>
        /// Builds the three controllers, registers the active channels on them and has each
        /// controller process its channel list, checking the controller for errors after each step.
        /// </summary>
        private void CreateControllers()
        {
            // Controller construction holds the lock on the shared DaqDevInfoApi instance, so it
            // is serialized with any other code that locks the same object.
            lock (DaqDevInfoApi.Instance)
            {
                _compoController = new CompoDaqController(_device.BoardNum) { Regenerate = false };
                _aoController = new AoDaqController(_device.BoardNum) { Regenerate = false };
                _doController = new DoDaqController(_device.BoardNum) { Regenerate = false };
            }

            // AddChannels runs before ProcessChannels, so each controller processes a complete
            // channel list.
            AddChannels();

            //process the controllers.
            _compoController.ProcessChannels();
            CheckError(_compoController, false);
            _aoController.ProcessChannels();
            CheckError(_aoController, false);
            _doController.ProcessChannels();
            CheckError(_doController, false);
        }

        /// <summary>
        /// DoPacedOutput rounds the buffer size up to this packet size, which is taken from the
        /// device's composite capabilities for all three controllers.
        /// </summary>
        private int PacketSize
        {
            get { return _device.Caps.Compo.PacketSize; }
        }

        private ULAoChannelGroup AoChannelGroup
        {
            get { return CompositeChannelGroup.AoChannelGroup; }
        }

        private ULDigitalChannelGroup DigitalChannelGroup
        {
            get { return CompositeChannelGroup.DigitalChannelGroup; }
        }

        /// <summary>
        /// Returns the group passed to the base constructor cast back to its concrete type; the Ao
        /// and Digital group properties above read through it.
        /// </summary>
        private CompositeOutChannelGroup CompositeChannelGroup
        {
            get { return (CompositeOutChannelGroup)ChannelGroup; }
        }

        /// <summary>
        /// Each active analog channel and each qualifying digital port is added twice, once to the
        /// combined controller and once to the matching single-type controller, so RunOutput can
        /// pick either route later without reconfiguring the controllers.
        /// </summary>
        private void AddChannels()
        {
            // Add channels to controllers.
            foreach (IHalChannel rawChannel in _channelGroup.AoChannelGroup)
            {
                if (rawChannel.IsActive)
                {
                    _compoController.AddChannel(CreateMccDaqChannelInfo(_compoController, rawChannel));
                    CheckError(_compoController, false);

                    _aoController.AddChannel(CreateMccDaqChannelInfo(_aoController, rawChannel));
                    CheckError(_aoController, false);
                }
            }

            // Only ports holding at least one active channel set to Output are considered; a port
            // with only input or inactive channels is registered nowhere.
            var ports =
                _channelGroup.DigitalChannelGroup.Ports
                    .Where(port =>
                        port.Any(channel =>
                            channel.IsActive &&
                            channel.Direction == IODirection.Output)).ToArray();
            foreach (IDigitalPort port in ports)
            {
                // The port must also be active itself. Ports are cast to ULDigitalPort because
                // CreateMccDaqChannelInfo recognizes only that concrete type.
                if (port.IsActive)
                {
                    _compoController.AddChannel(CreateMccDaqChannelInfo(_compoController, (ULDigitalPort)port));
                    CheckError(_compoController, false);

                    _doController.AddChannel(CreateMccDaqChannelInfo(_doController, (ULDigitalPort)port));
                    CheckError(_doController, false);
                }
            }
        }

        /// <summary>
        /// Translates a HAL channel into the driver's ChannelInfo bound to the given controller.
        /// Analog outputs carry their requested range in base units and a measurement type, digital
        /// ports carry their output name, code and mask, and any other channel type throws.
        /// </summary>
        private ChannelInfo CreateMccDaqChannelInfo(GalsarenDaqController controller, IHalChannel rawChannel)
        {
            if (rawChannel is ULAnalogOutputChannel)
            {
                var channel = (ULAnalogOutputChannel)rawChannel;
                var channelInfo = new ChannelInfo
                {
                    Channel = channel.ChannelNumber,
                    DeviceID = Device.BoardNum,
                    GroupNumber = 0,  // Not Supported
                    Mask = 0,    // Not Supported
                    Scale = 0,   // Not Supported
                    Valid = true,
                    Type = ResourceType.AoChannel
                };
                // The selected range's limits are converted to volts or amps; for example, a range
                // of -5000 to 5000 MilliVolts becomes -5 to 5.
                Range unscaledRange = channel.SelectedRange;
                Units units = unscaledRange.Units;
                // The units also decide the measurement type, and any unit that is not a volt or
                // amp variant makes GetMeasurementType throw.
                channelInfo.ExtendedAioInfo.MeasurementType = GetMeasurementType(units);
                channelInfo.ExtendedAioInfo.RequestedLowerLimit = Convert.ToSingle(ToBaseUnits(unscaledRange.Min,
                    units));
                channelInfo.ExtendedAioInfo.RequestedUpperLimit = Convert.ToSingle(ToBaseUnits(unscaledRange.Max,
                    units));
                channelInfo.ControllerRef = controller;
                return channelInfo;
            }

            if (rawChannel is ULDigitalPort)
            {
                var port = (ULDigitalPort)rawChannel;
                return new ChannelInfo
                {
                    Name = port.OutputChannelInfo.Name,
                    Channel = port.OutputChannelInfo.Code,
                    DeviceID = Device.BoardNum,
                    GroupNumber = 0,  // Not Supported
                    Mask = (int)port.OutputChannelInfo.Mask,
                    Scale = 1,
                    Valid = true,
                    Type = ResourceType.DioPort,
                    ControllerRef = controller
                };
            }

            throw new InvalidOperationException("Unexpected channel type");
        }

        /// <summary>
        /// Maps every voltage unit to BipolarVoltage and every current unit to Current; any other
        /// unit is rejected as unusable for an analog output range.
        /// </summary>
        private static AnalogMeasurementType GetMeasurementType(Units units)
        {
            switch (units)
            {
                case Units.MilliVolts:
                case Units.MicroVolts:
                case Units.Volts:
                    return AnalogMeasurementType.BipolarVoltage;

                case Units.MilliAmps:
                case Units.MicroAmps:
                case Units.Amps:
                    return AnalogMeasurementType.Current;

                default:
                    throw new InvalidOperationException("Invalid units for an Ao channel.");
            }
        }

        /// <summary>
        /// Scales a value in volts or amps, or in their milli and micro forms, to plain volts or
        /// amps; for example, 2500 MicroAmps becomes 0.0025. Any other unit throws.
        /// </summary>
        public static double ToBaseUnits(double value, Units units)
        {
            switch (units)
            {
                case Units.Volts:
                    return value; // Base Unit
                case Units.MilliVolts:
                    return (value / 1000);
                case Units.MicroVolts:
                    return (value / 1000000);
                case Units.Amps:
                    return value; // Base Unit
                case Units.MilliAmps:
                    return (value / 1000);
                case Units.MicroAmps:
                    return (value / 1000000);
                default:
                    throw new InvalidOperationException("Invalid units");
            }
        }

        /// <summary>
        /// Always reports failure, so Prep rejects any start trigger that would need hardware
        /// setup.
        /// </summary>
        private bool SetupHardwareStartTrigger(ScanTrigger startTrigger)
        {
            return false;
        }

        private bool SetupHardwareStopTrigger(ScanTrigger stopTrigger)
        {
            return false;
        }

        /// <summary>
        /// Prepares the scan before Start: links the cancellation source, runs the base
        /// preparation, builds the controllers, hooks the timers, and checks that both triggers are
        /// kinds this scan can serve. Any other start or stop trigger throws
        /// InvalidOperationException.
        /// </summary>
        internal override async Task Prep(IProgress<ScanProgress> progress, CancellationToken cancelToken,
            ScanTrigger startTrigger, ScanTrigger stopTrigger)
        {
            // The linked source lets the stop-trigger handlers cancel the scan while the caller's
            // token still applies.
            _cancelSignal = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
            _progress = progress;

            // The base preparation receives the linked token, so a stop trigger cancels it as
            // well.
            await base.Prep(progress, _cancelSignal.Token, startTrigger, stopTrigger);

            CreateControllers();

            // Setup the control timer
            _scanTimer = new System.Timers.Timer();
            _scanTimer.Elapsed += OnScanTimerElapsed;

            // One-shot, so each restart in DoPacedOutput arms exactly one 250 ms delay.
            _restartLimitTimer.AutoReset = false;
            _restartLimitTimer.Elapsed += OnRestartLimitTimerElapsed;

            //set up the appropriate hardware triggers.
            if (!(StartTrigger is SoftwareLinkedScanTrigger) &&
                !(StartTrigger is InputOutputLinkedScanTrigger) &&
                !(StartTrigger.Trigger is ManualTrigger))
            {
                // Start waits for software-linked, input/output-linked and manual start triggers
                // itself; every other kind would need hardware setup, which
                // SetupHardwareStartTrigger never provides.
                if (!SetupHardwareStartTrigger(StartTrigger))
                {
                    throw new InvalidOperationException("Unsupported start trigger selected");
                }
            }

            //set up the stop triggers
            if (StopTrigger is SoftwareLinkedScanTrigger)
            {
                // A software-linked stop is driven by its internal trigger, and the handler
                // cancels the scan when that trigger fires.
                var linkedTrigger = ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger;
                linkedTrigger.Fired += OnSoftwareLinkedStopTriggerTriggered;
            }
            else if (StopTrigger.Trigger is ManualTrigger)
            {
                // A manual stop trigger cancels the scan when its Fired event is raised.
                StopTrigger.Fired += OnManualStopTriggerTriggered;
            }
            else
            {
                // No hardware stop triggers are supported.
                throw new InvalidOperationException("Unknown stop trigger type");
            }
        }

        private void OnManualStopTriggerTriggered(object sender, TriggeredEventArgs e)
        {
            _cancelSignal.Cancel();
        }

        /// <summary>
        /// Runs the scan. It waits for a software-linked or input/output-linked start trigger if
        /// one is set, then runs RunOutput on a long-running task and completes when that task
        /// ends. A manual start trigger goes straight to output.
        /// </summary>
        internal override async Task Start()
        {
            await base.Start();

            // A software-linked start waits on its internal trigger, while an input/output-linked
            // one is awaited directly.
            if (StartTrigger is SoftwareLinkedScanTrigger)
            {
                IHalDigitalTrigger internalTrigger = ((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger;
                await WaitForTrigger(internalTrigger, _cancelSignal.Token);
            }
            else if (StartTrigger is InputOutputLinkedScanTrigger)
            {
                await WaitForTrigger(StartTrigger, _cancelSignal.Token);
            }

            // A stop trigger or the caller can cancel while the start trigger is being awaited,
            // and in that case output is skipped entirely.
            if (!_cancelSignal.IsCancellationRequested)
            {
                System.Action action = RunOutput;
                // The output loops block their thread on wait handles, so RunOutput is run through
                // RunLongRunning.
                await TaskUtils.RunLongRunning(action, _cancelSignal.Token);
            }
        }

        /// <summary>
        /// These handlers only set flags; all controller work stays on the output-loop threads,
        /// which see the flags on their next wake-up.
        /// </summary>
        private void OnDoSignalPropertyChanged(object sender, SignalPropertyChangedEventArgs e)
        {
            _doSignalPropertyChangedWaitHandle.Set();
        }

        private void OnAoSignalPropertyChanged(object sender, SignalPropertyChangedEventArgs e)
        {
            _aoSignalPropertyChangedWaitHandle.Set();
        }

        private void OnChannelSelectedSignalChanged(object sender, EventArgs e)
        {
            _signalsDirtyWaitHandle.Set();
        }

        private void OnSoftwareLinkedStopTriggerTriggered(object sender, TriggeredEventArgs e)
        {
            _cancelSignal.Cancel();
        }

        /// <summary>
        /// Maps each active output channel to its currently selected signal. Bidirectional channels
        /// are included only while they are set to Output, and every other active channel is
        /// treated as an output channel.
        /// </summary>
        private Dictionary<IHalChannel, IOutputSignal> GetSignals()
        {
            var signals = new Dictionary<IHalChannel, IOutputSignal>();

            foreach (IHalChannel channel in ChannelGroup)
            {
                if (channel.IsActive)
                {
                    if (channel is IHalInputOutputChannel)
                    {
                        if (((IHalInputOutputChannel)channel).Direction == IODirection.Output)
                        {
                            signals.Add(channel, ((IHalOutputChannel)channel).SelectedSignal);
                        }
                    }
                    else
                    {
                        // A channel that is not an input/output channel is cast straight to
                        // IHalOutputChannel.
                        signals.Add(channel, ((IHalOutputChannel)channel).SelectedSignal);
                    }
                }
            }

            return signals;
        }

        /// <summary>
        /// Streams buffered, hardware-timed output through one controller until cancellation or a
        /// selected-signal change. On the first pass, and again whenever a watched signal property
        /// changes, it resets the signals, recomputes the rate and buffer size, rebuilds the buffer
        /// factory, writes one buffer and starts the controller. After that, timer ticks write
        /// further buffers once the hardware has consumed enough samples. The factory and the
        /// controller are stopped on every exit.
        /// </summary>
        private void DoPacedOutput(GalsarenDaqController controller, IDictionary<IHalChannel, IOutputSignal> signals)
        {
            bool timedOut, underRun;
            long samplesWritten;


            // Each controller waits on the shared dirty flag, the property flag for the signals it
            // drives, the timer and cancellation; the combined controller watches both property
            // flags.
            WaitHandle[] waitHandles;
            if (controller is AoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _aoSignalPropertyChangedWaitHandle, _timerWaitHandle,
                    _cancelSignal.Token.WaitHandle
                };
            }
            else if (controller is DoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _doSignalPropertyChangedWaitHandle, _timerWaitHandle,
                    _cancelSignal.Token.WaitHandle
                };
            }
            else if (controller is CompoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _aoSignalPropertyChangedWaitHandle, _doSignalPropertyChangedWaitHandle,
                    _timerWaitHandle, _cancelSignal.Token.WaitHandle
                };
            }
            else
            {
                throw new InvalidOperationException("Unknown controller type");
            }

            // These hold the current configuration across loop iterations and are reassigned only
            // while priming or rebuilding.
            float desiredScanRate = 0;
            int bufferSize = 0;
            OutputBufferFactory bufferFactory = null;

            try
            {
                // samplesWrittenCount counts samples per channel handed to the controller since
                // its last start, and is compared with ScanCount to decide when another buffer is
                // written.
                int samplesWrittenCount = 0;
                bool primingBuffers = true;

                while (true)
                {
                    // Returns on any one of the handles. Manual-reset flags stay set, so they can
                    // be tested again below; only the auto-reset timer handle is consumed.
                    WaitHandle.WaitAny(waitHandles);

                    // A selected-signal change ends this loop so RunOutput can regather the
                    // signals; the flag is only tested here, and RunOutput resets it.
                    if (_cancelSignal.IsCancellationRequested || _signalsDirtyWaitHandle.WaitOne(0))
                        break;

                    // The status is refreshed and checked on every wake-up, before ScanCount is
                    // read below.
                    controller.UpdateStatus();
                    CheckError(controller, true);

                    bool isPropertyDirty;

                    if (controller is AoDaqController)
                    {
                        isPropertyDirty = _aoSignalPropertyChangedWaitHandle.WaitOne(0);
                    }
                    else if (controller is DoDaqController)
                    {
                        isPropertyDirty = _doSignalPropertyChangedWaitHandle.WaitOne(0);
                    }
                    else if (controller is CompoDaqController)
                    {
                        // The combined controller counts as dirty when either the analog side or
                        // the digital side has changed.
                        isPropertyDirty = _doSignalPropertyChangedWaitHandle.WaitOne(0) ||
                            _aoSignalPropertyChangedWaitHandle.WaitOne(0);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown controller type");
                    }

                    // Priming and property changes both go through the full rebuild below.
                    if (primingBuffers || isPropertyDirty)
                    {
                        if (controller is AoDaqController)
                        {
                            // The flags are cleared before the rebuild, so a change raised during
                            // the rebuild leaves its flag set and causes another rebuild on a
                            // later wake-up.
                            _aoSignalPropertyChangedWaitHandle.Reset();
                        }
                        else if (controller is DoDaqController)
                        {
                            _doSignalPropertyChangedWaitHandle.Reset();
                        }
                        else if (controller is CompoDaqController)
                        {
                            _aoSignalPropertyChangedWaitHandle.Reset();
                            _doSignalPropertyChangedWaitHandle.Reset();
                        }
                        else
                        {
                            throw new InvalidOperationException("Unknown controller type");
                        }

                        // Each signal is reset before any buffers are generated from it with the
                        // new settings.
                        foreach (IOutputSignal signal in signals.Values)
                        {
                            signal.Reset();
                        }

                        desiredScanRate = (float)GetScanRate(controller, signals.Values);

                        //calculate the bufferSize and set up the board.

                        if (IsSoftwarePacedScan(controller, desiredScanRate))
                        {
                            // A software-paced scan needs only about one buffer-second of samples,
                            // with a minimum of one sample.
                            bufferSize = (int)Math.Max(1, desiredScanRate * BUFFER_SIZE_SECONDS);
                        }
                        else
                        {
                            // A hardware-paced buffer holds at least GetMinPrimingBufferSize
                            // samples; for example, at 1000 scans per second with a minimum of
                            // 8192, the buffer is 8192 samples, not 1000.
                            bufferSize = (int)Math.Max(GetMinPrimingBufferSize(controller),
                                desiredScanRate * BUFFER_SIZE_SECONDS);
                        }


                        //Round up to the nearest packet size.
                        int bufferPacketCount = PacketSize;
                        // Rounds up to the packet size: with bufferSize 1000 and PacketSize 64,
                        // 1000 % 64 is 40, so 24 is added, giving 1024.
                        bufferSize += bufferPacketCount - (bufferSize % bufferPacketCount);


                        // The previous factory is stopped before it is replaced, so only the new
                        // factory is left running.
                        if (bufferFactory != null)
                        {
                            bufferFactory.Stop();
                        }

                        // Setup memory handles
                        bufferFactory = CreateBufferFactory(controller, signals, 5, desiredScanRate, bufferSize);

                        // The new factory is built for five buffers of bufferSize samples per
                        // channel at the new rate, and is started before any buffer is requested.
                        bufferFactory.Start();

                        // Notify driver of prefilled data
                        controller.SetTimingSampleCount(bufferSize, SampleMode.Finite);


                        //Update our timer to reflect the new bufferSize
                        var scanTimerInterval = (double)bufferSize / desiredScanRate / 4 * 1000;
                        // The timer fires four times per buffer duration; for example, 1024
                        // samples at 1000 scans per second give 1.024 s / 4 = 256 ms.
                        _scanTimer.Interval = scanTimerInterval;

                        //Start the scan.
                        if (primingBuffers)
                        {
                            // On the first pass the controller has not run yet, so there is
                            // nothing to stop, and only the timer is started.
                            _scanTimer.Start();
                        }
                        else
                        {
                            // On a rebuild, the code waits until at least 250 ms have passed since
                            // the previous start and then stops the running controller.
                            _restartLimiterWaitHandle.WaitOne();
                            controller.Stop();
                        }

                        // Before the start, the output buffers are cleared, the factory's
                        // EnsureCount is called with 2, and one buffer is written as the initial
                        // data; a timeout or underrun at this point aborts with an exception.
                        controller.ResetSwPacedOutputBuffers();
                        bufferFactory.EnsureCount(2);
                        object buffer = bufferFactory.GetNextBuffer();
                        SetNextScanData(controller, buffer, out timedOut, out underRun, out samplesWritten);
                        bufferFactory.FreeBuffer(buffer);
                        if (timedOut || underRun)
                        {
                            throw new Exception();
                        }

                        // Start takes the rate by reference, and the value it leaves there is
                        // stored as the group's actual scan rate.
                        controller.Start(ref desiredScanRate, 0);
                        CheckError(controller, true);

                        ChannelGroup.ActualInputScanRate = desiredScanRate;

                        // Counts the buffer just written; the write below on this same pass adds a
                        // second one, so two buffers are queued after each start.
                        samplesWrittenCount = bufferSize;

                        // restart the latimer.
                        _restartLimiterWaitHandle.Reset();
                        // Closing the restart gate and restarting the one-shot timer makes the 250
                        // ms window count from this start.
                        _restartLimitTimer.Stop();
                        _restartLimitTimer.Start();
                    }

                    // Only write new data into the buffer if it is available.
                    if (primingBuffers || controller.ScanCount >= (samplesWrittenCount - bufferSize))
                    {
                        // Another buffer is written while priming, or once ScanCount reaches
                        // samplesWrittenCount - bufferSize; for example, with bufferSize 1024 and
                        // 3072 samples written, writing resumes when ScanCount reaches 2048.
                        object buffer = bufferFactory.GetNextBuffer();
                        SetNextScanData(controller, buffer, out timedOut, out underRun, out samplesWritten);
                        bufferFactory.FreeBuffer(buffer);
                        // A timeout or underrun stops the controller before the exception is
                        // thrown, and the finally block then stops it again.
                        if (timedOut)
                        {
                            controller.Stop();
                            throw new TimeoutException();
                        }

                        if (underRun)
                        {
                            controller.Stop();
                            throw new BufferUnderrunException(controller.DeviceID);
                        }

                        samplesWrittenCount += bufferSize;
                    }

                    // After the first pass, writes depend only on ScanCount, and rebuilds happen
                    // only on property changes.
                    primingBuffers = false;
                }

                // A final status check after a normal exit, so an error since the last wake-up
                // still reaches CheckError.
                controller.UpdateStatus();
                CheckError(controller, true);
            }
            finally
            {
                // Runs on every exit, including exceptions, so the factory and the controller are
                // stopped even when a write fails.
                if (bufferFactory != null)
                {
                    bufferFactory.Stop();
                }
                controller.Stop();
            }
        }

        /// <summary>
        /// Values are written once, and again each time a signal property changes. The constant
        /// value is written when this loop begins, before the first wait.
        /// </summary>
        private void DoNonPacedOutput(GalsarenDaqController controller, IReadOnlyDictionary<IHalChannel, IOutputSignal> signals)
        {
            var activeChannelCount =
                ChannelGroup.Count(channel => channel.IsActive);


            // Non-paced output has no timer handle: it wakes only for a selected-signal change, a
            // property change or cancellation.
            WaitHandle[] waitHandles;
            if (controller is AoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _aoSignalPropertyChangedWaitHandle, _cancelSignal.Token.WaitHandle
                };
            }
            else if (controller is DoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _doSignalPropertyChangedWaitHandle, _cancelSignal.Token.WaitHandle
                };
            }
            else if (controller is CompoDaqController)
            {
                waitHandles = new WaitHandle[]
                {
                    _signalsDirtyWaitHandle, _doSignalPropertyChangedWaitHandle, _aoSignalPropertyChangedWaitHandle,
                    _cancelSignal.Token.WaitHandle
                };
            }
            else
            {
                throw new InvalidOperationException("Unknown controller type");
            }

            // The first iteration skips the wait and writes immediately.
            bool firstPass = true;
            while (true)
            {
                if (!firstPass)
                    WaitHandle.WaitAny(waitHandles);

                if (_cancelSignal.IsCancellationRequested)
                    return;

                // A selected-signal change returns so that RunOutput can regather the signals.
                if (_signalsDirtyWaitHandle.WaitOne(0))
                    return;

                //Only flush the buffers and reconfigure things if we actualy changed our signal.
                //THe conditional will flush the buffeers
                bool isPropertyDirty;
                if (controller is AoDaqController)
                {
                    isPropertyDirty = _aoSignalPropertyChangedWaitHandle.WaitOne(0);
                }
                else if (controller is DoDaqController)
                {
                    isPropertyDirty = _doSignalPropertyChangedWaitHandle.WaitOne(0);
                }
                else if (controller is CompoDaqController)
                {
                    isPropertyDirty = _doSignalPropertyChangedWaitHandle.WaitOne(0) ||
                        _aoSignalPropertyChangedWaitHandle.WaitOne(0);
                }
                else
                {
                    throw new InvalidOperationException("Unknown controller type");
                }

                // The first pass always writes the current constant value.
                if (firstPass || isPropertyDirty)
                {
                    // The flags are cleared before the write, so a change that arrives during the
                    // write is picked up on the next pass.
                    if (controller is AoDaqController)
                    {
                        _aoSignalPropertyChangedWaitHandle.Reset();
                    }
                    else if (controller is DoDaqController)
                    {
                        _doSignalPropertyChangedWaitHandle.Reset();
                    }
                    else if (controller is CompoDaqController)
                    {
                        _aoSignalPropertyChangedWaitHandle.Reset();
                        _doSignalPropertyChangedWaitHandle.Reset();
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown controller type");
                    }

                    // Writes one value per channel through SingleIO and then checks the controller
                    // for errors.
                    SingleIO(controller, signals);
                    CheckError(controller, true);
                    firstPass = false;
                }
            }
        }

        /// <summary>
        /// Both timer callbacks only open the wait handles that the output loops block on.
        /// </summary>
        private void OnRestartLimitTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _restartLimiterWaitHandle.Set();
        }

        private void OnScanTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timerWaitHandle.Set();
        }

        /// <summary>
        /// Hardware-paced buffers hold at least twice the DAC FIFO size, with 4096 used when the
        /// reported FIFO size is smaller; for example, a 2048 FIFO gives 8192 and a 16384 FIFO
        /// gives 32768.
        /// </summary>
        private int GetMinPrimingBufferSize(GalsarenDaqController controller)
        {
            var fifoCount = Math.Max(DaqDevInfoApi.Instance.GetDACFifoSize(controller.DeviceType), 4096);
            return fifoCount * 2;
        }

        /// <summary>
        /// Picks a scan rate from the signals. A single signal uses its IdealScanRate, or 10 if it
        /// is not scan-based. With several signals, the highest of those values is multiplied by
        /// ten, so ideal rates of 100 and 250 give 2500. The result is passed to Clamp with the
        /// device's minimum hardware-paced rate and the group's maximum output rate.
        /// </summary>
        private double GetScanRate(GalsarenDaqController controller, IEnumerable<IOutputSignal> signals)
        {
            var deviceMinScanRate = _device.Caps.Compo.MinHardwarePacedScanRate;

            double requestedMinScanRate;
            if (signals.Count() == 1)
            {
                IOutputSignal signal = signals.First();
                if (signal is IScanBasedSignal)
                {
                    requestedMinScanRate = ((IScanBasedSignal)signal).IdealScanRate;
                }
                else
                {
                    requestedMinScanRate = 10;
                }
            }
            else
            {
                requestedMinScanRate = signals.Max(signal => signal is IScanBasedSignal 
                    ? ((IScanBasedSignal)signal).IdealScanRate 
                    : 10) * 10;  // * 10 to allow some response time
            }

            return requestedMinScanRate.Clamp(deviceMinScanRate, ChannelGroup.MaxOutputScanRate);
        }

        /// <summary>
        /// Builds the buffer factory that matches the controller type. Analog buffers span the
        /// lowest to the highest active analog channel, digital buffers use the digital group, and
        /// combined buffers use the whole composite group.
        /// </summary>
        private OutputBufferFactory CreateBufferFactory(GalsarenDaqController controller,
            IDictionary<IHalChannel, IOutputSignal> signals,
            int capacity, float scanRate, int samplesPerChannel)
        {
            if (controller is AoDaqController)
            {
                int highChannel = GetHighChan(AoChannelGroup);
                int lowChannel = GetLowChan(AoChannelGroup);
                return new AoBufferFactory(highChannel, lowChannel, AoChannelGroup, signals, capacity, scanRate,
                    samplesPerChannel);
            }

            if (controller is DoDaqController)
            {
                return new DoBufferFactory(DigitalChannelGroup, signals, capacity, scanRate, samplesPerChannel);
            }

            if (controller is CompoDaqController)
            {
                return new CompoBufferFactory(CompositeChannelGroup, signals, capacity, scanRate, samplesPerChannel);
            }

            throw new InvalidOperationException("Unknown controller type");
        }

        /// <summary>
        /// Casts the buffer to the shape the controller expects: double[,] for analog, uint[,] for
        /// digital, and, for the combined controller, a CompoBuffer whose analog and digital parts
        /// are passed together. The timeout argument is 10000.
        /// </summary>
        private void SetNextScanData(GalsarenDaqController controller, object buffer, out bool timedOut, out bool underRun,
            out long numberOfSamplesWritten)
        {
            if (controller is AoDaqController)
            {
                controller.SetNextScanData((double[,])buffer, 10000, out timedOut, out underRun,
                    out numberOfSamplesWritten);
            }
            else if (controller is DoDaqController)
            {
                controller.SetNextScanData((uint[,])buffer, 10000, out timedOut, out underRun,
                    out numberOfSamplesWritten);
            }
            else if (controller is CompoDaqController)
            {
                var compoBuffer = (CompoBuffer)buffer;
                controller.SetNextScanData(compoBuffer.AoData, compoBuffer.DoData, 10000, out timedOut, out underRun,
                    out numberOfSamplesWritten);
            }
            else
            {
                throw new InvalidOperationException("Unexpected controller type");
            }
        }

        /// <summary>
        /// Writes a single set of values immediately. For digital output it sends one word per
        /// active output port, with each signalled channel's bit set by its BooleanSignal. For
        /// analog output it sends one value per channel number from the lowest to the highest
        /// active channel, taken from each DCSignal. A timeout throws TimeoutException.
        /// </summary>
        private void SingleIO(GalsarenDaqController controller,
            IReadOnlyDictionary<IHalChannel, IOutputSignal> signals)
        {
            if (controller is DoDaqController)
            {
                // entryIndex advances once per port, so entry n belongs to the n-th active output
                // port, and bit portIndex belongs to the channel at that position in the port.
                var dataBuffer = new uint[DigitalChannelGroup.BufferEntryCount];
                int entryIndex = 0;
                foreach (IDigitalPort port in DigitalChannelGroup.ActiveOutputPorts)
                {
                    for (int portIndex = 0; portIndex < port.Count; portIndex++)
                    {
                        IDigitalChannel channel = port[portIndex];

                        if (signals.ContainsKey(channel))
                        {
                            // Non-paced digital signals are expected to be BooleanSignal; any
                            // other signal type fails this cast.
                            dataBuffer[entryIndex] = ((BooleanSignal)signals[channel]).SetBitToValue(dataBuffer[entryIndex],
                                portIndex);
                        }
                    }

                    entryIndex++;
                }

                bool timedOut;
                controller.SingleIO(dataBuffer, 5000, out timedOut);

                if (timedOut)
                {
                    throw new TimeoutException();
                }
            }
            else if (controller is AoDaqController)
            {
                int high = GetHighChan(AoChannelGroup);
                int low = GetLowChan(AoChannelGroup);
                // The buffer covers every channel number between the lowest and the highest active
                // channel; for example, active channels 1 and 3 give three entries, for channels
                // 1, 2 and 3, and channel 2 stays 0 if it has no signal.
                float[] dataBuffer = new float[(high - low) + 1];

                for (int dataBufferIndex = 0; dataBufferIndex < dataBuffer.Length; dataBufferIndex++)
                {
                    int channelIndex = dataBufferIndex + low;

                    // The group is indexed by channel number here.
                    IHalChannel channel = AoChannelGroup[channelIndex];

                    IOutputSignal signal;
                    if (signals.TryGetValue(channel, out signal))
                    {
                        // Non-paced analog signals are expected to be DCSignal, and the value is
                        // written in base units.
                        var analogSignal = (DCSignal)signal;
                        dataBuffer[dataBufferIndex] = (float)analogSignal.GetValueInBaseUnits();
                    }
                }

                bool timedOut;
                controller.SingleIO(dataBuffer, 5000, out timedOut);
                if (timedOut)
                {
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// Channel number of the first active channel in group order; First throws if no channel is
        /// active.
        /// </summary>
        private int GetLowChan(HalChannelGroup channelGroup)
        {
            return channelGroup.First(channel => channel.IsActive).ChannelNumber;
        }

        /// <summary>
        /// Channel number of the last active channel in group order; Last throws if no channel is
        /// active.
        /// </summary>
        private int GetHighChan(HalChannelGroup channelGroup)
        {
            return channelGroup.Last(channel => channel.IsActive).ChannelNumber;
        }

        /// <summary>
        /// Body of the scan, which Start runs on a long-running task. It subscribes to
        /// selected-signal changes, fires the start trigger with the start time and reports
        /// ScanRunning, then repeats output passes until cancellation; a pass ends when its output
        /// loop returns. The finally cleanup runs on every exit, while the end time and stop
        /// trigger follow only a normal exit.
        /// </summary>
        private void RunOutput()
        {
            //Setup any event listeners
            foreach (IHalChannel rawChannel in ChannelGroup)
            {
                // Subscribes the same set of channels that GetSignals selects: active
                // bidirectional channels set to Output, and every other active channel.
                if (rawChannel is IHalInputOutputChannel)
                {
                    var channel = (IHalInputOutputChannel)rawChannel;

                    if (rawChannel.IsActive && channel.Direction == IODirection.Output)
                    {
                        channel.SelectedSignalChanged += OnChannelSelectedSignalChanged;
                    }
                }
                else
                {
                    var channel = (IHalOutputChannel)rawChannel;
                    if (rawChannel.IsActive)
                    {
                        channel.SelectedSignalChanged += OnChannelSelectedSignalChanged;
                    }
                }
            }

            // The same timestamp is stored on the group and passed to the start trigger.
            DateTime startTime = DateTime.Now;
            ChannelGroup.OutputStartTime = startTime;
            StartTrigger.Fire(startTime);
            _progress.Report(new ScanRunning());

            try
            {
                while (!(_cancelSignal.IsCancellationRequested))
                {
                    // The flag is cleared before the signals are gathered, so a selected-signal
                    // change arriving after this point ends the coming pass.
                    _signalsDirtyWaitHandle.Reset();

                    Dictionary<IHalChannel, IOutputSignal> signals = GetSignals();

                    var aoSignals = new Dictionary<IHalChannel, IOutputSignal>();
                    var doSignals = new Dictionary<IHalChannel, IOutputSignal>();

                    // Channels that are ULAnalogOutputChannel go to the analog set, and every
                    // other signalled channel is treated as digital.
                    foreach (KeyValuePair<IHalChannel, IOutputSignal> kvp in signals)
                    {
                        if (kvp.Key is ULAnalogOutputChannel)
                        {
                            aoSignals.Add(kvp.Key, kvp.Value);
                        }
                        else
                        {
                            doSignals.Add(kvp.Key, kvp.Value);
                        }
                    }

                    // A side counts as paced if any of its signals is scan-based, so one
                    // scan-based signal makes the whole side buffered.
                    bool hasAoSignal = aoSignals.Any();
                    bool aoHasPacedSignal = aoSignals.Any(kvp => kvp.Value is IScanBasedSignal);
                    bool doHasSignal = doSignals.Any();
                    bool doHasPacedSignal = doSignals.Any(kvp => kvp.Value is IScanBasedSignal);

                    // Watch for signalsChanged so that if they are changed
                    // while playing we can stop and recalc updated desiredScanRate
                    foreach (KeyValuePair<IHalChannel, IOutputSignal> kvp in aoSignals)
                    {
                        // Property handlers are attached for each pass and detached in the inner
                        // finally, so signals dropped from the next pass stop setting the flags.
                        kvp.Value.SignalPropertyChanged += OnAoSignalPropertyChanged;
                    }

                    foreach (KeyValuePair<IHalChannel, IOutputSignal> kvp in doSignals)
                    {
                        kvp.Value.SignalPropertyChanged += OnDoSignalPropertyChanged;
                    }

                    try
                    {
                        //start all the outputs
                        Task aoTask;
                        Task dioTask;
                        // When both sides are present, they share the combined controller only if
                        // both are paced; otherwise each side runs on its own controller as a
                        // separate long-running task.
                        if (hasAoSignal && doHasSignal == true)
                        {
                            if (aoHasPacedSignal && doHasPacedSignal == true)
                            {
                                // The combined controller receives all the signals and runs on
                                // this thread.
                                DoPacedOutput(_compoController, signals);
                            }
                            else
                            {
                                if (aoHasPacedSignal == true)
                                {
                                    aoTask = TaskUtils.RunLongRunning(() => DoPacedOutput(_aoController, aoSignals));
                                    dioTask = TaskUtils.RunLongRunning(() => DoNonPacedOutput(_doController, doSignals));

                                    // Blocks until both tasks finish; WhenAllCancelOnException is
                                    // given _cancelSignal.
                                    TaskUtils.WhenAllCancelOnException(new[] { aoTask, dioTask }, _cancelSignal).Wait();
                                }
                                else if (doHasPacedSignal == true)
                                {
                                    aoTask = TaskUtils.RunLongRunning(() => DoNonPacedOutput(_aoController, aoSignals));
                                    dioTask = TaskUtils.RunLongRunning(() => DoPacedOutput(_doController, doSignals));

                                    TaskUtils.WhenAllCancelOnException(new[] { aoTask, dioTask }, _cancelSignal).Wait();
                                }
                                else
                                {
                                    aoTask = TaskUtils.RunLongRunning(() => DoNonPacedOutput(_aoController, aoSignals));
                                    dioTask = TaskUtils.RunLongRunning(() => DoNonPacedOutput(_doController, doSignals));
                                    TaskUtils.WhenAllCancelOnException(new[] { aoTask, dioTask }, _cancelSignal).Wait();
                                }
                            }
                        }
                        else if (hasAoSignal == true)
                        {
                            // A single side runs inline on this thread with its own controller.
                            if (aoHasPacedSignal == true)
                            {
                                DoPacedOutput(_aoController, aoSignals);
                            }
                            else
                            {
                                DoNonPacedOutput(_aoController, aoSignals);
                            }
                        }
                        else if (doHasSignal == true)
                        {
                            if (doHasPacedSignal == true)
                            {
                                DoPacedOutput(_doController, doSignals);
                            }
                            else
                            {
                                DoNonPacedOutput(_doController, doSignals);
                            }
                        }
                    }
                    finally
                    {
                        // Detaches the handlers however the pass ended.
                        foreach (KeyValuePair<IHalChannel, IOutputSignal> kvp in aoSignals)
                        {
                            kvp.Value.SignalPropertyChanged -= OnAoSignalPropertyChanged;
                        }

                        foreach (KeyValuePair<IHalChannel, IOutputSignal> kvp in doSignals)
                        {
                            kvp.Value.SignalPropertyChanged -= OnDoSignalPropertyChanged;
                        }
                    }
                }
            }
            finally
            {

                // Removes the stop handler attached in Prep: a software-linked trigger was hooked
                // through its internal trigger, and any other trigger through StopTrigger itself.
                if (StopTrigger is SoftwareLinkedScanTrigger)
                {
                    //clean up the stop handler
                    ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger.Fired -= OnSoftwareLinkedStopTriggerTriggered;
                }
                else if (StopTrigger != null)
                    StopTrigger.Fired -= OnManualStopTriggerTriggered;

                // Stopping the timers and detaching their handlers keeps late ticks from setting
                // the wait handles after the scan ends.
                if (_scanTimer != null)
                {
                    _scanTimer.Stop();
                    _scanTimer.Elapsed -= OnScanTimerElapsed;
                }

                if (_restartLimitTimer != null)
                {
                    _restartLimitTimer.Stop();
                    _restartLimitTimer.Elapsed -= OnRestartLimitTimerElapsed;
                }

                // Detaches from the same channels subscribed at the start, using the same
                // selection.
                foreach (IHalChannel rawChannel in ChannelGroup)
                {
                    if (rawChannel is IHalInputOutputChannel)
                    {
                        var channel = (IHalInputOutputChannel)rawChannel;

                        if (rawChannel.IsActive && channel.Direction == IODirection.Output)
                        {
                            channel.SelectedSignalChanged -= OnChannelSelectedSignalChanged;
                        }
                    }
                    else
                    {
                        var channel = (IHalOutputChannel)rawChannel;
                        if (rawChannel.IsActive)
                        {
                            channel.SelectedSignalChanged -= OnChannelSelectedSignalChanged;
                        }
                    }
                }
            }

            DateTime endTime = DateTime.Now;
            ChannelGroup.OutputEndTime = endTime;
            // The stop trigger fires with the same end time that is stored on the group.
            StopTrigger.Fire(endTime);
        }
    }
}
