/*
 * Lists the temperature sensor families an ITemperatureChannel can list and select.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum TempSensorType
    {
        Thermocouple,
        RTD,
        Thermistor,
        Semiconductor,
    }
}
