using System;

namespace RentaZa.DAQami.DataExporters
{
    /// <summary>
    /// There is nothing to export: no device is configured.
    /// </summary>
    public class NoDataAvailableException : Exception
    {
        public NoDataAvailableException()
            : base("No data is available to export.")
        {
        }
    }
}
