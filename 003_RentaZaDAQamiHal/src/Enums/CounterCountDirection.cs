/*
 * Lists the two directions a counter can count: up or down.
 */
namespace RentaZa.DAQami.Hal.Enums
{
	public enum CounterCountDirection
	{
		CountUp,
		CountDown
	}
}
