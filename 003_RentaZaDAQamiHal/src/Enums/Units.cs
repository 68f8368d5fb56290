/*
 * Lists the units a channel can report, grouped by quantity; Custom is used with IHalChannel's
 * CustomSlope, CustomIntercept and CustomUnitsLabel.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum Units
    {
        Custom,

        DegreesCelsius,
        DegreesFahrenheit,
        Kelvin,

        Volts,
        MilliVolts,
        MicroVolts,

        Amps,
        MilliAmps,
        MicroAmps,

        MegaHertz,
        KiloHertz,
        Hertz,

        Seconds,
        MilliSeconds,
        MicroSeconds,

        Ticks,
        None
    }
}
