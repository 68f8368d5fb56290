/*
 * Describes what a device's digital input subsystem can do, from lists of port, channel and range
 * descriptions plus flags for counter channels and pacers. One constructor takes live values and
 * asks the driver for each port's configuration. The other rebuilds the same state from serialized
 * properties, and GetSerializableProperties writes that state back under matching keys. Both
 * constructors end by building the trigger type list, which depends on the product id. Lookup
 * methods search the stored lists, and some properties override base capabilities for particular
 * product ids.
 */
using System;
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
    /// Provides access to the capabilities of the Di subsystem of a device.
    /// </summary>
    public class DiCapsSubsystem : CapsSubsystem
    {
        private readonly IList<ULChannelInfo> _portInfo;
        private readonly IList<ULChannelInfo> _channelInfo;
        private readonly IList<ULResourceInfo> _rangeInfo;
        /// <summary>
        /// Maps a port code to its configuration. It stays null when no port list was given, and
        /// then PortConfig reports Unknown for every code.
        /// </summary>
        private readonly IDictionary<int, PortConfigType> _portConfig;
        /// <summary>
        /// Controller selector passed to PortConfiguration so that the input-side configuration of
        /// each port is read.
        /// </summary>
        private const int CONTROLLER_TYPE_INPUT = 2;
        /// <summary>
        /// When true, MaxSoftwarePacedScanRate reports half of the function's rate.
        /// </summary>
        private bool _ciChannelsExist;

        private bool _ciPacerSupported;
        private bool _aiPacerSupported;

        public DiCapsSubsystem(int boardNum, uint pid, IList<ULChannelInfo> portInfo, IList<ULChannelInfo> channelInfo, IList<ULResourceInfo> rangeInfo, bool ciChannelsExist, bool ciPacerSupported, bool aiPacerSupported)
            : base(boardNum, pid, ULx.GalsarenDaq.FunctionType.DiFunction)
        {

            _portInfo = portInfo;
            _channelInfo = channelInfo;
            _rangeInfo = rangeInfo;
            _ciChannelsExist = ciChannelsExist;
            _ciPacerSupported = ciPacerSupported;
            _aiPacerSupported = aiPacerSupported;
            // With a null port list no driver queries run and _portConfig stays null.
            if (portInfo != null)
            {
                _portConfig = new Dictionary<int, PortConfigType>(_portInfo.Count);

                foreach (ULChannelInfo port in _portInfo)
                {
                    var rawConf = ULx.DaqDevInfoApi.Instance.PortConfiguration(boardNum, port.Code, CONTROLLER_TYPE_INPUT);
                    // Raw values that are not PortConfigType members are stored as Unknown instead
                    // of being cast, so callers only ever see defined values.
                    if (Enum.IsDefined(typeof(PortConfigType), rawConf))
                    {
                        // This is an indexer assignment, so if a port code appears twice the
                        // configuration read last is kept.
                        _portConfig[port.Code] = (PortConfigType)Enum.ToObject(typeof(PortConfigType), rawConf);
                    }
                    else
                    {
                        _portConfig[port.Code] = PortConfigType.Unknown;
                    }
                }
            }
            // Runs after base construction because it reads ProductId.
            BuildSupportedTriggerTypesList();
        }

        private static class SerializerKeys
        {
            public const string PortInfo = "PortInfo";
            public const string ChannelInfo = "ChannelInfo";
            public const string RangeInfo = "RangeInfo";
            public const string CiChannelsExist = "CiChannelsExist";
            public const string CiPacerSupported = "CiPacerSupported";
            public const string AiPacerSupported = "AiPacerSupported";
            public const string PortConfigType = "PortConfigType";
        }

        /// <summary>
        /// The key names read here must match the ones GetSerializableProperties writes.
        /// </summary>
        public DiCapsSubsystem(DeserializationResult properties) : base(properties)
        {
            _portInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.PortInfo);
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            _rangeInfo = properties.GetValue<IList<ULResourceInfo>>(SerializerKeys.RangeInfo);
            _ciChannelsExist = properties.GetValue<bool>(SerializerKeys.CiChannelsExist);
            _ciPacerSupported = properties.GetValue<bool>(SerializerKeys.CiPacerSupported);
            _aiPacerSupported = properties.GetValue<bool>(SerializerKeys.AiPacerSupported);
            // Unlike the other keys, this one is read with TryGetValue; PortConfig handles a null
            // map.
            _portConfig = properties.TryGetValue<IDictionary<int, PortConfigType>>(SerializerKeys.PortConfigType);

            BuildSupportedTriggerTypesList();
        }

        /// <summary>
        /// Adds this subsystem's keys to the base dictionary. Add throws when a key already exists,
        /// so these names must stay distinct from the base keys.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            var result = base.GetSerializableProperties();

            result.Add(SerializerKeys.PortInfo, _portInfo);
            result.Add(SerializerKeys.ChannelInfo, _channelInfo);
            result.Add(SerializerKeys.RangeInfo, _rangeInfo);
            result.Add(SerializerKeys.CiChannelsExist, _ciChannelsExist);
            result.Add(SerializerKeys.CiPacerSupported, _ciPacerSupported);
            result.Add(SerializerKeys.AiPacerSupported, _aiPacerSupported);
            result.Add(SerializerKeys.PortConfigType, _portConfig);

            return result;
        }


        public ULChannelInfo GetPortInfo(int code)
        {
            if (_portInfo == null)
            {
                return null;
            }

            // Returns the first port with the code, or null when none matches.
            return _portInfo.FirstOrDefault(info => info.Code == code);
        }

        public ULChannelInfo GetChannelInfo(int code, int chNum)
        {
            if (_channelInfo == null)
            {
                return null;
            }

            // Both the code and the channel number must match; a null channel list gives null.
            return _channelInfo.FirstOrDefault(info => info.Code == code && info.ChannelNumber == chNum);
        }

        public IList<ULChannelInfo> ChannelInfo { get { return _channelInfo;} }

        public IList<ULChannelInfo> PortInfo { get { return _portInfo;} }

        public override bool IsPacerSupported
        {
            get
            {
                // Product id 45, the id ULSimulatedDeviceInfo assigns, reports no pacing support
                // here.
                if (ProductId == 45u)
                {
                    return false;
                }
                else
                {
                    return base.IsPacerSupported;
                }
            }
        }

        public override double MaxSoftwarePacedScanRate
        {
            get
            {
                //These devices report a higher rate than they support. Hardcode the value.
                if (ProductId == 0x90 || ProductId == 0x8D)
                {
                    return 25.0;
                }

                // When counter channels exist the software-paced rate is halved, so a reported
                // 1000 becomes 500.
                if (_ciChannelsExist)
                {
                    return (this.FunctionInfo.MaxSWPacedRate / 2);
                }
                else
                {
                    return this.FunctionInfo.MaxSWPacedRate;
                }
            }
        }

        private void BuildSupportedTriggerTypesList()
        {
            // Only product id 0x133 gets the level and edge triggers. Every other product gets an
            // empty array rather than null, so callers can enumerate it without a null check.
            if (this.ProductId == 0x133)
            {
                SupportedTriggerTypes = new TriggerTypes[] 
                {
                    TriggerTypes.TRIG_HIGH,
                    TriggerTypes.TRIG_LOW,
                    TriggerTypes.TRIG_POS_EDGE,
                    TriggerTypes.TRIG_NEG_EDGE
                };
            }
            else
            {
                SupportedTriggerTypes = new TriggerTypes[] { };
            }
        }

        public IList<TriggerTypes> SupportedTriggerTypes
        {
            get;
            // The internal setter lets code in this assembly replace the list after construction.
            internal set;
        }

        /// <summary>
        /// Returns the stored configuration for a port code, or Unknown when the map is null or
        /// lacks the code.
        /// </summary>
        public PortConfigType PortConfig(int code)
        {
            if (_portConfig == null)
            {
                return RentaZa.DAQami.Hal.UL.Enums.PortConfigType.Unknown;
            }
            else
            {
                PortConfigType config;
                if (_portConfig.TryGetValue(code, out config))
                {
                    return config;
                }
                else
                {
                    return RentaZa.DAQami.Hal.UL.Enums.PortConfigType.Unknown;
                }
            }
        }
    }
}
