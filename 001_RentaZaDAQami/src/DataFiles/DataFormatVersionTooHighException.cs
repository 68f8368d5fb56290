using System;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// The data file was written in a format version newer than this program reads.
    /// </summary>
    public class DataFormatVersionTooHighException : Exception
    {
        public DataFormatVersionTooHighException(int formatVersion)
            : base("The data file format version " + formatVersion + " is not supported.")
        {
            FormatVersion = formatVersion;
        }

        public int FormatVersion { get; private set; }
    }
}
