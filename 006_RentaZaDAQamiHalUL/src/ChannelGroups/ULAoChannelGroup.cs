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
	/// Represents a group of analog output channels
	/// </summary>
	public class ULAoChannelGroup : ULChannelGroup
	{
		#region Fields
		private bool _suppressMaxOutputRateSettings = false;
		#endregion

		#region Constructors
		/// <summary>
		/// A new analog output channel group that will contain the specified channels.
		/// </summary>
		/// <param name="channels">The channels that will comprise the group</param>
		/// <param name="device">The device that will produce output from the channels in this AO group</param>
		public ULAoChannelGroup(IList<IHalChannel> channels, ULDevice device)
			: base(ChannelGroupType.AnalogOut, channels, device)
		{
			// Limits are recomputed whenever a channel is switched on or off, because the
			// per-channel rate depends on how many are active.
			foreach (var ch in this)
			{
				ch.IsActiveChanged += OnChannelIsActiveChanged;
			}
		}

		/// <summary>
		/// Initialize a new instance of the ULAoChannelGroup class from persisted properties
		/// </summary>
		/// <param name="properties">The persisted properties</param>
		public ULAoChannelGroup(DeserializationResult properties)
			: base(properties)
		{
			foreach (var ch in this)
			{
				ch.IsActiveChanged += OnChannelIsActiveChanged;
			}
		}
		#endregion

		#region Device
		/// <summary>
		/// Get or set the device that will produce output from the channels in this AO group.
		/// </summary>
		public override ULDevice Device
		{
			get { return base.Device; }
			protected set
			{
				// Recomputes only when the device really changes, avoiding repeated writes to each
				// channel's maximum output rate.
				if (base.Device != value)
				{
					base.Device = value;
					UpdateScanRateLimits();
				}
			}
		}
		#endregion

		#region Event Handlers
		private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
		{
			UpdateScanRateLimits();
		}
		#endregion

		#region Internal
		/// <summary>
		/// While set, channel maximum output rates are left untouched; clearing it recomputes them
		/// straight away.
		/// </summary>
		internal bool SuppressMaxOutputRateSettings
		{
			get { return _suppressMaxOutputRateSettings; }
			set
			{
				if (_suppressMaxOutputRateSettings != value)
				{
					_suppressMaxOutputRateSettings = value;
					if (!value)
					{
						UpdateScanRateLimits();
					}
				}
			}
		}
		#endregion

		private void UpdateScanRateLimits()
		{
			var device = Device;
			if (device != null)
			{
				AoCapsSubsystem aoCaps = device.Caps.Ao;

				// The software-paced rate is shared among active channels, e.g. 1000 across 4
				// channels gives 250. With no active channels this divides by zero; in double
				// arithmetic that gives infinity rather than an exception.
				double maxSoftwarePacedScanRate = (aoCaps.MaxSoftwarePacedScanRate / this.Count(channel => channel.IsActive));
				// With a pacer, the higher of the shared software rate and the device's
				// hardware-paced rate is used.
				double maxHardwarePacedScanRate = aoCaps.IsPacerSupported
					? Math.Max(maxSoftwarePacedScanRate, aoCaps.MaxHardwarePacedScanRate)
					: maxSoftwarePacedScanRate;

				if (!SuppressMaxOutputRateSettings)
				{
					foreach (IHalOutputChannel channel in this)
					{
						channel.MaxOutputScanRate = maxHardwarePacedScanRate;
					}
				}

				// Group limits are updated even when channel updates are suppressed.
				SetOutputScanRateLimits(
					device.Caps.Ao.MinSoftwarePacedScanRate,
					maxHardwarePacedScanRate);
			}
		}

		private int GetContiguousActiveChannelCount()
		{
			var activeChannels = this.Where(channel => channel.IsActive);
			if (!activeChannels.Any())
				return 0;

			var maxChannelNumber = activeChannels.Max(channel => channel.ChannelNumber);
			var minChannelNumber = activeChannels.Min(channel => channel.ChannelNumber);
			return maxChannelNumber - minChannelNumber + 1;
		}
	}
}
