/*
 * Records composite output support for a board along with its channel list, copying support from
 * an already built CompiCapsSubsystem, and round-trips both through saved properties.
 */
using System.Collections.Generic;
using ULx;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    /// <summary>
    /// Composite Input Type ao Caps
    /// </summary>
    public class CompoCapsSubsystem : CapsSubsystem
    {
        private readonly IList<ULChannelInfo> _channelInfo;

        public CompoCapsSubsystem(int boardNum, uint pid, IList<ULChannelInfo> channelInfo, CompiCapsSubsystem compiCaps)
            : base(boardNum, pid, GalsarenDaq.FunctionType.Compo)
        {
            _channelInfo = channelInfo;
            // compiCaps must be non-null and already constructed, since its IsSupported is read
            // here. Output support therefore always matches input support for devices built this
            // way.
            IsSupported = compiCaps.IsSupported;
        }

        public CompoCapsSubsystem(DeserializationResult properties) : base(properties)
        {
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            // A saved set without this key reads as unsupported.
            IsSupported = properties.TryGetValue(SerializerKeys.IsSupported, false);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            props.Add(SerializerKeys.ChannelInfo, _channelInfo);
            props.Add(SerializerKeys.IsSupported, IsSupported);
            return props;
        }

        #region Serializer Keys
        private static class SerializerKeys
        {
            public const string ChannelInfo = "ChannelInfo";
            public const string IsSupported = "IsSupported";
        }
        #endregion

        public bool IsSupported { get; private set; }
    }
}
