/*
 * Wraps a driver resource record and exposes its fields as read-only properties. A record can be
 * rebuilt from serialized properties. GetSerializableProperties writes each of the ten fields
 * under a fixed key, so the deserializing constructor restores the same record.
 */
using System.Collections.Generic;
using MelvaVik;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    public class ULResourceInfo : IGalsarenSerializable
    {
        /// <summary>
        /// Protected so that derived types such as ULChannelInfo can read fields not exposed here.
        /// It is readonly, so only the constructors set it.
        /// </summary>
        protected readonly ResourceInfo _info;

        public ULResourceInfo(ResourceInfo info)
        {
            _info = info;
        }

        private static class SerializerKeys
        {
            public const string BitwiseConfigurable = "BitwiseConfigurable";
            public const string Code = "Code";
            public const string CompositeChannel = "CompositeChannel";
            public const string CompositeTrigger = "CompositeTrigger";
            public const string ExtClock = "ExtClock";
            public const string LowerLimit = "LowerLimit";
            public const string Mask = "Mask";
            public const string Name = "Name";
            public const string Type = "Type";
            public const string UpperLimit = "UpperLimit";
        }

        /// <summary>
        /// Each of the ten keys is read with GetValue, and the names must match those in
        /// GetSerializableProperties.
        /// </summary>
        public ULResourceInfo(DeserializationResult properties)
        {
            _info = new ResourceInfo
            {
                bitwiseConfigurable = properties.GetValue<bool>(SerializerKeys.BitwiseConfigurable),
                code = properties.GetValue<int>(SerializerKeys.Code),
                compositeChannel = properties.GetValue<bool>(SerializerKeys.CompositeChannel),
                compositeTrigger = properties.GetValue<bool>(SerializerKeys.CompositeTrigger),
                extClock = properties.GetValue<bool>(SerializerKeys.ExtClock),
                lowerLimit = properties.GetValue<float>(SerializerKeys.LowerLimit),
                mask = properties.GetValue<int>(SerializerKeys.Mask),
                name = properties.GetValue<string>(SerializerKeys.Name),
                type = properties.GetValue<ResourceType>(SerializerKeys.Type),
                upperLimit = properties.GetValue<float>(SerializerKeys.UpperLimit)
            };
        }

        public bool BitwiseConfigurable { get { return _info.bitwiseConfigurable; } }

        public int Code { get { return _info.code; } }

        public bool CompositeChannel { get { return _info.compositeChannel; } }

        public bool CompositeTrigger { get { return _info.compositeTrigger; } }

        public bool ExtClock { get { return _info.extClock; } }

        public float LowerLimit { get { return _info.lowerLimit; } }

        /// <summary>
        /// Reinterprets the stored int as unsigned: a mask of -1 reads as 4294967295, while
        /// positive masks are unchanged.
        /// </summary>
        public uint Mask { get { return (uint)_info.mask; } }

        public string Name { get { return _info.name; } }

        public ResourceType Type { get { return _info.type; } }

        public float UpperLimit { get { return _info.upperLimit; } }

        /// <summary>
        /// Virtual so that derived types can extend the returned dictionary. The mask is stored as
        /// the raw int, which matches the int read during deserialization.
        /// </summary>
        public virtual IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                { SerializerKeys.BitwiseConfigurable, _info.bitwiseConfigurable },
                { SerializerKeys.Code, _info.code },
                { SerializerKeys.CompositeChannel, _info.compositeChannel },
                { SerializerKeys.CompositeTrigger, _info.compositeTrigger },
                { SerializerKeys.ExtClock, _info.extClock },
                { SerializerKeys.LowerLimit, _info.lowerLimit },
                { SerializerKeys.Mask, _info.mask },
                { SerializerKeys.Name, _info.name },
                { SerializerKeys.Type, _info.type },
                { SerializerKeys.UpperLimit, _info.upperLimit }
            };
        }
    }
}
