using System;
using System.Threading;
using RentaZa.DAQami.Hal.Triggers;

namespace RentaZa.DAQami.Hal.UL.Scans.ScanTriggers
{
  /// <summary>
  /// The run-time side of a HAL <see cref="Trigger"/> for one scan: it records when it fired,
  /// signals a wait handle and raises <see cref="Fired"/>. One instance can be shared by several
  /// scans (the owner fires it, the others follow it through a <see cref="SoftwareLinkedScanTrigger"/>).
  /// </summary>
  internal class ScanTrigger : IHalDigitalTrigger
  {
    private readonly object _fireLock = new object();
    private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
    private readonly Trigger _trigger;
    private bool _hasFired;
    private DateTime _timeOfFire;

    /// <summary>
    /// Raised each time the trigger is fired, with the time of fire.
    /// </summary>
    public event EventHandler<TriggeredEventArgs> Fired = delegate { };

    public ScanTrigger(Trigger trigger)
    {
      _trigger = trigger;
    }

    /// <summary>
    /// The HAL trigger this scan trigger stands for.
    /// </summary>
    public virtual Trigger Trigger
    {
      get { return _trigger; }
    }

    public virtual bool HasFired
    {
      get
      {
        lock (_fireLock)
          return _hasFired;
      }
    }

    /// <summary>
    /// The time of the first fire; DateTime.MinValue until then.
    /// </summary>
    public virtual DateTime TimeOfFire
    {
      get
      {
        lock (_fireLock)
          return _timeOfFire;
      }
    }

    public virtual WaitHandle WaitHandle
    {
      get { return _waitHandle; }
    }

    /// <summary>
    /// Fires the trigger. The first fire sets the time and the wait handle; every fire raises
    /// <see cref="Fired"/> so that listeners learn the time.
    /// </summary>
    public virtual void Fire(DateTime time)
    {
      lock (_fireLock)
      {
        if (!_hasFired)
        {
          _timeOfFire = time;
          _hasFired = true;
        }
      }
      _waitHandle.Set();
      Fired(this, new TriggeredEventArgs(time));
    }
  }
}
