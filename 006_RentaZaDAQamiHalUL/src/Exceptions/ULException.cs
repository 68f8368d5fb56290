using System;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL.Enums;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an error code returned by the driver for one board. The board number is -1 for
    /// calls that are not tied to a board (inventory, network lookup).
    /// </summary>
    public class ULException : BoardNumException
    {
        /// <summary>
        /// Carries the board number and the driver's error code as returned.
        /// </summary>
        public ULException(int boardNum, int errorCode)
            : base(boardNum, "Driver error " + errorCode + " (" + ToULErrorCode(errorCode) + ")")
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Carries the board number and a known driver error code.
        /// </summary>
        public ULException(int boardNum, ULErrorCode errorCode)
            : this(boardNum, (int)errorCode)
        {
        }

        /// <summary>
        /// The driver's error code as a number.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// The driver's error code; a number the enum does not name gives UNKNOWN.
        /// </summary>
        public ULErrorCode ULErrorCode
        {
            get { return ToULErrorCode(ErrorCode); }
        }

        private static ULErrorCode ToULErrorCode(int errorCode)
        {
            if (Enum.IsDefined(typeof(ULErrorCode), errorCode))
                return (ULErrorCode)errorCode;
            return ULErrorCode.UNKNOWN;
        }
    }
}
