// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsFileOptions
// (only the members this program calls).
namespace NationalInstruments.Tdms
{
    public class TdmsFileOptions
    {
        public TdmsFileOptions()
        {
            Access = TdmsFileAccess.ReadWrite;
        }

        public TdmsFileAccess Access { get; set; }

        /// <summary>
        /// When true, every change is passed to the operating system at once instead of through
        /// the file stream's buffer.
        /// </summary>
        public bool BufferingDisabled { get; set; }
    }
}
