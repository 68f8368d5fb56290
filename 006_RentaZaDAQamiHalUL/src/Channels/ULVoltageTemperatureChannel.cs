/*
 * Presents one analog input as a single channel that measures either voltage or temperature, by
 * holding an inner voltage channel and an inner temperature channel and forwarding each setting to
 * whichever inner channel owns it. The selected measurement type decides which inner channel
 * supplies the unit list and internal name, and which one pushes its settings to the board. The
 * data rate is kept the same on the wrapper and both inner channels: the constructors copy it
 * down, and the overridden setter passes on each change. Both inner channels are saved and
 * restored under fixed keys.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.Interop;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
    /// <summary>
    /// This class provides concrete implementation of ULVoltageTemperatureChannel that wraps a ULChannel.
    /// </summary>
    public class ULVoltageTemperatureChannel : ULAnalogInputChannel, IVoltageInChannel, ITemperatureChannel
    {
        #region Nested Classes

        /// <summary>
        /// These key strings must match between GetSerializableProperties and the deserializing
        /// constructor, or saved inner channels cannot be found on load.
        /// </summary>
        private static class SerializerKeys
        {
            public const string TempChannel = "TempChannel";
            public const string VoltageChannel = "VoltageChannel";
        }

        #endregion

        #region Member Variables

        private readonly ULTemperatureChannel _internalTempChannel;
        private readonly ULVoltageInputChannel _internalVoltageChannel;
        /// <summary>
        /// Each list ends with the enum's default value, so that value also counts as supported for
        /// either measurement type.
        /// </summary>
        private static readonly Units[] _supportedUnitsVoltage = { Units.Volts, Units.MilliVolts, Units.MicroVolts, default(Units) };
        private static Units[] _supportedUnitsTemperature = { Units.DegreesCelsius, Units.DegreesFahrenheit, Units.Kelvin, default(Units) };

        #endregion

        #region Initialization (Constructs and Destructs)

        /// <summary>
        /// This constructor initializes this instance of the ULVoltageTemperatureChannel class.
        /// </summary>
        /// <param name="channelInfo">The channel info.</param>
        /// <param name="device">The associated DAQami device</param>
        /// <param name="channelMode">The channel mode e.g. Single ended or Differential</param>
        public ULVoltageTemperatureChannel(ULChannelInfo channelInfo, ULDevice device, ChannelMode channelMode)
            : base("AI" + channelInfo.ChannelNumber, channelInfo, device)
        {
            // The inner channels get the wrapper's data rate directly, not through the wrapper's
            // setter, because that setter skips the update when the value is unchanged.
            _internalTempChannel = new ULTemperatureChannel(0, channelInfo, device);
            _internalVoltageChannel = new ULVoltageInputChannel(channelInfo, device, channelMode);
            _internalTempChannel.SelectedDataRate = SelectedDataRate;
            _internalVoltageChannel.SelectedDataRate = SelectedDataRate;
        }

        /// <summary>
        /// The temperature side is built from its own channel info, while the wrapper's name and
        /// the voltage side use channelInfo.
        /// </summary>
        public ULVoltageTemperatureChannel(ULChannelInfo channelInfo, ULChannelInfo tempChannelInfo,
            ULDevice device, ChannelMode channelMode)
            : base("AI" + channelInfo.ChannelNumber, channelInfo, device)
        {
            _internalTempChannel = new ULTemperatureChannel(0, tempChannelInfo, device);
            _internalVoltageChannel = new ULVoltageInputChannel(channelInfo, device, channelMode);
            _internalTempChannel.SelectedDataRate = SelectedDataRate;
            _internalVoltageChannel.SelectedDataRate = SelectedDataRate;
        }

        /// <summary>
        /// This constructor initializes this instance of the ULVoltageTemperatureChannel class.
        /// </summary>
        /// <param name="properties">The properties deserialized by the save file</param>
        public ULVoltageTemperatureChannel(DeserializationResult properties) : base(properties)
        {
            _internalTempChannel = properties.GetValue<ULTemperatureChannel>(SerializerKeys.TempChannel);
            _internalVoltageChannel = properties.GetValue<ULVoltageInputChannel>(SerializerKeys.VoltageChannel);

            //Handle backward compatibility with setting the data rate on the inner channels....
            if (properties.FileVersion < 3)
                SelectedDataRate = _internalTempChannel.SelectedDataRate;
            else
            {
                _internalTempChannel.SelectedDataRate = SelectedDataRate;
                _internalVoltageChannel.SelectedDataRate = SelectedDataRate;
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// This method serializes this instance of the class.
        /// </summary>
        /// <returns>The serialized properties for this instance of the class</returns>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            // The inner channels are added under keys that the base properties must not already
            // contain.
            var serializableProperties = base.GetSerializableProperties();
            serializableProperties.Add(SerializerKeys.TempChannel, _internalTempChannel);
            serializableProperties.Add(SerializerKeys.VoltageChannel, _internalVoltageChannel);
            return serializableProperties;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only the voltage side uses a channel mode; the temperature channel is not changed.
        /// </summary>
        public ChannelMode ChannelMode
        {
            get { return _internalVoltageChannel.ChannelMode; }
            set { _internalVoltageChannel.ChannelMode = value; } 
        }

        public override IList<MeasurementType> SupportedMeasurementTypes
        {
            get
            {
                // A new list is built on each read, so callers who change it do not affect this
                // channel.
                return new List<MeasurementType>()
                       {
                           MeasurementType.Voltage,
                           MeasurementType.Temperature
                       };
            }
        }

        public IList<ThermocoupleType> SupportedTCTypes
        {
            get { return _internalTempChannel.SupportedTCTypes; }
        }

        public ThermocoupleType SelectedTCType
        {
            get { return _internalTempChannel.SelectedTCType; }
            set { _internalTempChannel.SelectedTCType = value; }
        }

        public TempSensorType SelectedTempSensorType
        {
            get { return _internalTempChannel.SelectedTempSensorType; }
            set { _internalTempChannel.SelectedTempSensorType = value; }
        }
        
        public IList<TempSensorType> SupportedTempSensorTypes
        {
            get { return _internalTempChannel.SupportedTempSensorTypes; }
        }

        public IList<Range> SupportedRanges
        {
            get { return _internalVoltageChannel.SupportedRanges; }
        }

        public Range SelectedRange
        {
            get { return _internalVoltageChannel.SelectedRange; }
            set { _internalVoltageChannel.SelectedRange = value; }
        }

        public override IList<Units> SupportedUnits
        {
            get
            {
                // Any measurement type other than Voltage gets the temperature units.
                if (SelectedMeasurementType == MeasurementType.Voltage)
                    return _supportedUnitsVoltage;
                else
                    return _supportedUnitsTemperature;
            }
        }

        #endregion

        public override void UpdateHardwareSettings()
        {
            // When the device caps say temperature and voltage channels are shared, nothing is
            // written to the board here.
            if (!Device.Caps.Ai.TemperatureAndVoltageChannelsShared)
            {
                if (SelectedMeasurementType == MeasurementType.Voltage)
                {
                    //The TEMP_CHANNEL config setting tells whether this channel is temp or 
                    // voltage.
                    UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, Device.BoardNum,
                        ChannelNumber, 355, 0);

                    // The board config is written before the inner voltage channel applies its own
                    // settings.
                    _internalVoltageChannel.UpdateHardwareSettings();
                }
                else if (SelectedMeasurementType == MeasurementType.Temperature)
                {
                    // Same config item as the voltage branch, with a different value that marks
                    // the channel as temperature.
                    UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, Device.BoardNum,
                        ChannelNumber, 355,
                        300);

                    // Only the inner channel that matches the measurement type sends its settings;
                    // the other keeps its values but is not applied. A type that is neither
                    // voltage nor temperature writes nothing.
                    _internalTempChannel.UpdateHardwareSettings();
                }
            }
        }

        public override string InternalName
        {
            get { 
                string name;

                // Temperature uses the temperature channel's name; every other measurement type
                // uses the voltage channel's name.
                if (SelectedMeasurementType == MeasurementType.Temperature)
                    name = _internalTempChannel.InternalName;
                else
                    name = _internalVoltageChannel.InternalName;

                return name;
            }
        }

        public override double SelectedDataRate
        {
            get { return base.SelectedDataRate; }
            set
            {
                // Skipping an unchanged value avoids repeating work on the base and inner
                // channels.
                if (base.SelectedDataRate != value)
                {
                    base.SelectedDataRate = value;
                    // The inner fields stay null until the constructor body assigns them, so these
                    // checks let the setter run before then without failing.
                    if (_internalTempChannel != null)
                        _internalTempChannel.SelectedDataRate = value;

                    if (_internalVoltageChannel != null)
                        _internalVoltageChannel.SelectedDataRate = value;
                }
            }
        }
    }
}
