using System;
using System.Collections.Generic;
using System.Diagnostics;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.LocalizedResources;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.DeviceInfo
{
    [DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public class ULNetworkDeviceInfo : ULDeviceInfo, IGalsarenSerializable
    {
        /// <summary>
        /// Any other port marks the device as remote in the full constructor.
        /// </summary>
        public const int DEFAULT_PORT = 54211;

        public ULNetworkDeviceInfo()
            : base(LocalizedDeviceInfo.NetworkDevice)
        {
            ConnectionCode = 0;
            DetectionType = EnetDeviceDetectionType.Manual;
            Host = string.Empty;
            IsRemote = false;
            Port = DEFAULT_PORT;
            UniqueId = string.Empty;
        }

        public ULNetworkDeviceInfo(string name, IList<FirmwareVersionInfo> firmwareVersions, uint pid, string serialNum, string uniqueId, EnetDeviceDetectionType detectionType, string host, int port, int connectionCode)
            : base(name)
        {
            DetectionType = detectionType;
            FirmwareVersions = firmwareVersions;
            ProductId = pid;
            UniqueId = uniqueId;
            SerialNumber = serialNum;
            Host = host;
            Port = port;
            // Remoteness comes from the port alone: 54211 gives false, any other value gives true.
            IsRemote = !(port == DEFAULT_PORT);
            ConnectionCode = connectionCode;
        }

        /// <summary>
        /// Used for automatically detected devices; the port is always the default and the host
        /// empty.
        /// </summary>
        public ULNetworkDeviceInfo(string name, uint pid, string uniqueId)
            : base(name)
        {
            ProductId = pid;
            DetectionType = EnetDeviceDetectionType.Auto;
            Host = string.Empty;
            IsRemote = false;
            Port = DEFAULT_PORT;
            UniqueId = uniqueId;
        }

        private static class SerializerKeys
        {
            public const string ConnectionCode = "ConnectionCode";
            public const string DetectionType = "DetectionType";
            public const string Host = "Host";
            public const string IsRemote = "IsRemote";
            public const string Port = "Port";
        }

        /// <summary>
        /// IsRemote is read back as saved, not recomputed from the port.
        /// </summary>
        public ULNetworkDeviceInfo(DeserializationResult properties) :
            base(properties)
        {
            this.ConnectionCode = properties.GetValue<int>(SerializerKeys.ConnectionCode);
            this.DetectionType = properties.GetValue<EnetDeviceDetectionType>(SerializerKeys.DetectionType);
            this.Host = properties.GetValue<string>(SerializerKeys.Host);
            this.IsRemote = properties.GetValue<bool>(SerializerKeys.IsRemote);
            this.Port = properties.GetValue<int>(SerializerKeys.Port);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var result = base.GetSerializableProperties();
            result.Add(SerializerKeys.ConnectionCode, this.ConnectionCode);
            result.Add(SerializerKeys.DetectionType, this.DetectionType);
            result.Add(SerializerKeys.Host, this.Host);
            result.Add(SerializerKeys.IsRemote, this.IsRemote);
            result.Add(SerializerKeys.Port, this.Port);
            return result;
        }

        /// <summary>
        /// Gets or sets the ENET connection code.
        /// </summary>
        /// <value>The connection code.</value>
        public int ConnectionCode { get; set; }

        /// <summary>
        /// Gets or sets how the device was detected.
        /// </summary>
        /// <value>The detection type.</value>
        public EnetDeviceDetectionType DetectionType { get; set; }

        /// <summary>
        /// Gets or sets the host IP address or name. This is used for ENET and IP devices.
        /// </summary>
        /// <value>The host.</value>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this device is remote.
        /// </summary>
        /// <value><c>true</c> if remote; otherwise, <c>false</c>.</value>
        public bool IsRemote { get; set; }

        /// <summary>
        /// Gets or sets the ENET defined port to communicate on
        /// Per the ENET specification, the port will be where the device resides.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }

        #region GenericInterface Description Property Implementation
        /// <summary>
        /// Gets a description for this type of device.
        /// </summary>
        /// <value>The description.</value>
        public override String Description
        {
            get { return LocalizedDeviceInfo.NetworkDeviceDesc; }
        }

        #endregion

        #region IIdentity Implementation

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public override DeviceType DeviceType
        {
            get { return DeviceType.Physical; }
        }

        /// <summary>
        /// Gets the type of the interface.
        /// </summary>
        /// <value>The type of the interface.</value>
        public override InterfaceType InterfaceType
        {
            get { return InterfaceType.Ethernet; }
        }

        #endregion
    }
}
