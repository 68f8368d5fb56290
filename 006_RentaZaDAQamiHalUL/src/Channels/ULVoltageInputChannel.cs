using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL;
using MelvaVik;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL.Exceptions;

namespace RentaZa.DAQami.Hal.UL.Channels
{
    public class ULVoltageInputChannel : ULAnalogInputChannel, RentaZa.DAQami.Hal.Channels.IVoltageInChannel
    {
        #region Ctors
        public ULVoltageInputChannel(ULChannelInfo channelInfo, ULDevice device, ChannelMode channelMode)
            : base("AI" + channelInfo.ChannelNumber, channelInfo, device)
        {
            ChannelMode = channelMode;
            // The first supported range becomes the initial selection; with no supported ranges
            // SelectedRange stays at the default for Range.
            SelectedRange = _supportedRanges.FirstOrDefault();
        }

        public ULVoltageInputChannel(DeserializationResult properties)
            : base(properties)
        {
            SelectedRange = properties.GetValue<Range>(SerializerKeys.SelectedRange);
            // Files older than version 3.1 carry no channel mode, so ChannelMode keeps its default
            // when loading them.
            if (properties.FileVersion >= 3.1)
                ChannelMode = properties.TryGetValue<ChannelMode>(SerializerKeys.ChannelMode);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var properties = base.GetSerializableProperties();
            // Both keys are written unconditionally, so loading only needs to guard ChannelMode by
            // file version.
            properties.Add(SerializerKeys.SelectedRange, SelectedRange);
            properties.Add(SerializerKeys.ChannelMode, ChannelMode);
            return properties;
        }
        #endregion Ctors

        #region Private Static Members

        static class SerializerKeys
        {
            public const string SupportedRanges = "SupportedRanges";
            public const string SelectedRange = "SelectedRange";
            public const string ChannelMode = "ChannelMode";
        }
        #endregion

        #region Overrides
        public override IList<MeasurementType> SupportedMeasurementTypes { get { return new MeasurementType[] { MeasurementType.Voltage }; } }
        #endregion

        #region Private Helpers

        private IList<Range> _supportedRanges;
        /// <summary>
        /// default(Units) is listed alongside the named units, so the default value counts as
        /// supported.
        /// </summary>
        private static readonly Units[] _supportedUnits = { Units.Volts, Units.MilliVolts, Units.MicroVolts, default(Units) };

        private const int DataRateConfigItem = UlApi.ConfigItem.BIADDATARATE;
        private const int AdRangeConfigItem = UlApi.ConfigItem.BIRANGE;

        #endregion

        #region IVoltageInChannel Members
        public Range SelectedRange { get; set; }
        public IList<Range> SupportedRanges => _supportedRanges;
        public ChannelMode ChannelMode { get; set; }
        /// <summary>
        /// Replaces this channel's supported ranges with the given range and selects it, so that
        /// this range applies when the ranges are configured rather than InstaCal's pre-configured range.
        /// </summary>
        public void SetInstaCalSelectedRange(Range range)
        {
            // Dropping every other range keeps SupportedRanges and SelectedRange consistent, with
            // exactly one choice.
            _supportedRanges = new List<Range> { range };
            SelectedRange = range;
        }
        /// <summary>
        /// Call this during HAL init to ensure SupportedRanges reflects the range configured in
        /// InstaCal and SelectedRange is set to that range.
        ///
        /// NOTE: This method does not call UpdateHardwareSettings() to sync the range to the device,
        /// so no need to worry about throwing InstaCal errors during HAL init.
        /// 
        /// Do not use if differential and single-ended pins are different (usb-1608HS)
        /// </summary>
        public void UpdateRangeToMatchInstaCal(ULDevice device)
        {
            // Devices whose range is not fixed in InstaCal keep their full supported range list
            // untouched.
            if (device.Caps.Ai.IsRangeConfiguredInInstaCal)
            {
                Range deviceRange = GetDeviceRange(device);
                _supportedRanges = new List<Range> { deviceRange };
                SelectedRange = deviceRange;
            }
        }
        #endregion IVoltageInChannel Members

        #region DaqChannel Members
        public override void UpdateHardwareSettings()
        {
            // The range read back from the board must match the selection; a mismatch means the
            // InstaCal setup changed since init, and no settings are written.
            if (Device.Caps.Ai.IsRangeConfiguredInInstaCal && !GetDeviceRange(Device).Equals(SelectedRange))
                throw new InstaCalRangeChangedException(Device.BoardNum);
            // The mode is written only to channels below half the Ai group count unless the board
            // has dedicated differential pins; for 16 channels, channels 0 to 7 are written.
            if (Device.Caps.Ai.SupportsIndividualChannelModeConfig)
            {
                // Ignore differential/single-ended config if this is a differential channel
                // (All differential channels are configured as differential)
                if (Device.Caps.Ai.DedicatedDifferentialPins || ChannelNumber < Device.ChannelGroups[ChannelGroupType.AnalogIn].Count / 2)
                    UlApi.AChanInputMode(Device.BoardNum, ChannelNumber, ULTypeConverter.ConvertToULChannelMode(ChannelMode));
            }
            // If SupportedDataRates.Count == 0, we have a specialized ULDevice like a DaqBoard
            // with no configurable datarate
            if(Device.Caps.Ai.SupportedDataRates.Count > 0)
                UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, Device.BoardNum, ChannelNumber,
                    DataRateConfigItem, (int)SelectedDataRate);
        }


        /// <summary>
        /// Reads the board's A/D range config item for this channel number and converts it into a
        /// Range.
        /// </summary>
        private Range GetDeviceRange(ULDevice device)
        {
            UlApi.EnumADRanges range = UlApi.GetConfigEnum<UlApi.EnumADRanges>(
                UlApi.InfoType.BOARDINFO, device.BoardNum, ChannelNumber,
                AdRangeConfigItem);
            return ULTypeConverter.ConvertFromULRange(range);
        }

        public override IList<Units> SupportedUnits { get { return _supportedUnits; } }
        public override ULDevice Device
        {
            get { return base.Device; }
            protected set 
            {
                // Setting the same device again leaves the supported ranges as they are.
                if(Device != value)
                {
                    base.Device = value;
                    if (value != null)
                    {
                        if (value.Caps.Ai.IsRangeConfiguredInInstaCal)
                        {
                            // With the range fixed in InstaCal, the current selection is the only
                            // allowed range, so it must already be set before the device is
                            // assigned.
                            _supportedRanges = new List<Range> { SelectedRange };
                        }
                        else
                        {
                            // Ranges depend on the channel number and the device's selected
                            // channel mode, so a mode change needs the device reassigned or the
                            // ranges refreshed.
                            _supportedRanges = value.Caps.Ai.GetSupportedRanges(ChannelNumber, value.SelectedChannelMode);
                        }
                    }
                }
            }
        }
        #endregion //DaqChannel Members
    }
}
