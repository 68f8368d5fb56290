/*
 * Describes a board's analog-input capabilities. The data comes either from live driver queries or
 * from a deserialized property bag. The live constructor groups raw resource records by channel
 * mode into channel lists and range lists, reads trigger types and the temperature-channel count
 * from board configuration, and builds a trigger-input function info. The deserializing
 * constructor reads the same collections back under the keys that GetSerializableProperties
 * writes. Both constructors then decide whether throughput and scan-rate limits come from the
 * trigger-input function info or the analog-input one, and that decision needs the channel maps,
 * channel modes and trigger-input info already set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using static ULx.GalsarenDaq;
using Units = RentaZa.DAQami.Hal.Enums.Units;
using ResourceInfo = ULx.GalsarenDaq.ResourceInfo;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    /// <summary>
    /// Channel and range data are held per channel mode, then per resource type within that mode,
    /// and several answers are fixed by product ID rather than read from the driver.
    /// </summary>
    public class AiCapsSubsystem : CapsSubsystem
    {
        /// <summary>
        /// Gets the string literals used in the serializer.
        /// </summary>
        private static class SerializerKeys
        {
            /// <summary>
            /// Each key is written by GetSerializableProperties and read by the deserializing
            /// constructor, so renaming one stops previously serialized data from being read back.
            /// </summary>
            public const string TiFunctionInfo = "TiFunctionInfo";
            public const string AiChannelInfo = "AiChannelInfo";
            public const string AiRangeInfo = "AiRangeInfo";
            public const string SupportedTriggerTypes = "SupportedTriggerTypes";
            public const string NumTempChannels = "NumTempChannels";
        }

        /// <summary>
        /// Config item IDs passed to the UlApi board-info queries made by the live constructor.
        /// </summary>
        private const int NumTempChannelsConfigItem = UlApi.ConfigItem.BINUMTEMPCHANS;
        private const int NumTriggerTypesConfigItem = UlApi.ConfigItem.BIADNUMTRIGTYPES;
        private const int TriggerTypeListConfigItem = UlApi.ConfigItem.BIADTRIGTYPE;

        /// <summary>
        /// Returned as is by SupportedDataRates for data-rate-based products, ordered from highest
        /// to lowest.
        /// </summary>
        private static readonly double[] SUPPORTED_DATA_RATES = new[] { 3750.0, 2000.0, 1000.0, 500.0, 100.0, 60.0, 50.0, 30.0, 25.0, 15.0, 10.0, 5.0, 2.5 };
        private static readonly IList<double> NO_DATA_RATES = new double[] { };                           // stays empty for other boards

        /// <summary>
        /// Outer key is channel mode; the inner key is AiChannel or TiChannel, and an inner key
        /// exists only if that mode had at least one record of that type.
        /// </summary>
        private readonly Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULChannelInfo>>> _aiChannelInfo;
        /// <summary>
        /// Same shape as the channel map, keyed by AiRange or TiRange.
        /// </summary>
        private readonly Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULResourceInfo>>> _aiRangeInfo;
        /// <summary>
        /// Computed once in each constructor; selects which function info the four rate and
        /// throughput overrides read.
        /// </summary>
        private bool _useTiFunctionInfoForRates;
        private FunctionInfo _tiFunctionInfo;
        private bool _supportsChannelTrigger;

        public AiCapsSubsystem(
            int boardNum,
            uint pid,
            FunctionInfo aiFunctionInfo,
            Dictionary<ChannelMode, IList<ResourceInfo>> aiResources)
            : base(pid, aiFunctionInfo)
        {
            _aiChannelInfo = new Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULChannelInfo>>>();
            _aiRangeInfo = new Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULResourceInfo>>>();

            // Must run before UseTiFunctionInfoForRates, which reads the channel lists through
            // GetAiChannelInfo and GetTiChannelInfo.
            BuildAiInfo(aiResources);
            SupportedChannelModes = GetSupportedChannelModes(aiFunctionInfo);
            // Must be assigned before UseTiFunctionInfoForRates reads its SharedWithAnalogChannels
            // flag.
            _tiFunctionInfo = new FunctionInfo(boardNum, FunctionType.FT_TRIGINPUT);
            SupportedTriggerTypes = GetSupportedTriggerTypesFromDevice(boardNum);
            NumTempChannels = GetNumTempChannelsFromDevice(boardNum);
            _useTiFunctionInfoForRates = UseTiFunctionInfoForRates();
            // Looked up from the device-info API by product ID; it is not serialized, so both
            // constructors compute it again.
            _supportsChannelTrigger = ULx.DaqDevInfoApi.Instance.SupportsAnalogInputChannelTrigger((int)ProductId);
        }

        public AiCapsSubsystem(DeserializationResult properties)
            : base(properties)
        {
            // Channel modes are not serialized; they are derived again from the base FunctionInfo
            // restored by the base constructor.
            SupportedChannelModes = GetSupportedChannelModes(FunctionInfo);
            _tiFunctionInfo = properties.GetValue<FunctionInfo>(SerializerKeys.TiFunctionInfo);
            _aiChannelInfo = properties.GetValue<Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULChannelInfo>>>>(SerializerKeys.AiChannelInfo);
            _aiRangeInfo = properties.GetValue<Dictionary<ChannelMode, Dictionary<ULResourceType, IList<ULResourceInfo>>>>(SerializerKeys.AiRangeInfo);
            SupportedTriggerTypes = properties.GetValue<IList<UlApi.TriggerTypes>>(SerializerKeys.SupportedTriggerTypes);
            NumTempChannels = properties.TryGetValue<int>(SerializerKeys.NumTempChannels);
            // Runs after the channel maps, modes and trigger-input info are restored, since the
            // decision reads all three.
            _useTiFunctionInfoForRates = UseTiFunctionInfoForRates();
            _supportsChannelTrigger = ULx.DaqDevInfoApi.Instance.SupportsAnalogInputChannelTrigger((int)ProductId);
        }

        /// <summary>
        /// Extends the base property set. SupportedChannelModes, the rate-source flag and the
        /// channel-trigger flag are left out because the deserializing constructor recomputes them.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.TiFunctionInfo, _tiFunctionInfo);
            properties.Add(SerializerKeys.AiChannelInfo, _aiChannelInfo);
            properties.Add(SerializerKeys.AiRangeInfo, _aiRangeInfo);
            properties.Add(SerializerKeys.SupportedTriggerTypes, SupportedTriggerTypes);
            properties.Add(SerializerKeys.NumTempChannels, NumTempChannels);
            return properties;
        }

        /// <summary>
        /// Per mode, AI and TI channel records share one logical channel counter in input order,
        /// while range records do not advance it. For example, records [AiChannel, AiRange,
        /// TiChannel] give the AI channel number 0 and the TI channel number 1.
        /// </summary>
        private void BuildAiInfo(Dictionary<ChannelMode, IList<ResourceInfo>> aiResourceInfo)
        {
            int logicalChannelNumber;
            Dictionary<ULResourceType, IList<ULChannelInfo>> channelInfo;
            Dictionary<ULResourceType, IList<ULResourceInfo>> rangeInfo;
            ULResourceType convertedType;

            // populate channel and range info objects

            foreach (var mode in aiResourceInfo.Keys)
            {
                // Reset per mode so each mode's channels are numbered from 0.
                logicalChannelNumber = 0;
                channelInfo = new Dictionary<ULResourceType, IList<ULChannelInfo>>();
                rangeInfo = new Dictionary<ULResourceType, IList<ULResourceInfo>>();

                foreach (ResourceInfo info in aiResourceInfo[mode])
                {
                    convertedType = ULTypeConverter.ConvertFromMccDaqResourceType(info.type);

                    switch (convertedType)
                    {
                        case ULResourceType.AiChannel:
                        case ULResourceType.TiChannel:
                            // Lists are created on first use, so a type with no records in a mode
                            // has no key, which the lookup methods handle.
                            if (!channelInfo.ContainsKey(convertedType))
                                channelInfo.Add(convertedType, new List<ULChannelInfo>());

                            channelInfo[convertedType].Add(new ULChannelInfo(logicalChannelNumber, info));
                            logicalChannelNumber++;
                            break;

                        case ULResourceType.AiRange:
                        case ULResourceType.TiRange:
                            if (!rangeInfo.ContainsKey(convertedType))
                                rangeInfo.Add(convertedType, new List<ULResourceInfo>());

                            rangeInfo[convertedType].Add(new ULResourceInfo(info));
                            break;

                        default:
                            // Any resource type other than the four handled above aborts
                            // construction.
                            throw new InvalidOperationException("Unexpected resource type in rawAiResources");
                    }
                }

                _aiChannelInfo.Add(mode, channelInfo);
                _aiRangeInfo.Add(mode, rangeInfo);
            }
        }

        /// <summary>
        /// Gives one or two modes, with Differential first when both are supported. When the
        /// function info reports neither, Differential is returned alone, so the list is never
        /// empty.
        /// </summary>
        private static IList<ChannelMode> GetSupportedChannelModes(FunctionInfo aiFunctionInfo)
        {
            var modes = new List<ChannelMode>();

            if (!aiFunctionInfo.SupportsDifferential && !aiFunctionInfo.SupportsSingleEnded)
                modes.Add(ChannelMode.Differential);
            else
            {
                if (aiFunctionInfo.SupportsDifferential)
                    modes.Add(ChannelMode.Differential);

                if (aiFunctionInfo.SupportsSingleEnded)
                    modes.Add(ChannelMode.SingleEnded);

            }

            return modes;
        }

        private int GetNumTempChannelsFromDevice(int boardNum)
        {
            // Board-level integer config query using device index 0.
            return UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, boardNum, 0, NumTempChannelsConfigItem);
        }

        /// <summary>
        /// Gets whether or not this analog input subsystem supports hardware triggering on 
        /// a per channel basis.
        /// </summary>
        public bool SupportsChannelTrigger
        {
            get { return _supportsChannelTrigger; }
        }

        public IList<UlApi.TriggerTypes> SupportedTriggerTypes { get; private set; }

        public IList<ChannelMode> SupportedChannelModes { get; private set; }

        public int NumTempChannels { get; private set; }

        public int TcTypeOffset
        {
            // Read from the trigger-input function info, not the analog-input one.
            get { return _tiFunctionInfo.FirstTcEnumValue; }
        }

        public bool ScaleQueueSupport
        {
            get { return FunctionInfo.ScaleQueueSupport; }
        }

        public bool SupportsChannelQueue
        {
            get { return FunctionInfo.ChannelQueueSupport; }
        }

        public bool QueueRequiresContiguousChannels
        {
            get { return FunctionInfo.QueueRequiresContiguousChannels; }
        }

        public bool SupportsIndividualChannelModeConfig
        {
            get { return FunctionInfo.IndividualChannelConfigSupport; }
        }

        public bool DedicatedDifferentialPins
        {
            get
            {
                // no way to determine if the physical connector has separate pins or if hardware is doing some kind of
                // pin-multiplexing, so just hardcode this stuff
                switch (ProductId)
                {
                    case (uint)Enums.ProductId.USB_1608HS:
                    case (uint)Enums.ProductId.USB_1608HS_2AO:
                    case (uint)Enums.ProductId.USB_1808X:
                    case (uint)Enums.ProductId.USB_1808:
                        // Only these four product IDs report dedicated differential pins; every
                        // other ID reports false.
                        return true;

                    default:
                        return false;
                }
            }
        }

        public bool SupportsAiAndTiRanges
        {
            get { return FunctionInfo.SupportsAiAndTiRanges; }
        }

        public bool TemperatureAndVoltageChannelsShared
        {
            get { return _tiFunctionInfo.SharedWithAnalogChannels; }
        }

        public bool IndividualScaleSupport
        {
            get { return FunctionInfo.IndividualScaleSupport; }
        }

        public override double MaxThroughput
        {
            // This and the next three overrides choose their source by the flag computed at
            // construction.
            get { return (_useTiFunctionInfoForRates) ? _tiFunctionInfo.MaxThroughput : FunctionInfo.MaxThroughput; }
        }

        public override double MaxSoftwarePacedScanRate
        {
            get { return (_useTiFunctionInfoForRates) ? _tiFunctionInfo.MaxSWPacedRate : FunctionInfo.MaxSWPacedRate; }
        }

        public override double MaxHardwarePacedScanRate
        {
            get { return (_useTiFunctionInfoForRates) ? _tiFunctionInfo.MaxHWPacedRate : FunctionInfo.MaxHWPacedRate; }
        }

        public override double MinHardwarePacedScanRate
        {
            get { return (_useTiFunctionInfoForRates) ? _tiFunctionInfo.MinHWPacedRate : FunctionInfo.MinHWPacedRate; }
        }

        public IList<double> SupportedDataRates
        {
            // Returns one of two shared static arrays, so every caller gets the same instance.
            get { return (IsDataRateBasedDevice) ? SUPPORTED_DATA_RATES : NO_DATA_RATES; }
        }

        private bool IsDataRateBasedDevice
        {
            get
            {
                // Only product IDs 253, 254 and 208 through 210 count as data-rate based.
                return (ProductId == 253 || ProductId == 254 || // DT9837A/B
                        ProductId == 208 || ProductId == 209 || ProductId == 210); // DT9816
            }
        }

        public bool IsRangeConfiguredInInstaCal
        {
            // True only for product IDs 187 and 188.
            get { return (ProductId == 187 || ProductId == 188); }
            // USB-1410, USB-1604HS
        }

        /// <summary>
        /// Returns the stored list itself; an absent mode or a mode without AI channels yields a
        /// new empty array.
        /// </summary>
        public IList<ULChannelInfo> GetAiChannelInfo(ChannelMode mode)
        {
            IList<ULChannelInfo> info;
            Dictionary<ULResourceType, IList<ULChannelInfo>> modeInfo;

            if (_aiChannelInfo.TryGetValue(mode, out modeInfo) && modeInfo.TryGetValue(ULResourceType.AiChannel, out info))
                return info;

            return new ULChannelInfo[] { };
        }

        /// <summary>
        /// Same lookup as GetAiChannelInfo, for TiChannel entries.
        /// </summary>
        public IList<ULChannelInfo> GetTiChannelInfo(ChannelMode mode)
        {
            IList<ULChannelInfo> info;
            Dictionary<ULResourceType, IList<ULChannelInfo>> modeInfo;

            if (_aiChannelInfo.TryGetValue(mode, out modeInfo) && modeInfo.TryGetValue(ULResourceType.TiChannel, out info))
                return info;

            return new ULChannelInfo[] { };
        }

        /// <summary>
        /// Unlike GetAiChannelInfo, this indexes the mode directly, so a mode absent from the map
        /// throws KeyNotFoundException; a mode without AI channels returns 0.
        /// </summary>
        public int GetNumAiChannels(ChannelMode mode)
        {
            Dictionary<ULResourceType, IList<ULChannelInfo>> modeInfo = _aiChannelInfo[mode];

            if (modeInfo.ContainsKey(ULResourceType.AiChannel))
                return modeInfo[ULResourceType.AiChannel].Count;

            return 0;
        }

        /// <summary>
        /// Product ID 45 gets a single fixed -10 to 10 V range for any channel and mode. Otherwise
        /// the mode and AiRange entries are indexed directly and throw if absent.
        /// </summary>
        public IList<Range> GetSupportedRanges(int channelNum, ChannelMode mode)
        {
            var ranges = new List<Range>();

            if (ProductId == 45)
            {
                // USB1208LS... its two AI channels have the same ranges
                ranges.Add(new Range(-10, 10, Units.Volts));
            }
            else
            {
                foreach (ULResourceInfo info in _aiRangeInfo[mode][ULResourceType.AiRange])
                {
                    // A Mask equal to uint.MaxValue applies to every channel; otherwise it must
                    // equal the channel number. Channel 2 therefore gets ranges with Mask 2 or
                    // uint.MaxValue, and a negative channel number never matches a mask.
                    if (info.Mask == channelNum || info.Mask == uint.MaxValue)
                        ranges.Add(new Range(info.LowerLimit, info.UpperLimit, GetUnits(info.Code)));
                }
            }

            return ranges;
        }


        /// <summary>
        /// Only the first supported mode is examined. Product ID 45 or no modes returns early. TI
        /// channels without AI channels give true. AI plus TI give true unless TI shares AI
        /// channels and a pacer is supported. AI-only or no channels give false. Example: AI and TI
        /// channels, shared, no pacer gives true.
        /// </summary>
        private bool UseTiFunctionInfoForRates()
        {
            // USB1208LS
            if (ProductId == 45)
                return false;

            // there are two possible ways in which throughput & AXP sample rate info is provided
            // by the driver.  The sample rates and throughputs for boards with TMRIdx = AINSCAN
            // are provided in their AiFunctionInfo property, while devices where the TMRIdx = TRIGGER
            // provide their throughput information in the TriggerFunctionInfo property.  The challenge
            // is that there isn't really enough information provided by the driver to determine reliably
            // which one of these two properties to use.  The catch-all implementation is thus defined below

            bool tiSharedAiChan = _tiFunctionInfo.SharedWithAnalogChannels;
            // Set only when the first mode has both AI and TI channels; it drives the
            // shared-channel check below.
            bool supportsBothAiAndTi = false;

            if (SupportedChannelModes.Count > 0)
            {
                IList<ULChannelInfo> aiChannelInfo = GetAiChannelInfo(SupportedChannelModes[0]);
                IList<ULChannelInfo> tiChannelInfo = GetTiChannelInfo(SupportedChannelModes[0]);

                if (aiChannelInfo.Count > 0 && tiChannelInfo.Count > 0)
                    supportsBothAiAndTi = true;
                else if (tiChannelInfo.Count > 0)
                    return true;          // pure TI device
            }
            else
            {
                return true;
            }

            if (supportsBothAiAndTi)
            {
                if (tiSharedAiChan)
                {
                    if (IsPacerSupported)
                        return false;
                    else  // unclocked!
                        return true;
                }
                else
                {
                    return true;
                }
            }

            return false;

        }

        private UlApi.TriggerTypes[] GetSupportedTriggerTypesFromDevice(int boardNum)
        {
            // The first config item gives the number of trigger types and the second the per-index
            // type list; the resulting array is stored as SupportedTriggerTypes.
            return UlApi.GetConfigEnumArray<UlApi.TriggerTypes>(
                UlApi.InfoType.BOARDINFO,
                boardNum,
                NumTriggerTypesConfigItem,
                TriggerTypeListConfigItem
                );
        }
    }
}
