/*
 * Describes a device's digital output subsystem by holding port, channel and range descriptions
 * and answering lookups by port code and channel number. The live constructor stores the lists
 * except for one product id. The deserializing constructor and GetSerializableProperties
 * round-trip the lists under shared keys.
 */
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using static RentaZa.DAQami.Hal.UL.Interop.UlApi;
using MelvaVik;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    /// <summary>
    /// Provides access to the capabilities of the Do subsystem of a device.
    /// </summary>
    public class DoCapsSubsystem : CapsSubsystem
    {
        private readonly IList<ULChannelInfo> _portInfo;
        private readonly IList<ULChannelInfo> _channelInfo;
        private readonly IList<ULResourceInfo> _rangeInfo;

        public DoCapsSubsystem(int boardNum, uint pid, IList<ULChannelInfo> portInfo, IList<ULChannelInfo> channelInfo, IList<ULResourceInfo> rangeInfo)
            : base(boardNum, pid, ULx.GalsarenDaq.FunctionType.DoFunction)
        {
            // For product id 0x2d (45, the id ULSimulatedDeviceInfo assigns) the lists stay null.
            // The lookups then return null, and ChannelInfo and PortInfo are null.
            if (pid == 0x2d)
            {
                return;
            }
            _portInfo = portInfo;
            _channelInfo = channelInfo;
            _rangeInfo = rangeInfo;
        }

        private static class SerializerKeys
        {
            public const string PortInfo = "PortInfo";
            public const string ChannelInfo = "ChannelInfo";
            public const string RangeInfo = "RangeInfo";
        }

        public DoCapsSubsystem(DeserializationResult properties)
            : base(properties)
        {
            // The key names read here must match those written by GetSerializableProperties.
            _portInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.PortInfo);
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            _rangeInfo = properties.GetValue<IList<ULResourceInfo>>(SerializerKeys.RangeInfo);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var result = base.GetSerializableProperties();

            result.Add(SerializerKeys.PortInfo, _portInfo);
            result.Add(SerializerKeys.ChannelInfo, _channelInfo);
            result.Add(SerializerKeys.RangeInfo, _rangeInfo);

            return result;
        }

        public ULChannelInfo GetChannelInfo(int code, int chNum)
        {
            if (_channelInfo == null)
            {
                return null;
            }

            // Returns the first entry that matches both the code and the channel number, or null.
            return _channelInfo.FirstOrDefault(info => info.Code == code && info.ChannelNumber == chNum);
        }

        public ULChannelInfo GetPortInfo(int code)
        {
            if (_portInfo == null)
            {
                return null;
            }

            // Returns the first port with the code, or null when none matches or the list is null.
            return _portInfo.FirstOrDefault(info => info.Code == code);
        }

        public IList<ULChannelInfo> ChannelInfo { get { return _channelInfo; } }

        public IList<ULChannelInfo> PortInfo { get { return _portInfo; } }
    }
}
