using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.OutputSignals;
using RentaZa.DAQami.Hal.UL.Scans.Buffers;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Shared;
using ULx;
using Timer = System.Timers.Timer;

namespace RentaZa.DAQami.Hal.UL.Scans
{
  internal abstract class OutputScan : Scan
  {
    #region Fields...

    private const double BUFFER_SIZE_SECONDS = 1d;

    private Timer _scanTimer;
    /// <summary>
    /// Single-shot limiter that sets how soon the paced loop may stop and restart the controller
    /// after a property change.
    /// </summary>
    private readonly Timer _restartLimitTimer = new Timer(250);
    private readonly EventWaitHandle _timerWaitHandle;
    private readonly EventWaitHandle _signalsDirtyWaitHandle;
    private readonly EventWaitHandle _signalPropertyChangedWaitHandle;
    private readonly EventWaitHandle _restartLimiterWaitHandle;
    private IProgress<ScanProgress> _progress;
    private CancellationTokenSource _cancelSignal;
    private GalsarenDaqController _controller;

    #endregion Fields...

    #region Constructors...

    /// <summary>
    ///   Constructs an OutputScan
    /// </summary>
    /// <param name="channelGroup">The {@link ULChannelGroup channel group}for this scan.</param>
    public OutputScan(ULChannelGroup channelGroup)
      : base(channelGroup)
    {
      // Starts signaled so the first wait in the paced loop returns at once and the initial buffer
      // is written without waiting for the scan timer. As an AutoResetEvent, each timer tick lets
      // exactly one loop pass through.
      _timerWaitHandle = new AutoResetEvent(true);
      // Starts signaled, but DoScanWork resets it before reading the signals. A selected-signal
      // change during a pass then ends that pass and rebuilds the signal set.
      _signalsDirtyWaitHandle = new ManualResetEvent(true);
      // Starts signaled so the first non-paced pass writes the values once with SingleIO before
      // any property has changed.
      _signalPropertyChangedWaitHandle = new ManualResetEvent(true);
      // Starts signaled so the first restart is not held back. After each start it stays reset
      // until the 250 ms restart timer fires, which spaces hardware restarts at least that far
      // apart.
      _restartLimiterWaitHandle = new ManualResetEvent(true);
    }
    #endregion Constructors...

    #region Methods...

    /// <summary>
    ///   Prepares the scan
    /// </summary>
    /// <param name="progress">An IProgress implementation to use to report progress.</param>
    /// <param name="cancelToken">A CancellationToken to use to support cooperative cancellation.</param>
    /// <param name="startTrigger">the start trigger for the scan</param>
    /// <param name="stopTrigger">the stop trigger for the scan</param>
    /// <exception cref="OperationCanceledException">if the scan is cooperatively cancelled</exception>
    internal override async Task Prep(IProgress<ScanProgress> progress, CancellationToken cancelToken, ScanTrigger startTrigger, ScanTrigger stopTrigger)
    {
      // Linked so that a stop trigger can cancel the scan through this source without cancelling
      // the caller's token.
      _cancelSignal = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
      _progress = progress;
      await base.Prep(progress, _cancelSignal.Token, startTrigger, stopTrigger);

      _controller = CreateController();
      // Regeneration is off because the loop keeps feeding fresh buffers. Old data must not be
      // replayed, or underruns would go unnoticed.
      Controller.Regenerate = false;

      _scanTimer = new Timer();
      _scanTimer.Elapsed += OnScanTimerElapsed;

      _restartLimitTimer.AutoReset = false;
      _restartLimitTimer.Elapsed += OnRestartLimitTimerElapsed;

      // Software-linked, input/output-linked and manual start triggers are handled in Start. Any
      // other trigger must be set up in hardware, or the scan is refused before it starts.
      if (      !(StartTrigger is SoftwareLinkedScanTrigger)
             && !(StartTrigger is InputOutputLinkedScanTrigger)
             && !(StartTrigger.Trigger is ManualTrigger)
             && !SetupHardwareStartTrigger(StartTrigger))
        throw new InvalidOperationException("Unsupported start trigger selected");

      // Only software-linked and manual stop triggers are accepted. Any other kind throws here,
      // before the scan starts.
      if (StopTrigger is SoftwareLinkedScanTrigger)
      {
        var softwareLinkedStopTrigger = (SoftwareLinkedScanTrigger) StopTrigger;
        var internalTrigger = softwareLinkedStopTrigger.InternalTrigger;
        internalTrigger.Fired += OnSoftwareLinkedStopTriggerTriggered;
      }
      else if (StopTrigger.Trigger is ManualTrigger)
        StopTrigger.Fired += OnManualStopTriggerTriggered;
      else
        throw new InvalidOperationException("Unknown stop trigger type");
    }

