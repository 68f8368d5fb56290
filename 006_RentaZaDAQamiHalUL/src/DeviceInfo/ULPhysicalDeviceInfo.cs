/*
 * Describes a physical board reached over an interface, keeping its interface type alongside the
 * name and product id held by the base class. The unique id doubles as the serial number.
 * Serialization adds only the interface type on top of the base properties.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.LocalizedResources;
using RentaZa.DAQami.Hal.UL.Properties;
using MelvaVik;
namespace RentaZa.DAQami.Hal.UL.DeviceInfo
{
    [System.Diagnostics.DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public class ULPhysicalDeviceInfo : ULDeviceInfo
    {


        private const int MCC_USB_VID = 0x09DB; //0x9DB
        private InterfaceType _interfaceType;

        public ULPhysicalDeviceInfo(string name, InterfaceType interfaceType, uint pid, string uniqueId)
            : base(name)
        {
            _interfaceType = interfaceType;
            UniqueId = uniqueId;
            ProductId = pid;
            SerialNumber = uniqueId;
        }

        /// <summary>
        /// Boards built from firmware version data are always treated as USB.
        /// </summary>
        public ULPhysicalDeviceInfo(string name, IList<FirmwareVersionInfo> firmwareVersions, uint pid, string uniqueId)
            : base(name)
        {
            _interfaceType = InterfaceType.Usb;
            FirmwareVersions = firmwareVersions;
            UniqueId = uniqueId;
            ProductId = pid;
            SerialNumber = uniqueId;
        }

        /// <summary>
        /// Only the interface type is read here; other values come through the base constructor.
        /// </summary>
        public ULPhysicalDeviceInfo(DeserializationResult properties)
            : base(properties)
        {
            _interfaceType = properties.GetValue<InterfaceType>(SerializerKeys.InterfaceType);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            props.Add(SerializerKeys.InterfaceType, _interfaceType);

            return props;
        }

        private static class SerializerKeys
        {
            public const string InterfaceType = "InterfaceType";
        }

        #region IMccDeviceInfo implementation

        /// <summary>
        /// Returns the same localized description for every physical board, regardless of its name
        /// or product id.
        /// </summary>
        public override string Description
        {
            get { return LocalizedDeviceInfo.BasicDeviceDesc; }
        }

        public override InterfaceType InterfaceType
        {
            get { return _interfaceType; }
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.Physical; }
        }

        #endregion
    }
}
