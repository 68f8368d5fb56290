using System;
using System.Collections.Generic;
using System.Diagnostics;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.LocalizedResources;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.DeviceInfo
{
    [DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public class ULSimulatedDeviceInfo : ULDeviceInfo, IGalsarenSerializable
    {
        /// <summary>
        /// Every simulated device uses product id 45, the id that turns off pacer support in
        /// DiCapsSubsystem.
        /// </summary>
        public ULSimulatedDeviceInfo(int nuid)
            : base(LocalizedDeviceInfo.SimulatedDevice)
        {
            ProductId = 45u;
            NUID = nuid;
            // The unique id is the NUID as text, for example NUID 3 gives "3".
            UniqueId = nuid.ToString();
            SerialNumber = "N/A";
        }

        private static class SerializerKeys
        {
            public const string NUID = "NUID";
        }

        public ULSimulatedDeviceInfo(DeserializationResult properties) :
            base(properties)
        {
            // The product id and serial number are fixed values, so they are set again here
            // instead of trusting saved data.
            ProductId = 45u;
            // TryGetValue lets saved data without a NUID load.
            this.NUID = properties.TryGetValue<int>(SerializerKeys.NUID);
            SerialNumber = "N/A";
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var result = base.GetSerializableProperties();
            result.Add(SerializerKeys.NUID, this.NUID);
            return result;
        }

        /// <summary>
        /// Gets the number that identifies this simulated device.
        /// </summary>
        public int NUID { get; private set; }

        /// <summary>
        /// Gets a description for this type of device.
        /// </summary>
        /// <value>The description.</value>
        public override String Description
        {
            get { return LocalizedDeviceInfo.SimulatedDeviceDesc; }
        }

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public override DeviceType DeviceType
        {
            get { return DeviceType.Simulated; }
        }

        /// <summary>
        /// Gets the type of the interface.
        /// </summary>
        /// <value>The type of the interface.</value>
        public override InterfaceType InterfaceType
        {
            get { return InterfaceType.Software; }
        }
    }
}