    /// <summary>
    ///   Starts the scan
    /// </summary>
    internal override async Task Start()
    {
      await base.Start();

      if (StartTrigger is SoftwareLinkedScanTrigger)
      {
        var swStart = (SoftwareLinkedScanTrigger) StartTrigger;
        await WaitForTrigger(swStart.InternalTrigger, _cancelSignal.Token);    // wait until triggered
      }
      else if (StartTrigger is InputOutputLinkedScanTrigger)
        await WaitForTrigger(StartTrigger, _cancelSignal.Token);    // wait until triggered

      // WaitForTrigger also returns on cancellation, so the scan must not begin if the token fired
      // while waiting.
      if (_cancelSignal.IsCancellationRequested)    // test if out of the wait-for-trigger because of cancellation, not trigger.
        return;

      await TaskUtils.RunLongRunning(DoScanWork, _cancelSignal.Token);
    }

    private void OnManualStopTriggerTriggered(object sender, TriggeredEventArgs e)
    {
      _cancelSignal.Cancel();
      return;
    }

    /// <summary>
    ///   Called to start the output scan.
    /// </summary>
    /// <exception cref="NoSignalsAssignedException" />
    /// <exception cref="System.TimeoutException">The timer timed out waiting for the scan to begin. The contents of the buffer have not been updated.</exception>
    /// <exception cref="BufferUnderrunException">Data could not be written to the buffer quickly enough to maintain the desired throughput.</exception>
    /// <exception cref="HardwareInUseException">Throws a HardwareInUseException</exception>
    private void DoScanWork()
    {
      var channelGroup = ChannelGroup;

      // Only active channels driven as outputs are subscribed. This matches the filter in
      // GetSignals and the unsubscription in the finally block.
      foreach (IHalChannel channel in channelGroup)
        if (channel is IHalInputOutputChannel)
        {
          var io = (IHalInputOutputChannel) channel;
          if (channel.IsActive && io.Direction == IODirection.Output)
            io.SelectedSignalChanged += OnChannelSelectedSignalChanged;
        }
        else
        {
          var output = (IHalOutputChannel) channel;
          if (channel.IsActive)
            output.SelectedSignalChanged += OnChannelSelectedSignalChanged;
        }

      DateTime startTime = DateTime.Now;
      channelGroup.OutputStartTime = startTime;
      // The start time is recorded on the group and passed to the trigger before any output, so
      // linked scans share one time base.
      StartTrigger.Fire(startTime);
      _progress.Report(new ScanRunning());

      try
      {
        while (!_cancelSignal.IsCancellationRequested)
        {
          // Reset before reading the signals. A change that arrives after this point is never
          // lost, because it re-sets the handle and ends the pass.
          _signalsDirtyWaitHandle.Reset();
          var signalsDictionary = GetSignals();

          // Subscribe handler to receive a notification if a signal property (e.g. Gain) changes during the scan.
          foreach (IOutputSignal signal in signalsDictionary.Values)
            signal.SignalPropertyChanged += OnSignalPropertyChanged;

          try
          {
            // Paced output or Single output?
            if (signalsDictionary.Values.Any(signal => signal is IScanBasedSignal))
              DoPacedOutput(signalsDictionary);
            else
              DoNonPacedOutput(signalsDictionary);
          }
          finally
          {
            // Handlers are removed after each pass so that restarting the loop does not stack
            // duplicate subscriptions.
            foreach (IOutputSignal signal in signalsDictionary.Values)
              signal.SignalPropertyChanged -= OnSignalPropertyChanged;
          }
        }
      }
      finally
      {
        if (StopTrigger is SoftwareLinkedScanTrigger)
          ((SoftwareLinkedScanTrigger) StopTrigger).InternalTrigger.Fired -= OnSoftwareLinkedStopTriggerTriggered;
        else if (StopTrigger != null)
          StopTrigger.Fired -= OnManualStopTriggerTriggered;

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

        foreach (IHalChannel channel in channelGroup)
          if (channel is IHalInputOutputChannel)
          {
            var io = (IHalInputOutputChannel) channel;
            if (channel.IsActive && io.Direction == IODirection.Output)
              io.SelectedSignalChanged -= OnChannelSelectedSignalChanged;
          }
          else
          {
            var output = (IHalOutputChannel) channel;
            if (channel.IsActive)
              output.SelectedSignalChanged -= OnChannelSelectedSignalChanged;
          }
      }

      DateTime stopTime = DateTime.Now;
      channelGroup.OutputEndTime = stopTime;
      // Fired even after cancellation, so listeners always see an end time once the loop exits
      // normally.
      StopTrigger.Fire(stopTime);
    }

