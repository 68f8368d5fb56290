using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal
{
    /// <summary>
    /// Implements information specific to each device.  The HALDeviceInfo object is used when adding a new device to the program and when
    /// comparing properties on a device.
    /// </summary>
    public interface IHalDeviceInfo
    {
        /// <summary>
        /// Gets the display name for this device.  It is OK if this field is empty.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the user definable alias for this device.  This value is initially populated to match the device description,
        /// however it can be set by the user to something else.  This field is not allowed to be empty; the property 
        /// should always return the device description string by default.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the serial number for this device.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the DeviceType of this device
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// Gets the type of interface for this device
        /// </summary>
        InterfaceType InterfaceType { get; }

        /// <summary>
        /// Gets the product id of the device.
        /// </summary>
        uint ProductId { get; }

        /// <summary>
        /// Gets a value that indicates whether two objects implement the same device
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool IsSamePhysicalDevice(IHalDeviceInfo other);

        /// <summary>
        /// Gets a list object that is populated with firmware version information for the device. 
        /// </summary>
        IList<FirmwareVersionInfo> FirmwareVersions { get; }
    }
}
