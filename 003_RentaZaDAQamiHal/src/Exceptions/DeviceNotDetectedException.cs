/*
 * Exception carrying only a board number, built through the base constructor without a message.
 */
namespace RentaZa.DAQami.Hal.Exceptions
{
    public class DeviceNotDetectedException : BoardNumException
    {
        public DeviceNotDetectedException(int boardNum)
            : base(boardNum)
        {

        }
    }
}
