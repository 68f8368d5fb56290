using System;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when device capabilities stored in a file were written in
    /// a format older than the current one.
    /// </summary>
    public class DeviceCapsOutOfDateException : Exception
    {
        /// <summary>
        /// Thrown when stored capabilities are not up to date.
        /// </summary>
        public DeviceCapsOutOfDateException()
        {

        }
    }
}
