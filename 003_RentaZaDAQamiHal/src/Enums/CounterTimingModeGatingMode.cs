/*
 * Lists the counter timing gating options: non-inverted or inverted.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum CounterTimingModeGatingMode
    {
        NonInverted,
        Inverted,
    }
}
