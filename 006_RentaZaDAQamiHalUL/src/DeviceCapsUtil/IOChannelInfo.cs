/*
 * Pairs the input and output descriptions of one I/O resource and gives a single code, taken from
 * the input side when it is set and from the output side otherwise.
 */
namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    public class IOChannelInfo
    {
        public IOChannelInfo()
        {
        }

        public IOChannelInfo(ULChannelInfo inputInfo, ULChannelInfo outputInfo)
        {
            InputInfo = inputInfo;
            OutputInfo = outputInfo;
        }

        public ULChannelInfo InputInfo { get; set; }

        public ULChannelInfo OutputInfo { get; set; }

        public int Code
        {
            get
            {
                if (InputInfo == null)
                {
                    // If both sides are null, this dereference throws NullReferenceException.
                    return OutputInfo.Code;
                }

                return InputInfo.Code;
            }
        }
    }
}
