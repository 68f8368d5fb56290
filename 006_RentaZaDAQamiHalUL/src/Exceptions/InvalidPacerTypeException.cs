/*
 * Exception that carries the board number, through the base type, and the input pacer type that
 * was rejected.
 */
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL.Enums;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    public class InvalidPacerTypeException : BoardNumException
    {
        public InvalidPacerTypeException(int boardNum, InputPacerType pacerType) : base(boardNum)
        {
            PacerType = pacerType;
        }

        public InputPacerType PacerType
        {
            get;
            private set;
        }
    }
}
