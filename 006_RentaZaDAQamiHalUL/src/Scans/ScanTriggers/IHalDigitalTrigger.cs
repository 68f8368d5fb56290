using System.Threading;

namespace RentaZa.DAQami.Hal.UL.Scans.ScanTriggers
{
  /// <summary>
  /// A trigger that is either fired or not, and that a scan can wait on.
  /// </summary>
  internal interface IHalDigitalTrigger
  {
    /// <summary>
    /// Signalled once the trigger has fired.
    /// </summary>
    WaitHandle WaitHandle { get; }
  }
}
