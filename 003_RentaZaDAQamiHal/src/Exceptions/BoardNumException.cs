/*
 * Abstract base for exceptions that record a board number; one constructor also sets a message,
 * while the other leaves Exception's default message.
 */
using System;

namespace RentaZa.DAQami.Hal.Exceptions
{
    public abstract class BoardNumException : Exception 
    {
        public BoardNumException(int boardNum, string message) : base(message)
        {
            BoardNum = boardNum;
        }

        public BoardNumException(int boardNum)
        {
            BoardNum = boardNum;
        }

        public int BoardNum { get; private set; }
    }
}
