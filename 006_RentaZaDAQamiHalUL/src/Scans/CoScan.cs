using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.Hal.UL.Scans.ScanTriggers;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.Hal.UL.Scans
{
  /// <summary>
  /// The counter output scan: every active counter output channel runs its selected
  /// <see cref="TimerSignal"/> as a continuous pulse train on its timer, with the signal's
  /// frequency and duty cycle. Changes of those properties, or of the selected signal, are
  /// written to the running timers. The timers start with the acquisition (or with the scan whose
  /// trigger they follow) and stop when the scan is cancelled or its stop trigger fires.
  /// </summary>
  internal class CoScan : Scan
  {
    private readonly AutoResetEvent _signalsChangedWaitHandle = new AutoResetEvent(false);
    private IProgress<ScanProgress> _progress;
    private CancellationTokenSource _cancelSignal;

    public CoScan(ULCoChannelGroup channelGroup)
      : base(channelGroup)
    {
    }

    internal override async Task Prep(IProgress<ScanProgress> progress, CancellationToken cancelToken, ScanTrigger startTrigger, ScanTrigger stopTrigger)
    {
      // Linked so that a stop trigger can cancel this scan without cancelling the caller's token.
      _cancelSignal = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
      _progress = progress;
      await base.Prep(progress, _cancelSignal.Token, startTrigger, stopTrigger);

      // Timers have no hardware trigger: they start at once or follow the scan that holds the
      // trigger.
      if (!(StartTrigger is SoftwareLinkedScanTrigger) && !(StartTrigger.Trigger is ManualTrigger))
        throw new InvalidOperationException("Unsupported start trigger selected");

      if (StopTrigger is SoftwareLinkedScanTrigger)
        ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger.Fired += OnStopTriggerFired;
      else if (StopTrigger.Trigger is ManualTrigger)
        StopTrigger.Fired += OnStopTriggerFired;
      else
        throw new InvalidOperationException("Unknown stop trigger type");
    }

    internal override async Task Start()
    {
      await base.Start();

      if (StartTrigger is SoftwareLinkedScanTrigger)
        await WaitForTrigger(((SoftwareLinkedScanTrigger)StartTrigger).InternalTrigger, _cancelSignal.Token);

      // WaitForTrigger also returns on cancellation; then the timers are not started.
      if (_cancelSignal.IsCancellationRequested)
      {
        RemoveStopTriggerHandler();
        return;
      }

      await TaskUtils.RunLongRunning(DoScanWork, _cancelSignal.Token);
    }

    private void DoScanWork()
    {
      var channels = ChannelGroup.Where(channel => channel.IsActive).Cast<IHalOutputChannel>().ToList();
      var runningTimers = new HashSet<int>();
      var waitHandles = new[] { _signalsChangedWaitHandle, _cancelSignal.Token.WaitHandle };

      foreach (IHalOutputChannel channel in channels)
        channel.SelectedSignalChanged += OnSelectedSignalChanged;

      DateTime startTime = DateTime.Now;
      ChannelGroup.OutputStartTime = startTime;
      StartTrigger.Fire(startTime);
      _progress.Report(new ScanRunning());

      try
      {
        while (!_cancelSignal.IsCancellationRequested)
        {
          var signals = channels.Select(channel => channel.SelectedSignal).OfType<TimerSignal>().ToList();
          foreach (TimerSignal signal in signals)
            signal.SignalPropertyChanged += OnSignalPropertyChanged;

          try
          {
            foreach (IHalOutputChannel channel in channels)
            {
              var timerSignal = channel.SelectedSignal as TimerSignal;
              if (timerSignal == null)
                continue;

              // The driver takes the duty cycle as a fraction; the signal holds percent.
              double frequency = timerSignal.Frequency;
              double dutyCycle = timerSignal.DutyCycle / 100.0;
              UlApi.PulseOutStart(Device.BoardNum, channel.ChannelNumber, ref frequency, ref dutyCycle);
              runningTimers.Add(channel.ChannelNumber);
            }

            // Wait for a change to write, or for the end of the scan.
            WaitHandle.WaitAny(waitHandles);
          }
          finally
          {
            foreach (TimerSignal signal in signals)
              signal.SignalPropertyChanged -= OnSignalPropertyChanged;
          }
        }
      }
      finally
      {
        foreach (int timerNum in runningTimers)
          UlApi.PulseOutStop(Device.BoardNum, timerNum);

        foreach (IHalOutputChannel channel in channels)
          channel.SelectedSignalChanged -= OnSelectedSignalChanged;

        RemoveStopTriggerHandler();
      }

      DateTime stopTime = DateTime.Now;
      ChannelGroup.OutputEndTime = stopTime;
      StopTrigger.Fire(stopTime);
    }

    private void RemoveStopTriggerHandler()
    {
      if (StopTrigger is SoftwareLinkedScanTrigger)
        ((SoftwareLinkedScanTrigger)StopTrigger).InternalTrigger.Fired -= OnStopTriggerFired;
      else
        StopTrigger.Fired -= OnStopTriggerFired;
    }

    private void OnStopTriggerFired(object sender, TriggeredEventArgs e)
    {
      _cancelSignal.Cancel();
    }

    private void OnSelectedSignalChanged(object sender, SelectedSignalChangedEventArgs e)
    {
      _signalsChangedWaitHandle.Set();
    }

    private void OnSignalPropertyChanged(object sender, SignalPropertyChangedEventArgs e)
    {
      _signalsChangedWaitHandle.Set();
    }
  }
}
