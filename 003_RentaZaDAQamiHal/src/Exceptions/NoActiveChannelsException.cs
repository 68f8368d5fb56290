/*
 * Board-numbered exception with no extra state; callers tell it apart by type.
 */
namespace RentaZa.DAQami.Hal.Exceptions
{
    public class NoActiveChannelsException : BoardNumException
    {
        public NoActiveChannelsException(int boardNum)
            : base(boardNum)
        {

        }
    }
}