    /// <summary>
    ///   Called to monitor external changes and get the current signals.
    /// </summary>
    /// <returns>
    ///   Returns a dictionary containing the list of signals involved in the scan with the key being the internal channel number
    ///   on the device.
    /// </returns>
    private Dictionary<IHalChannel, IOutputSignal> GetSignals()
    {
      // An active in/out channel set to input is left out. A channel that appears twice in the
      // group would make Add throw.
      var signals = new Dictionary<IHalChannel, IOutputSignal>();
      foreach (IHalChannel channel in ChannelGroup)
        if (channel.IsActive)
        {
          if (channel is IHalInputOutputChannel)
          {
            var io = (IHalInputOutputChannel) channel;
            if (io.Direction == IODirection.Output)
              signals.Add(channel, ((IHalOutputChannel) channel).SelectedSignal);
          }
          else
            signals.Add(channel, ((IHalOutputChannel) channel).SelectedSignal);
        }
      return signals;
    }

    /// <summary>
    ///   Called to start a paced/scanned output operation.
    /// </summary>
    private void DoPacedOutput(IDictionary<IHalChannel, IOutputSignal> signalsDictionary)
    {

      // Create an array of wait handles we want to "listen" to for changes. When one of the objects changes from non-signaled
      // to signaled, we will break out of out main loop to handle the change.
      WaitHandle[] waitHandles = {
        _signalsDirtyWaitHandle, // A configuration change occurred that we should deal with
        _signalPropertyChangedWaitHandle, // Should never happen since cannot change signal properties (such as range) during scan
        _timerWaitHandle, // The buffer was terminal count of the UL and needs more data.
        _cancelSignal.Token.WaitHandle // The user has signaled that the scan should be canceled
      };

      float scanRate = 0;
      int samplesToWriteWaitingForTimer = 0;
      OutputBufferFactory factory = null;
      try
      {
        int totalSamplesProduced = 0;
        bool isInitialScan = true;

        while (true)
        {
          // Wakes on a configuration change, a property change, a timer tick or cancellation. The
          // checks that follow decide which one it was.
          WaitHandle.WaitAny(waitHandles);
          if (_cancelSignal.IsCancellationRequested ||
              _signalsDirtyWaitHandle.WaitOne(0)) //should the scan be canceled or a hardware reconfiguration made
            break;
          Controller.UpdateStatus();

          CheckError(Controller, true);

          var signalPropertyChanged = _signalPropertyChangedWaitHandle.WaitOne(0);
          // The first pass and any property change both rebuild the buffers and timing from the
          // current signal settings.
          if (isInitialScan || signalPropertyChanged) //If were coming in here for the first time, or a signal changed
          {
            _signalPropertyChangedWaitHandle.Reset();

            // reset any changed signal properties so that they will be re-validated. This is required so that signals can properly be
            // resumed after being stopped (e.g. we don't want signals marked as invalid after this test if we happen to stop in the middle of a test
            // and in the next iteration of the loop and are about to resume.)
            foreach (IOutputSignal signal in signalsDictionary.Values)
              signal.Reset();

            scanRate = (float)GetScanRate(signalsDictionary.Values);
            if (IsSoftwarePacedScan(Controller, scanRate))
              samplesToWriteWaitingForTimer = (int)Math.Max(1, scanRate * BUFFER_SIZE_SECONDS);
            else
              samplesToWriteWaitingForTimer = (int)Math.Max(GetMinPrimingBufferSize(), scanRate * BUFFER_SIZE_SECONDS);
            
            // round to multiple of PacketSize
            var packetsize = PacketSize;
            // Always adds between 1 and a full packet, so an exact multiple still grows by one
            // packet. With 1000 samples and a packet size of 64: 1000 % 64 = 40, so 1000 + 24 =
            // 1024. With 1024 it gives 1088, not 1024.
            samplesToWriteWaitingForTimer += packetsize - (samplesToWriteWaitingForTimer % packetsize);

            // dispose of old factory
            if (factory != null)
              factory.Stop();

            // Capacity 5 lets buffers be produced ahead of the consumer. The old factory is
            // stopped first so that two producers never run at once.
            factory = CreateBufferFactory(signalsDictionary, 5, scanRate, samplesToWriteWaitingForTimer);
            factory.Start();

            Controller.SetTimingSampleCount(samplesToWriteWaitingForTimer, SampleMode.Continuous);

            //The updateInterfacDelay is how long the timer should take before firing its Elapsed event.  
            // The updateInterfacDelay is more or less a guess about how much time needs to elapse before anther buffersful of
            // data will need to be processed.  You want it to fire reasonably often so that buffer underruns are avoided, but
            // not so often that program performance is overly hindered.

            double updateInterfaceDelay = ((double)samplesToWriteWaitingForTimer) / scanRate / 4d * 1000d; //The four is an arbitrary estimation factor
            _scanTimer.Interval = updateInterfaceDelay;
            if (isInitialScan)
            {
              _scanTimer.Start(); //Enable the timer that works as an alarm to trigger when subsequent buffers need to be feed.
            }
            else
            {
              // A restart blocks here until at least 250 ms have passed since the last start.
              _restartLimiterWaitHandle.WaitOne(); // wait until we can restart the previous scan
              Controller.Stop();
            }
              

            // clear accumulated count
            Controller.ResetSwPacedOutputBuffers();

            // We want to write a bit more to the buffer to start the scan to help ensure we are continually filling the buffer.
            // This helps avoid a buffer underrun error in case the thread or the system gets busy at the wrong moment.
            factory.EnsureCount(2);
            
            // write data to the buffer
            object intialScanBuffer = factory.GetNextBuffer();
            
            bool initialTimedOut, initialUnderRun;
            long initialSamplesWritten;
            SetNextScanData(intialScanBuffer, out initialTimedOut, out initialUnderRun, out initialSamplesWritten);
            factory.FreeBuffer(intialScanBuffer);

            // The priming write must succeed, or the hardware would start without data.
            if (initialTimedOut || initialUnderRun)
              throw new Exception();

            float actualScanRate = scanRate;
            Controller.Start(ref actualScanRate, 0); // If the scan is already started, the hardware will do nothing
            CheckError(Controller, true);
            // The hardware may adjust the requested rate, so the rate actually used is reported
            // back.
            ChannelGroup.ActualInputScanRate = actualScanRate;

            // Counts only the priming buffer, so the next write happens once the hardware has
            // consumed up to the start of the newest written buffer.
            totalSamplesProduced = samplesToWriteWaitingForTimer;

            _restartLimiterWaitHandle.Reset();
            _restartLimitTimer.Stop();
            _restartLimitTimer.Start();
          }

          // test for buffer underrun
          if (isInitialScan || Controller.ScanCount >= totalSamplesProduced - samplesToWriteWaitingForTimer)
          {
            // write the scan data
            
            object nextBuffer = factory.GetNextBuffer();
            bool timedOut, underRun;
            long numberOfSamples;
            SetNextScanData(nextBuffer, out timedOut, out underRun, out numberOfSamples);
            factory.FreeBuffer(nextBuffer);

            // break out of loop if there's an error
            if (timedOut)
            {
              Controller.Stop();
              throw new TimeoutException();
            }
            if (underRun)
            {
              Controller.Stop();
              throw new BufferUnderrunException(Controller.DeviceID);
            }

            // Advances the threshold by one buffer per write, which keeps about one buffer queued
            // ahead of the hardware.
            totalSamplesProduced += samplesToWriteWaitingForTimer;

          }
          isInitialScan = false;
        }

        Controller.UpdateStatus();
        CheckError(Controller, true);
      }
      finally
      {
        //If were here it's probably because the scan has been canceled.
        // Dispose these things in the opposite order tey were allocated in.

        if (factory != null)
          factory.Stop();

        // Runs even when an exception is thrown, so the device is stopped on every exit path.
        Controller.Stop();
      }
    }

