/*
 * Describes a board's analog-output capabilities. Channel and range lists are either passed in or
 * restored from deserialized properties under the keys GetSerializableProperties writes.
 * GetSupportedRanges returns hardcoded lists for one set of product IDs and otherwise filters the
 * stored range records by channel mask. RangesAreConfigItems is true for exactly the product IDs
 * whose ranges are hardcoded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    public class AoCapsSubsystem : CapsSubsystem
    {
        /// <summary>
        /// Gets the string literals used in the serializer.
        /// </summary>
        private static class SerializerKeys
        {
            /// <summary>
            /// Keys shared by GetSerializableProperties and the deserializing constructor; they
            /// must stay identical.
            /// </summary>
            public const string ChannelInfo = "ChannelInfo";
            public const string RangeInfo = "RangeInfo";
        }
        
        private readonly IList<ULChannelInfo> _channelInfo;
        /// <summary>
        /// Stored as passed and may be null; GetSupportedRanges checks for that.
        /// </summary>
        private readonly IList<ULResourceInfo> _rangeInfo;

        public AoCapsSubsystem(
            int boardNum,
            uint pid,
            IList<ULChannelInfo> channelInfo,
            IList<ULResourceInfo> rangeInfo)
            : base(boardNum, pid, FunctionType.FT_DAC)
        {
            _channelInfo = channelInfo;
            _rangeInfo = rangeInfo;
        }

        public AoCapsSubsystem(DeserializationResult properties)
            : base(properties)
        {
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            _rangeInfo = properties.GetValue<IList<ULResourceInfo>>(SerializerKeys.RangeInfo);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.ChannelInfo, _channelInfo);
            properties.Add(SerializerKeys.RangeInfo, _rangeInfo);
            return properties;
        }

        /// <summary>
        /// For hardcoded products channelNum is ignored. Otherwise a range applies when its Mask
        /// equals channelNum or uint.MaxValue, and null range info gives an empty list.
        /// </summary>
        public IList<Range> GetSupportedRanges(int channelNum)
        {
            var ranges = new List<Range>();

            switch (ProductId)
            {
                case 155:   // USB-2020
                case 157:   // USB-2022
                // These three IDs add a 0 to 20 mA current range to the two voltage ranges.
                case 159:
                    ranges.Add(new Range(0, 10, Units.Volts));
                    ranges.Add(new Range(-10, 10, Units.Volts));
                    ranges.Add(new Range(0, 20, Units.MilliAmps));
                    break;

                case 154:
                case 156:
                case 158:
                case 162:   // USB-3101FD
                case 163:
                case 164:
                    ranges.Add(new Range(0, 10, Units.Volts));
                    ranges.Add(new Range(-10, 10, Units.Volts));
                    break;

                default:
                    if (_rangeInfo != null)
                    {
                        foreach (ULResourceInfo info in _rangeInfo)
                        {
                            if (info.Mask == channelNum || info.Mask == uint.MaxValue)
                                ranges.Add(new Range(info.LowerLimit, info.UpperLimit, GetUnits(info.Code)));
                        }
                    }
                    break;
            }

            return ranges;
        }

        public bool RangesAreConfigItems
        {
            get
            {
                switch (ProductId)
                {
                    case 154:
                    case 155:
                    case 156:
                    case 157:
                    case 158:
                    case 159:
                    case 162:
                    case 163:
                    case 164:
                        return true;

                    // IDs 160 and 161 are named explicitly but give the same false as every
                    // unlisted ID.
                    case 160:
                    case 161:
                    default:
                        return false;

                }
            }
        }

        public IList<ULChannelInfo> ChannelInfo
        {
            // Returns the stored list itself, which may be null if null was passed in.
            get { return _channelInfo; }
        }
    }
}
