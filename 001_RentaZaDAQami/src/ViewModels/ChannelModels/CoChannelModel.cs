/*
 * Output channel model that adds no behaviour of its own: both constructors, building from live
 * device objects or from deserialized properties, pass everything to OutputChannelModel and then
 * call Init, whose body is empty.
 */
using MelvaVik;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Hal.Channels;
using System.Windows.Media;
using RentaZa.DAQami.Hal.UL.ChannelGroups;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public class CoChannelModel : OutputChannelModel
    {
        #region Constructors

        public CoChannelModel(DeviceModel parentDevice, IHalOutputChannel channel, ULChannelGroup channelGroup, SolidColorBrush color) : base(parentDevice, channel, channelGroup, color)
        {
            Init();
        }


        public CoChannelModel(DeserializationResult properties) : base(properties)
        {
            Init();
        }
        

        private void Init()
        {  }

        #endregion
    }
}
