/*
 * Wraps a device list and a hardware-layer object so they can be saved and restored together. One
 * constructor takes live objects; the other rebuilds both from a DeserializationResult. That
 * rebuild reads back the same two keys GetSerializableProperties writes, so the two sides must
 * stay in step.
 */
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.Service
{
    public class DeviceManagerSerializerObject : IGalsarenSerializable
    {
        public DeviceManagerSerializerObject(IList<DeviceModel> configuredDevices, HalBase hal)
        {
            this.ConfiguredDevices = configuredDevices;
            this.Hal = hal;
        }

        public DeviceManagerSerializerObject(DeserializationResult properties)
        {
            this.ConfiguredDevices = properties.GetValue<IList<DeviceModel>>(SerializerKeys.Devices);
            this.Hal = properties.GetValue<HalBase>(SerializerKeys.Hal);
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
            {
                { SerializerKeys.Devices, this.ConfiguredDevices},
                { SerializerKeys.Hal, this.Hal }
            };
        }

        public HalBase Hal { get; private set; }

        public IList<DeviceModel> ConfiguredDevices { get; private set; }

        /// <summary>
        /// These strings are the names each property is written and looked up under, so changing
        /// one affects both directions.
        /// </summary>
        private class SerializerKeys
        {
            public const string Hal = "Hal";
            public const string Devices = "Devices";
        }
    }
}
