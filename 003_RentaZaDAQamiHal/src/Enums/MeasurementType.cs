/*
 * Lists what a channel measures; IHalChannel offers a supported subset and selects one.
 */
namespace RentaZa.DAQami.Hal.Enums
{
	public enum MeasurementType
	{
		Voltage,
		Temperature,
		Current,
		Digital,
		Counter
	}
}
