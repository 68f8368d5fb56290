using System;
using System.Threading;
using RentaZa.DAQami.Hal.Triggers;

namespace RentaZa.DAQami.Hal.UL.Scans.ScanTriggers
{
  /// <summary>
  /// A scan trigger that follows the real <see cref="ScanTrigger"/> held by another scan. It has
  /// no HAL trigger of its own, so the checks on <see cref="ScanTrigger.Trigger"/> do not take it
  /// for the owner's trigger. Whether and when it fired, and its wait handle, are those of the
  /// internal trigger. Firing it only tells its own listeners; the internal trigger is fired by
  /// its owner scan.
  /// </summary>
  internal class SoftwareLinkedScanTrigger : ScanTrigger
  {
    public SoftwareLinkedScanTrigger(ScanTrigger internalTrigger)
      : base(null)
    {
      InternalTrigger = internalTrigger;
    }

    /// <summary>
    /// The trigger held by the scan that owns it.
    /// </summary>
    public ScanTrigger InternalTrigger { get; private set; }

    public override bool HasFired
    {
      get { return InternalTrigger.HasFired; }
    }

    public override DateTime TimeOfFire
    {
      get { return InternalTrigger.TimeOfFire; }
    }

    public override WaitHandle WaitHandle
    {
      get { return InternalTrigger.WaitHandle; }
    }
  }
}
