/*
 * Lists the thermocouple types an ITemperatureChannel can list as supported and select.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum ThermocoupleType
    {
        J,
        K,
        T,
        E,
        R,
        S,
        B,
        N,
        N14,
        N28
    }
}
