using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RentaZa.DAQami.Hal.Triggers;

namespace RentaZa.DAQami.Hal.UL.Scans.ScanTriggers
{
  /// <summary>
  /// The start trigger of an output scan that runs together with input scans: its wait handle is
  /// signalled once the start triggers of all the input scans have fired, so the output starts
  /// with the inputs. Firing it records the output's own start time.
  /// </summary>
  internal class InputOutputLinkedScanTrigger : ScanTrigger
  {
    private readonly IList<ScanTrigger> _inputTriggers;
    private readonly ManualResetEvent _inputsFired = new ManualResetEvent(false);

    public InputOutputLinkedScanTrigger(List<ScanTrigger> inputTriggers)
      : base(null)
    {
      _inputTriggers = inputTriggers;
      foreach (ScanTrigger trigger in _inputTriggers)
        trigger.Fired += OnInputTriggerFired;

      CheckInputsFired();
    }

    public override WaitHandle WaitHandle
    {
      get { return _inputsFired; }
    }

    private void OnInputTriggerFired(object sender, TriggeredEventArgs e)
    {
      CheckInputsFired();
    }

    private void CheckInputsFired()
    {
      if (_inputTriggers.All(trigger => trigger.HasFired))
      {
        foreach (ScanTrigger trigger in _inputTriggers)
          trigger.Fired -= OnInputTriggerFired;
        _inputsFired.Set();
      }
    }
  }
}
