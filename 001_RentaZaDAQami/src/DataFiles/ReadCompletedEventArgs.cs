using System;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// Raised once a data file reader has finished, whether or not the read succeeded.
    /// </summary>
    public class ReadCompletedEventArgs : EventArgs
    {
    }
}
