/*
 * Board-numbered exception whose type alone distinguishes it; the message stays default.
 */
namespace RentaZa.DAQami.Hal.Exceptions
{
    public class BufferUnderrunException : BoardNumException
    {
        public BufferUnderrunException(int boardNum)
            : base(boardNum)
        {

        }
    }
}
