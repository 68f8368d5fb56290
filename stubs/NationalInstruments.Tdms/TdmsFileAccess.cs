// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsFileAccess
// (only the values this program uses).
namespace NationalInstruments.Tdms
{
    public enum TdmsFileAccess
    {
        /// <summary>Read only; the file must exist, and another program may be writing it.</summary>
        Read,

        /// <summary>Read and write; the file is created when it does not exist.</summary>
        ReadWrite
    }
}
