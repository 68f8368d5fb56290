using System;

namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Saving the current configuration failed while another file was being opened; it tells that
    /// failure apart from a failure to open the new file.
    /// </summary>
    public class ProjectSerializationException : Exception
    {
        public ProjectSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
