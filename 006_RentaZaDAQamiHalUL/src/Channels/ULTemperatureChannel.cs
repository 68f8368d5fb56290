/*
 * Represents an analog input channel that measures temperature and sends its sensor and
 * thermocouple settings to a board through UlApi. The first constructor picks defaults from the
 * supported lists, while the deserialization constructor restores saved selections instead.
 * Assigning Device rebuilds the supported sensor-type list from the device's product id.
 * UpdateHardwareSettings later writes the selected thermocouple type and data rate, addressing
 * thermocouple config by the channel's position relative to _firstTcChannel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.Interop;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.Channels
{
    public class ULTemperatureChannel : ULAnalogInputChannel, ITemperatureChannel
    {
        /// <summary>
        /// Channel number of the board's first thermocouple input, subtracted from ChannelNumber
        /// for the thermocouple and sensor-type config items. For example, with a first
        /// thermocouple channel of 4, AI6 is configured as index 2.
        /// </summary>
        private int _firstTcChannel;
        /// <summary>
        /// Filled when Device is set to a new non-null device, or by deserialization. It stays null
        /// until then, which leaves the sensor-type default below unset.
        /// </summary>
        private IList<TempSensorType> _supportedTempSensorTypes;
        private static readonly IList<ThermocoupleType> _supportedTcTypes
            = new List<ThermocoupleType>
        {
            ThermocoupleType.K, ThermocoupleType.E, ThermocoupleType.J, ThermocoupleType.T, ThermocoupleType.R,
            ThermocoupleType.S, ThermocoupleType.B, ThermocoupleType.N
        };
        private static readonly IList<MeasurementType> _supportedMeasurementTypes
            = new MeasurementType[]
            {
                    MeasurementType.Temperature
            };
        /// <summary>
        /// Celsius, Fahrenheit and Kelvin, plus the enum's default value as a fourth entry.
        /// </summary>
        private static Hal.Enums.Units[] _supportedUnits = { Hal.Enums.Units.DegreesCelsius, Hal.Enums.Units.DegreesFahrenheit, Hal.Enums.Units.Kelvin, default(Hal.Enums.Units) };

        /// <summary>
        /// Used in device initialization only
        /// </summary>
        public ULTemperatureChannel(int firstTcChannel, ULChannelInfo channelInfo, ULDevice device)
            : base("AI" + channelInfo.ChannelNumber, channelInfo, device)
        {
            _firstTcChannel = firstTcChannel;

            // The static list holds K, so K is chosen; the first-entry fallback applies only to a
            // list without K.
            if (SupportedTCTypes != null && SupportedTCTypes.Count > 0)
            {
                if (SupportedTCTypes.Contains(ThermocoupleType.K))
                {
                    SelectedTCType = ThermocoupleType.K;
                }
                else
                {
                    SelectedTCType = SupportedTCTypes[0];
                }
            }
            SelectedMeasurementType = MeasurementType.Temperature;
            // Prefers Thermocouple when the device offers it, otherwise the first listed type.
            if (SupportedTempSensorTypes != null && SupportedTempSensorTypes.Count > 0)
            {
                if (SupportedTempSensorTypes.Contains(TempSensorType.Thermocouple))
                {
                    SelectedTempSensorType = TempSensorType.Thermocouple;
                }
                else
                {
                    SelectedTempSensorType = SupportedTempSensorTypes[0];
                }
            }
        }

        /// <summary>
        /// Deserialization constructor ONLY!
        /// </summary>
        public ULTemperatureChannel(DeserializationResult properties)
            : base(properties)
        {
            // Restores the saved selections directly, so the defaults chosen by the other
            // constructor are not applied here.
            SelectedTCType = properties.GetValue<ThermocoupleType>(SerializerKeys.SelectedTcType);
            _supportedTempSensorTypes = properties.GetValue<IList<TempSensorType>>(SerializerKeys.SupportedTempSensorTypes);
            SelectedTempSensorType = properties.GetValue<TempSensorType>(SerializerKeys.SelectedTempSensorType);
        }

        /// <summary>
        /// Reads back the thermocouple type stored on the board for this channel, using the same
        /// relative index and caps-provided offset that UpdateHardwareSettings writes with. It then
        /// converts UL's enum to the HAL ThermocoupleType.
        /// </summary>
        private ThermocoupleType GetSelectedTCTypeFromDevice(int boardNum, DeviceCaps caps)
        {
            UlApi.EnumThermocoupleTypes ulTcType = UlApi.GetConfigEnum<UlApi.EnumThermocoupleTypes>(
                            UlApi.InfoType.BOARDINFO, boardNum,
                            ChannelNumber-_firstTcChannel,
                            UlApi.ConfigItem.BITCCHANTYPE,
                            caps.Ai.TcTypeOffset);
            return ULTypeConverter.ConvertFromULTcType(ulTcType);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            // Saved under the keys the deserialization constructor reads. The base class adds its
            // entries first, and Add throws on a duplicate key, so these keys must not clash with
            // the base entries.
            props.Add(SerializerKeys.SupportedTempSensorTypes, _supportedTempSensorTypes);
            props.Add(SerializerKeys.SelectedTempSensorType, SelectedTempSensorType);
            props.Add(SerializerKeys.SupportedTcTypes, SupportedTCTypes);
            props.Add(SerializerKeys.SelectedTcType, SelectedTCType);

            return props;
        }

        private static class SerializerKeys
        {
            public const string SelectedTempSensorType = "SelectedTempSensorType";
            public const string SupportedTempSensorTypes = "SupportedTempSensorTypes";
            public const string SupportedTcTypes = "SupportedTcTypes";
            public const string SelectedTcType = "SelectedTcType";
        }

        /// <summary>
        /// Writes this channel's selections to the board. In temperature mode, only a thermocouple
        /// sensor triggers a write; other sensor types send nothing here. Any other measurement
        /// type sets the sensor type to VOLTAGE.
        /// </summary>
        public override void UpdateHardwareSettings()
        {
            var dev = Device;

            if (SelectedMeasurementType == MeasurementType.Temperature)
            {
                if (SelectedTempSensorType == TempSensorType.Thermocouple)
                {
                    UlApi.SetConfigEnum<UlApi.EnumThermocoupleTypes>(UlApi.InfoType.BOARDINFO, dev.BoardNum,
                                    ChannelNumber - _firstTcChannel,
                                    UlApi.ConfigItem.BITCCHANTYPE,
                                    ULTypeConverter.ConvertToULTcType(SelectedTCType),
                        dev.Caps.Ai.TcTypeOffset);
                }
                // voltage mode doesn't need explicit config since it's 0 and is the default anyway
            }
            else
            {
                UlApi.SetConfigEnum<UlApi.TempSensorType>(UlApi.InfoType.BOARDINFO, dev.BoardNum,
                                    ChannelNumber-_firstTcChannel,
                                    UlApi.ConfigItem.BITEMPSENSORTYPE,
                                    UlApi.TempSensorType.VOLTAGE);
            }
            // Devices whose caps list no data rates skip this step. Unlike the thermocouple items,
            // the data rate is addressed by the absolute ChannelNumber, not the relative index.
            if (dev.Caps.Ai.SupportedDataRates.Count > 0)
            {
                UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, dev.BoardNum, ChannelNumber,
                                   UlApi.ConfigItem.BIADDATARATE,
                                   (int)SelectedDataRate);
            }
        }

        #region ITemperatureChannel implementation

        public override IList<MeasurementType> SupportedMeasurementTypes
        {
            get { return _supportedMeasurementTypes; }
        }

        public IList<TempSensorType> SupportedTempSensorTypes
        {
            get { return _supportedTempSensorTypes; }
        }

        public TempSensorType SelectedTempSensorType { get; set; }

        public IList<ThermocoupleType> SupportedTCTypes { get { return _supportedTcTypes; } }

        public ThermocoupleType SelectedTCType { get; set; }

        /// <summary>
        /// Product ids 141 and 188 get four sensor types, and every other product gets Thermocouple
        /// alone. Each call returns a new list.
        /// </summary>
        private static IList<TempSensorType> GetSupportedTempSensorTypes(ULDevice device)
        {
            uint pid = device.ULDeviceInfo.ProductId;
            if (pid == 141u || pid == 188u)
            {
                return new List<TempSensorType>()
                {
                    TempSensorType.RTD,
                    TempSensorType.Thermistor,
                    TempSensorType.Semiconductor,
                    TempSensorType.Thermocouple
                };
            }
            else
            {
                return new List<TempSensorType>()
                {
                    TempSensorType.Thermocouple
                };
            }
        }

        public override ULDevice Device
        {
            get
            {
                return base.Device;
            }
            protected set
            {
                // Reassigning the same device does nothing, so the sensor list is not rebuilt.
                // Setting null clears the base device but keeps the previous sensor list.
                if (!ReferenceEquals(Device, value))
                {
                    base.Device = value;

                    if (value != null)
                    {
                        _supportedTempSensorTypes = GetSupportedTempSensorTypes(value);
                    }
                }
            }
        }

        public override IList<Hal.Enums.Units> SupportedUnits
        {
            get { return _supportedUnits; }
        }

        #endregion
    }
}
