using System;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// More samples are waiting to be written to the data file than the writer allows; the disk
    /// does not keep up with the acquisition.
    /// </summary>
    public class DiskWriteTooSlowException : Exception
    {
        public DiskWriteTooSlowException()
            : base("Data cannot be written to the disk fast enough.")
        {
        }
    }
}
