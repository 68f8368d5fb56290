/*
 * Event arguments carrying one exception; Error can also be reassigned later.
 */
using System;

namespace RentaZa.DAQami.Service
{
    public class DataFileWriteErrorEventArgs : EventArgs
    {
        public DataFileWriteErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; set; }
    }
}
