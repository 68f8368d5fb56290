using RentaZa.DAQami.Hal.Triggers;
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal
{
	/// <summary>
	/// The central interface for all devices, both physical and simulated.  Most information
	/// about a physical device can be found in IHalDeviceInfo, except for information that
	/// depends on the device configuration.  For example, information on how to configure a
	/// device on an ethernet network must be stored in IHalDevice and not IHalDeviceInfo .
	/// 
	/// All entities providing IHalDevice instances (i.e. GetAvailableDevices, ConfigureDevice,
	/// ConfiguredDevices) have the responsibility of implicitly and explicitly disposing all
	/// of the IHalDevice instances that it owns.
	/// 
	/// For any owner, if the type that implements IHalDevice also implements IDisposable,
	/// the owner must implicitly dispose of all object lifetimes when the owner is disposed.
	/// </summary>
	public interface IHalDevice : IDisposable
	{
		/// <summary>
		/// Definition of event that is raised when the SelectedChannelMode changes.
		/// </summary>
		event EventHandler<SelectedChannelModeChangedEventArgs> SelectedChannelModeChanged;

		/// <summary>
		/// Gets a list of types representing all possible triggers for the PrepAcq method.
		/// Most devices return all possible StartTriggerTypes managed by the driver, however
		/// it is acceptable to return fewer than what is managed by the driver, or even an
		/// empty list.
		/// </summary>
		IList<Type> SupportedStartTriggerTypes { get; }

		/// <summary>
		/// Gets a list of AnalogTriggerModes the device uses.
		/// </summary>
		IList<AnalogTriggerMode> SupportedAnalogStartTriggerModes { get; }

		/// <summary>
		/// Gets a list of DigitalTriggerModes the device uses.
		/// </summary>
		IList<DigitalTriggerMode> SupportedDigitalStartTriggerModes { get; }

		/// <summary>
		/// Gets a list of types representing all possible triggers for the PrepAcq method.
		/// Most devices return all possible StopTriggerTypes managed by the driver, however
		/// it is acceptable to return fewer than what is managed by the driver, or even an
		/// empty list.
		/// </summary>
		IList<Type> SupportedStopTriggerTypes { get; }

		/// <summary>
		/// Gets a value that indicates whether the analog trigger of this device uses fixed trigger levels.
		/// </summary>
		bool AnalogTriggerUsesFixedMode { get; }

		/// <summary>
		/// Gets a value that indicates whether the current device implements the same physical
		/// device as the specified device info object.  This method is used to determine whether
		/// a device is currently in use.
		/// </summary>
		/// <param name="deviceInfo">The IHalDeviceInfo object to compare this device to.</param>
		/// <returns>True if all fields of an IHalDeviceInfo object when <see cref="IHalDevice.DeviceInfo"/>
		/// is called implement the same physical device as the field in this instance.</returns>
		bool IsSamePhysicalDevice(IHalDeviceInfo deviceInfo);

		/// <summary>
		/// Gets a value that indicates whether the specified device implements the same physical 
		/// device as the current device.  This method is used to determine whether a device is 
		/// currently in use.
		/// </summary>
		/// <param name="device">The device to compare this device to.</param>
		/// <returns>True if all fields of an IHalDevice object when <see cref="IHalDevice.DeviceInfo"/>
		/// is called implement the same physical device as the field in this instance.</returns>
		bool IsSamePhysicalDevice(IHalDevice device);

		/// <summary>
		/// Used to populate the UI Tree.  All channel groups (AnalogIn, DigitalIn, etc) are stored here.
		/// To add a new subsystem type (of type ChannelGroupType), just add the type to this dictionary.
		/// </summary>
		IDictionary<ChannelGroupType, HalChannelGroup> ChannelGroups { get; }

		/// <summary>
		/// The object that stores the device information. This value is set by HAL plugins when they
		/// call CreateAvailableDevices.
		/// </summary>
		IHalDeviceInfo DeviceInfo { get; set; }

		/// <summary>
		/// Gets the channel modes supported by the device.  If empty, the device does not support
		/// multiple channel modes.
		/// </summary>
		IList<ChannelMode> SupportedChannelModes { get; }

		/// <summary>
		/// Gets or sets the current channel mode of the device.  This is a read/write value, however it is likely that
		/// the derived class will have to query the device to obtain the current channel mode (in the constructor, on IsEnabled,
		/// and on Dispose).  It is also likely that the device must be in a dormant state to change this property.
		/// </summary>
		ChannelMode SelectedChannelMode { get; set; }

		/// <summary>
		/// Gets BoardNum of this IHalDevice.
		/// </summary>
		Int32 BoardNum { get; }
	}
}
