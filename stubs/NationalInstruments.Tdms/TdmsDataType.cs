// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsDataType
// (only the value this program uses): the type of a channel's samples.
namespace NationalInstruments.Tdms
{
    public enum TdmsDataType
    {
        /// <summary>64-bit floating point samples (double).</summary>
        DoubleFloat = 10
    }
}
