// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsPropertyDataType
// (only the values this program uses). GetValue returns int, string, DateTime, double or bool in turn.
namespace NationalInstruments.Tdms
{
    public enum TdmsPropertyDataType
    {
        I32 = 3,
        Double = 10,
        TdmsString = 32,
        Boolean = 33,
        TimeStamp = 68
    }
}