    /// <summary>
    ///   Called to start a nonpaced output operation.
    /// </summary>
    /// <param name="signals"></param>
    private void DoNonPacedOutput(IReadOnlyDictionary<IHalChannel, IOutputSignal> signals)
    {
      // Create an array of wait handles we want to "listen" to for changes. When one of the objects changes from non-signaled
      // to signaled, we will break out of our main loop to handle the change.
      WaitHandle[] waitHandles = {
                                   _signalsDirtyWaitHandle, // A configuration change occurred that we should deal with
                                   _signalPropertyChangedWaitHandle, // A signal property changed that we should deal with
                                   _cancelSignal.Token.WaitHandle // The user has signaled that the scan should be canceled
                                 };
      // The values are written when this loop begins, before any property change.
      _signalPropertyChangedWaitHandle.Set();
      
      while (true)
      {
        WaitHandle.WaitAny(waitHandles);
        // Cancellation wins over pending changes. A configuration change alone only breaks after
        // any pending property write is handled.
        if (_cancelSignal.IsCancellationRequested) //should the scan be canceled or a hardware reconfiguration made
          break;

        bool dirty = _signalsDirtyWaitHandle.WaitOne(0);
        bool propertyChanged = _signalPropertyChangedWaitHandle.WaitOne(0);

        if (propertyChanged)
        {
          _signalPropertyChangedWaitHandle.Reset();
          SingleIO(signals);
          CheckError(Controller, true);
        }
        else if (dirty)
          break;
      }
    }

