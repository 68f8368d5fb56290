/*
 * Extends a resource description with a channel number and carries that number through
 * serialization alongside the base fields.
 */
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.UL.Enums;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    public class ULChannelInfo : ULResourceInfo
    {
        public ULChannelInfo(int chNum, ResourceInfo resourceInfo) : base(resourceInfo
            )
        {
            ChannelNumber = chNum;
        }

        private static class SerializerKeys
        {
            public const string ChannelNumber = "ChannelNumber";
        }

        public ULChannelInfo(DeserializationResult properties) : base(properties)
        {
            ChannelNumber = properties.GetValue<int>(SerializerKeys.ChannelNumber);
        }

        public int ChannelNumber { get; private set; }

        public ULResourceType ChannelType
        {
            get
            {
                // Converts the stored driver resource type on each read instead of caching it.
                return ULTypeConverter.ConvertFromMccDaqResourceType(_info.type);
            }
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var result = base.GetSerializableProperties();

            // Added to the base dictionary; the deserializing constructor reads it back under the
            // same key.
            result.Add(SerializerKeys.ChannelNumber, this.ChannelNumber);

            return result;
        }
    }
}
