using System;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a device is configured while every board number the
    /// driver offers is already in use.
    /// </summary>
    public class TooManyBoardsException : Exception
    {
    }
}