    protected abstract bool SetupHardwareStartTrigger(ScanTrigger startTrigger);
    protected abstract bool SetupHardwareStopTrigger(ScanTrigger stopTrigger);
    protected abstract void SetNextScanData(Object buffer, out bool timedOut, out bool underRun, out long numberOfSamplesWritten);
    protected abstract void SingleIO(IReadOnlyDictionary<IHalChannel, IOutputSignal> signals);
    protected abstract GalsarenDaqController CreateController();
    protected abstract double GetScanRate(IEnumerable<IOutputSignal> signals);
    protected abstract OutputBufferFactory CreateBufferFactory(IDictionary<IHalChannel, IOutputSignal> signals, int capacity, float scanRate, int samplesPerChannel);
    protected GalsarenDaqController Controller { get { return _controller; } }
    protected abstract int PacketSize { get; }

    private void OnRestartLimitTimerElapsed(object sender, ElapsedEventArgs e)
    {
      _restartLimiterWaitHandle.Set();
    }
    private void OnScanTimerElapsed(object sender, ElapsedEventArgs e)
    {
      _timerWaitHandle.Set();
    }
    private void OnChannelSelectedSignalChanged(object sender, EventArgs e)
    {
      _signalsDirtyWaitHandle.Set();
    }
    private void OnSignalPropertyChanged(object sender, EventArgs e)
    {
      _signalPropertyChangedWaitHandle.Set();
    }
    private void OnSoftwareLinkedStopTriggerTriggered(object sender, TriggeredEventArgs e)
    {
      _cancelSignal.Cancel();
    }
    private int GetMinPrimingBufferSize()
    {
      int minSize;
      int MIN_SIZE = 4096;   // this is arbitrary in that it represents the millisecond threshold of computer performance

      // The minimum is the larger of the device DAC FIFO and 4096, then doubled. A 2048-sample
      // FIFO gives max(2048, 4096) × 2 = 8192.
      int fifoCapacity = DaqDevInfoApi.Instance.GetDACFifoSize(Controller.DeviceType);

      // minimum capacity to ensure no timing issues
      minSize = Math.Max(fifoCapacity, MIN_SIZE);

      // put double the currentCAPACity in the buffer from the start
      minSize *= 2;

      return minSize;
    }
    #endregion Methods...
  }
}
