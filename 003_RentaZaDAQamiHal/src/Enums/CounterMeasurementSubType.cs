/*
 * Lists the counter measurements; ICounterChannel offers a supported subset and selects one.
 */
namespace RentaZa.DAQami.Hal.Enums
{
	public enum CounterMeasurementSubType
	{
		Events,
		Frequency,
		Period,
		Pulse,
		Timing
	}
}
