using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using MelvaVik;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
	public class ULAiChannelGroup : ULChannelGroup
	{
		#region Fields
		private ScanRateLimitsCalculator _scanRateCalculator;
		#endregion

		#region Constructors
		/// <summary>
		/// A new analog input channel group that will contain the specified channels.
		/// </summary>
		/// <param name="channels">The channels that will comprise the group</param>
		/// <param name="device">The device that will produce input from the channels in this group</param>
		public ULAiChannelGroup(IList<IHalChannel> channels, ULDevice device)
			: base(ChannelGroupType.AnalogIn, channels, device)
        {
			RequestedInputScanRate = 1000;
		}

		/// <summary>
		/// Initialize a new instance of the ULAiChannelGroup class from persisted properties
		/// </summary>
		/// <param name="properties">The persisted properties</param>
		public ULAiChannelGroup(DeserializationResult properties)
			: base(properties)
		{
		}
		#endregion

		#region Device
		/// <summary>
		/// Get or set the device that will produce input from the channels in this AI group.
		/// </summary>
		public override ULDevice Device
		{
			get { return base.Device; }
			protected set
			{
				base.Device = value;

				if (this._scanRateCalculator != null)
				{
					this._scanRateCalculator.LimitsChanged -= OnScanRateCalculatorLimitsChanged;
				}
				// Any earlier calculator is unhooked before being replaced, so limit changes from
				// a previous device no longer reach this group.
				this._scanRateCalculator = CreateScanRateCalculator(value);

				if (this._scanRateCalculator != null)
				{
					// Limits are pushed at once because the new calculator only raises
					// LimitsChanged on later changes; a null device leaves the previous limits in
					// place.
					base.SetInputScanRateLimits(
						this._scanRateCalculator.MinScanRate,
						this._scanRateCalculator.MaxScanRate,
						this._scanRateCalculator.MinSWPacedScanRate,
						this._scanRateCalculator.MaxSWPacedScanRate,
						this._scanRateCalculator.MinHWPacedScanRate,
						this._scanRateCalculator.MaxHWPacedScanRate);
					this._scanRateCalculator.LimitsChanged += OnScanRateCalculatorLimitsChanged;
               }
			}
		}
		#endregion

        public void ResetChannels(IEnumerable<IHalChannel> channels)
        {
            ResetChannelsInternal(channels);
        }

		#region Event Handlers
		private void OnScanRateCalculatorLimitsChanged(object sender, EventArgs e)
		{
			SetInputScanRateLimits(
				this._scanRateCalculator.MinScanRate,
				this._scanRateCalculator.MaxScanRate,
				this._scanRateCalculator.MinSWPacedScanRate,
				this._scanRateCalculator.MaxSWPacedScanRate,
				this._scanRateCalculator.MinHWPacedScanRate,
				this._scanRateCalculator.MaxHWPacedScanRate);
      }
		#endregion

		#region Scan Rates
		/// <summary>
		/// Picks the limits calculator by product id; returns null when no device is set.
		/// </summary>
		private ScanRateLimitsCalculator CreateScanRateCalculator(ULDevice device)
		{
			if (device != null)
			{
				DeviceCaps deviceCaps = device.Caps;

				// This strange creation of scan rate calculators is due to the 1616FS not quite meeting the
				// requirements of the basic scan rate limits calculator:
				// - For 1616FS, the minimum scan rate is supposed to be 0.001
				// - For 1616FS, the maximum scan rate depends on how many channels are in the group
				if (deviceCaps.ProductId == (uint)Enums.ProductId.USB_1616FS ||
					deviceCaps.ProductId == (uint)Enums.ProductId.USB_1616FS_USB)
				{
					return new Usb1616FSScanRateCalculator(this, deviceCaps);
				}
				else if (IsDataRateBasedDevice(deviceCaps.ProductId))
				{
					// for data rate devices maxscan rate is based on the available data transfer rate.
					return new DataRateAiScanRateLimitsCalculator(this, deviceCaps);
				}
				else
				{
					return new BasicAiScanRateLimitsCalculator(this, deviceCaps);
				}
			}
			else
			{
				return null;
			}
		}

		private bool IsDataRateBasedDevice(uint pid)
		{
			return ((pid == 253u) ||
					(pid == 254u) ||
					(pid == 208u) ||
					(pid == 209u) ||
					(pid == 210u));
		}
		#endregion
	}

    /// <summary>
    /// Scan-rate limits for product ids 129 and 212, where the maximum rate depends on the span of
    /// active channels and the minimum is fixed at 0.001.
    /// </summary>
    public class Usb1616FSScanRateCalculator : ScanRateLimitsCalculator
	{
		private const double MIN_SCAN_RATE = 0.001;
		/// <summary>
		/// Indexed by span minus one, so the table covers spans of 1 to 16; a span above 16 would
		/// index past the end.
		/// </summary>
		private readonly static double[] _scanRateLookup = { 50000, 50000, 36000, 30000, 25000, 22000, 19000, 17000,
															 15000, 14000, 12500, 12000, 11250, 10500, 10000,  9500 };

		#region Fields
		private ULAiChannelGroup _channelGroup;
		private DeviceCaps _caps;
		#endregion

		public Usb1616FSScanRateCalculator(ULAiChannelGroup channelGroup, DeviceCaps caps)
		{
			_caps = caps;
			_channelGroup = channelGroup;
			// Only channels present at construction are subscribed; channels added later do not
			// trigger a limit update.
			foreach(var channel in channelGroup)
			{
				channel.IsActiveChanged += OnChannelIsActiveChanged;
			}
			// Runs once here so the limits are valid before any channel changes state.
			UpdateLimits();
		}

		#region Event Handlers
		private void OnChannelIsActiveChanged(object sender, IsActiveChangedEventArgs e)
		{
			UpdateLimits();
		}
		#endregion

		private void UpdateLimits()
		{
			double maxScanRate = this.GetMaxScanRate();
			// The overall maximum and the hardware-paced maximum share the span-based value, while
			// the software-paced maximum comes from the device caps.
			UpdateLimits(
				MIN_SCAN_RATE,
				maxScanRate,
				MIN_SCAN_RATE,
				_caps.Ai.MaxSoftwarePacedScanRate,
				_caps.Ai.MinHardwarePacedScanRate,
				maxScanRate);
		}

		#region Channel Count
		public double GetMaxScanRate()
		{
			int channelCount = GetContiguousActiveChannelCount();
			// With no active channels the single-channel rate is used, so the limit never drops to
			// zero.
			return channelCount > 0
				? _scanRateLookup[channelCount - 1]
				: _scanRateLookup[0];
		}

		/// <summary>
		/// Counts the span from lowest to highest active channel number, not the number of active
		/// channels; active channels 2 and 5 give 4.
		/// </summary>
		private int GetContiguousActiveChannelCount()
		{
			var channelNumbers = new List<int>();
			foreach (var channel in _channelGroup)
			{
				if (channel.IsActive)
				{
					channelNumbers.Add(channel.ChannelNumber);
				}
			}
			if (channelNumbers.Count < 1)
			{
				return 0;
			}
			else
			{
				return (channelNumbers.Max() - channelNumbers.Min() + 1);
			}
		}
		#endregion
	}
}
