/*
 * Names four periodic waveform shapes, numbered implicitly 0 through 3.
 */
namespace RentaZa.DAQami.Hal.UL.Enums
{
    public enum WaveformType
    {
        Sine,
        Square,
        Triangle,
        Sawtooth
    }
}
