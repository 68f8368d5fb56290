/*
 * Lists the counter start edge options: rising or falling.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum CounterStartEdgeDetection
    {
        Rising,
        Falling,
    }
}
