using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using MelvaVik;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
	/// <summary>
	/// ULCiChannelGroup represents a group of CI channels
	/// </summary>
	public class ULCiChannelGroup : ULChannelGroup
	{
		#region Constants
		/// <summary>
		/// The default scan rate
		/// </summary>
		private const int DEFAULT_SCAN_RATE = 10;
		#endregion

		#region Constructors
		/// <summary>
		/// A new counter input channel group that will contain the specified channels.
		/// </summary>
		/// <param name="channels">The channels that will comprise the group</param>
		/// <param name="device">The device that will produce input from the channels in this CI group</param>
		public ULCiChannelGroup(IList<IHalChannel> channels, ULDevice device)
			: base(ChannelGroupType.CounterIn, channels, device)
		{
			// This constructor needs a non-null device, because its caps are read here.
			DeviceCaps deviceCaps = device.Caps;
			foreach (var ch in this)
			{
				ch.IsActiveChanged += this.OnChannelIsActiveChanged;
			}
			// Set after the handlers are attached, so the group starts at the 10 Hz default.
			RequestedInputScanRate = DEFAULT_SCAN_RATE;
		}

		/// <summary>
		/// Initialize a new instance of the ULCiChannelGroup class from persisted properties
		/// </summary>
		/// <param name="properties">The persisted properties</param>
		public ULCiChannelGroup(DeserializationResult properties)
			: base(properties)
		{
			foreach (var ch in this)
			{
				ch.IsActiveChanged += this.OnChannelIsActiveChanged;
			}
		}
		#endregion

		#region Event Handlers
		private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
		{
			UpdateScanRateLimits();
		}
		#endregion

		/// <summary>
		/// Get or set the device that will produce input from the channels in this CI group.
		/// </summary>
		public override ULDevice Device
		{
			get { return base.Device; }
			protected set
			{
				if (base.Device != value)
				{
					base.Device = value;
					UpdateScanRateLimits();
				}
			}
		}

		private void UpdateScanRateLimits()
		{
			var device = Device;
			if (device != null)
			{
				CiCapsSubsystem ciCaps = device.Caps.Ci;
				int activeChannelCount = this.Count(channel => channel.IsActive);

				double maxHWPacedScanRate;
				// Only for the USB_CTR04 and USB_CTR08 is the hardware-paced rate shared among active
				// channels; other devices keep the full caps value.
				if (device.DeviceInfo.ProductId == (uint)Enums.ProductId.USB_CTR04 ||
					device.DeviceInfo.ProductId == (uint)Enums.ProductId.USB_CTR08)
				{
					// Math.Max(1, count) avoids dividing by zero when no channel is active, so the
					// full rate applies.
					maxHWPacedScanRate = ciCaps.MaxHardwarePacedScanRate / Math.Max(1, activeChannelCount);
				}
				else
				{
					maxHWPacedScanRate = ciCaps.MaxHardwarePacedScanRate;
				}
				double maxSWPacedScanRate = ciCaps.MaxSoftwarePacedScanRate / Math.Max(1, activeChannelCount);
				// Without a pacer, the overall maximum falls back to the shared software-paced
				// rate.
				double maxScanRate = ciCaps.IsPacerSupported ? Math.Max(maxHWPacedScanRate, maxSWPacedScanRate) : maxSWPacedScanRate;

				base.SetInputScanRateLimits(
					ciCaps.MinSoftwarePacedScanRate,
					maxScanRate,
					ciCaps.MinSoftwarePacedScanRate,
					maxSWPacedScanRate,
					ciCaps.MinHardwarePacedScanRate,
					maxHWPacedScanRate);
			}
		}

		/// <summary>
		/// Gets a value indicating whether gated is supported
		/// </summary>
		public bool SupportsGating
		{
			// This and the two properties below throw if no device is set.
			get { return this.Device.Caps.Ci.SupportsGating; }
		}

		/// <summary>
		/// Gets a value indicating whether the device is a composite scan counter
		/// </summary>
		public bool IsCompositeScanCounter
		{
			get { return this.Device.Caps.Ci.IsCompositeScanCounter; }
		}

		/// <summary>
		/// Gets the maximum counter value
		/// </summary>
		public UInt64 MaxCounterValue
		{
			get { return this.Device.Caps.Ci.MaxCounterValue; }
		}
	}
}
