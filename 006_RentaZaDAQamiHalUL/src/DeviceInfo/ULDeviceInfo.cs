/*
 * Holds the identity of a UL data-acquisition device and round-trips it through a key/value
 * property map. It also decides whether another device info, or a live UL device descriptor,
 * refers to the same hardware. The deserializing constructor reads the keys that
 * GetSerializableProperties writes. ProductName travels only when UseProductName is true.
 * Subclasses supply Description, DeviceType and InterfaceType, and InterfaceType takes part in
 * every match.
 */
using RentaZa.DAQami.Hal.UL.Interop;
using MelvaVik;
using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.UL.DeviceInfo
{
    [System.Diagnostics.DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public abstract class ULDeviceInfo: IGalsarenSerializable, IHalDeviceInfo
    {
        public ULDeviceInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// UseProductName defaults to false when its key is absent, so ProductName is read only
        /// from maps that carry the flag set to true; otherwise it stays null.
        /// </summary>
        public ULDeviceInfo(DeserializationResult properties)
        {
            FirmwareVersions = properties.GetValue<IList<FirmwareVersionInfo>>(SerializerKeys.FirmwareVersions);
            Name = properties.GetValue<string>(SerializerKeys.Name);
            ProductId = properties.GetValue<UInt32>(SerializerKeys.ProductId);
            UseProductName = properties.TryGetValue(SerializerKeys.UseProductName, false);
            if (UseProductName)
            {
                ProductName = properties.GetValue<string>(SerializerKeys.ProductName);
            }
            UniqueId = properties.GetValue<string>(SerializerKeys.UniqueId);
            SerialNumber = properties.GetValue<string>(SerializerKeys.SerialNumber);
        }

        public virtual IDictionary<string, object> GetSerializableProperties()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add(SerializerKeys.FirmwareVersions, FirmwareVersions);
            properties.Add(SerializerKeys.Name, Name);
            properties.Add(SerializerKeys.ProductId, ProductId);
            // The flag key is left out entirely when false, which the deserializing constructor
            // turns back into false through its TryGetValue default.
            if (UseProductName)
            {
                properties.Add(SerializerKeys.UseProductName, true);
                properties.Add(SerializerKeys.ProductName, ProductName);
            }
            properties.Add(SerializerKeys.UniqueId, UniqueId);
            properties.Add(SerializerKeys.SerialNumber, SerialNumber);

            return properties;
        }

        public abstract string Description { get; }
        public string Name { get; set; }
        public string UniqueId { get; set; }
        public string SerialNumber { get; set; }
        public UInt32 ProductId { get; set; }
        public IList<FirmwareVersionInfo> FirmwareVersions { get; set; }
        public string ProductName { get; set; }
        public bool UseProductName { get; set; }

        /// <summary>
        /// This instance's UseProductName, not the other's, picks whether ProductName or ProductId
        /// is compared. For example, two infos with equal InterfaceType and UniqueId but different
        /// ProductId match when UseProductName is true and the product names agree, and fail when
        /// it is false. Any other IHalDeviceInfo implementation never matches.
        /// </summary>
        public bool IsSamePhysicalDevice(Hal.IHalDeviceInfo other)
        {
            if (other is ULDeviceInfo)
            {
                ULDeviceInfo otherDevice = (ULDeviceInfo)other;
                if (UseProductName)
                {
                    return ((otherDevice.InterfaceType == InterfaceType)
                        && (otherDevice.ProductName == ProductName)
                        && (otherDevice.UniqueId == UniqueId));
                }
                else
                {
                    return ((otherDevice.InterfaceType == InterfaceType)
                        && (otherDevice.ProductId == ProductId)
                        && (otherDevice.UniqueId == UniqueId));
                }
            }
            else
            {
                return false;
            }
        }

        public abstract Hal.Enums.DeviceType DeviceType { get; }
        public abstract Hal.Enums.InterfaceType InterfaceType { get; }

        /// <summary>
        /// Uses the same rule as the overload above, but against a UL descriptor, whose interface
        /// type is a uint, so the enum is cast before comparing.
        /// </summary>
        public bool IsSamePhysicalDevice(UlApi.DaqDeviceDescriptor descriptor)
        {
            if (UseProductName)
            {
                return ((descriptor.InterfaceType == (uint)(InterfaceType))
                    && (descriptor.ProductName == ProductName)
                    && (descriptor.UniqueId == UniqueId));
            }
            else
            {
                return ((descriptor.InterfaceType == (uint)(InterfaceType))
                    && (descriptor.ProductId == ProductId) 
                    && (descriptor.UniqueId == UniqueId));
            }
        }

        /// <summary>
        /// Key strings are shared by serialization and deserialization; changing one means maps
        /// saved earlier no longer load that property.
        /// </summary>
        private static class SerializerKeys
        {
            public const string FirmwareVersions = "FirmwareVersions";
            public const string ProductId = "Pid";
            public const string Name = "Name";
            public const string UniqueId = "UniqueId";
            public const string SerialNumber = "SerialNumber";
            public const string UseProductName = "UseProductName";
            public const string ProductName = "ProductName";
        }
    }        
}
