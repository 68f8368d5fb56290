/*
 * Base class for a one-shot scan on a channel group's device. Prep must be called exactly once,
 * and it records the start and stop triggers. Start may follow only after Prep and may also run
 * only once. Subclasses override both methods to do the real work. The protected helpers choose
 * between software and hardware pacing, wait for a trigger or a cancellation, and turn controller
 * error codes into exceptions.
 */
namespace RentaZa.DAQami.Hal.UL.Scans
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using Exceptions;
  using UL.ChannelGroups;
  using ULx;
  using ScanTriggers;
  using RentaZa.DAQami.Hal.Scan;

  internal abstract class Scan
  {
    static int idCtr;
    /// <summary>
    /// Each instance takes the next value of the shared counter, starting at 0, and ToString shows
    /// it.
    /// </summary>
    int id = idCtr++;

    protected bool _scanPrepped;
    bool _scanRun;
    ScanTrigger _startTrigger;
    ScanTrigger _stopTrigger;

    public Scan(ULChannelGroup channelGroup)
    {
      ChannelGroup = channelGroup;
    }

    public ScanTrigger StartTrigger { get { return _startTrigger; } }

    public ScanTrigger StopTrigger { get { return _stopTrigger; } }

    public ULChannelGroup ChannelGroup { get; private set; }

    public ULDevice Device { get { return ChannelGroup.Device; } }

    public virtual void UpdateHardwareSettings()
    {
      ChannelGroup.UpdateHardwareSettings();
    }

    public override string ToString()
    {
      return string.Concat(GetType().Name, " (", id, ") - ", ChannelGroup.Device);
    }

    protected bool IsSoftwarePacedScan(GalsarenDaqController controller, float scanRate)
    {
      // Software pacing is chosen when the controller has no pacer, when pacing is overridden, or
      // when the rate is below the hardware minimum. For example, with MinHWPacedRate 1 and
      // scanRate 0.5, software pacing is used.
      var shouldUseSoftPacer = !controller.PacerSupport ||
                               controller.PacerOverride ||
                               (scanRate < controller.MinHWPacedRate);
      return shouldUseSoftPacer;
    }

    internal virtual Task Prep(IProgress<ScanProgress> progress, CancellationToken cancelToken, ScanTrigger startTrigger, ScanTrigger stopTrigger)
    {
      if (_scanPrepped)
        throw new InvalidOperationException("The scan may only be prepped once.");

      _scanPrepped = true;
      _startTrigger = startTrigger;
      _stopTrigger = stopTrigger;

      return Task.FromResult(true); //Implemented by subclasses if needed.
    }

    internal virtual Task Start()
    {
      if (!_scanPrepped)
        throw new InvalidOperationException("Must call Prep method before RequestStart");

      if (_scanRun)
        throw new InvalidOperationException("Scan can only be run once.");

      _scanRun = true;
      return Task.FromResult(0); //Implemented by subclasses.
    }

    protected async Task WaitForTrigger(IHalDigitalTrigger trigger, CancellationToken cancelToken)
    {
      var waitHandles = new[] { cancelToken.WaitHandle, trigger.WaitHandle };
      // WaitAny blocks a pool thread until either handle is signalled. The method then returns
      // normally whether cancellation or the trigger fired, so it throws nothing on cancel.
      var index = await Task.Run(() => WaitHandle.WaitAny(waitHandles));
    }
    
    protected static void CheckError(GalsarenDaqController controller, bool stopController)
    {
      // Codes that count as ignorable pass silently. Any other code reads the message, stops the
      // controller if asked, and throws ULxException with the device ID, the code and the message.
      var errorCode = controller.ErrorCode;
      if (!IsIgnorableErrorCode(errorCode))
      {
        var message = controller.ErrorMessage;
        if (stopController)
          controller.Stop();
        throw new ULxException(controller.DeviceID, errorCode, message);
      }
    }

    static bool IsIgnorableErrorCode(int errorCode)
    {
      // Zero and two named UL error codes are the only codes that do not raise an exception.
      return (errorCode == 0) ||
             (errorCode == (int)Enums.ULErrorCode.OPENCONNECTION) ||
             (errorCode == (int)Enums.ULErrorCode.CMREXCEEDED);
    }
  }
}
