/*
 * Immutable pair of a firmware type and its version string that can be saved and restored through
 * the Galsaren serializer. One constructor takes the values directly. The other reads them from a
 * deserialization result using the same two keys that GetSerializableProperties writes, so
 * changing a key string stops previously saved data from being read.
 */
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.UL.DeviceInfo
{
    /// <summary>
    /// Provides information about the firmware version for a specified firmware type.
    /// </summary>
    public class FirmwareVersionInfo : IGalsarenSerializable
    {
        private readonly FirmwareType _firmwareType;
        private readonly string _version;

        public FirmwareVersionInfo(string version, FirmwareType type)
        {
            _version = version;
            _firmwareType = type;
        }

        public FirmwareVersionInfo(DeserializationResult properties)
        {
            // The version is kept as the raw string, with no parsing or null check.
            _version = properties.GetValue<string>(SerializerKeys.Version);
            _firmwareType = properties.GetValue<FirmwareType>(SerializerKeys.FirmwareType);
        }

        private static class SerializerKeys
        {
            public const string FirmwareType = "FirmwareType";
            public const string Version = "Version";
        }

        /// <summary>
        /// This is the firmware version for a specified firmware type.
        /// </summary>
        public string Version
        {
            get { return _version; }
        }

        public FirmwareType FirmwareType
        {
            get { return _firmwareType; }
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
                   {
                        {SerializerKeys.FirmwareType, FirmwareType},
                        {SerializerKeys.Version, Version}
                   };
        }
    }
}
