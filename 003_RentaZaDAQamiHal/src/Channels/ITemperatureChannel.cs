/*
 * Defines an input channel configured by temperature sensor type and thermocouple type, each as a
 * list of supported values paired with one selected value.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface ITemperatureChannel : IHalInputChannel
    {
		TempSensorType SelectedTempSensorType { get; set; }

		IList<TempSensorType> SupportedTempSensorTypes { get; }

		IList<ThermocoupleType> SupportedTCTypes { get; }

		ThermocoupleType SelectedTCType { get; set; }
    }
}
