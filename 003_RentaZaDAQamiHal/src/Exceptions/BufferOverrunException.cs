/*
 * Adds nothing to BoardNumException; only its type tells it apart.
 */
namespace RentaZa.DAQami.Hal.Exceptions
{
    public class BufferOverrunException : BoardNumException
    {
        public BufferOverrunException(int boardNum)
            : base(boardNum)
        {

        }
    }
}
