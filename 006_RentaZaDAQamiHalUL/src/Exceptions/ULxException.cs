using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an error reported by a ULx controller for one device, with the controller's
    /// error code and message.
    /// </summary>
    public class ULxException : BoardNumException
    {
        /// <summary>
        /// Carries the device (board) number, the controller's error code and its message.
        /// </summary>
        public ULxException(int deviceId, int errorCode, string message)
            : base(deviceId, message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The controller's error code.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
