/*
 * Base for input channels that convert raw readings into the selected units and publish them
 * through NewDataAvailable. AddData optionally rescales the buffer in place through DoScaleValues
 * and ScaleValue, then raises the event with the group and device attached. The internal name
 * comes from the channel info or from serialized data, and it is saved alongside the base
 * properties.
 */
using System;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;

namespace RentaZa.DAQami.Hal.UL.Channels
{
    public abstract class ULInputChannel : ULChannel, IULChannel, IHalInputChannel
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<NewDataAvailableEventArgs> NewDataAvailable = delegate { };

        public ULInputChannel(string name, ULChannelInfo channelInfo, ULDevice device)
            : base(name, channelInfo.ChannelNumber, device)
        {
            InternalName = channelInfo.Name;
        }

        protected ULInputChannel(DeserializationResult properties)
            : base(properties)
        {
            InternalName = properties.GetValue<string>(SerializerKeys.InternalName);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> dic = base.GetSerializableProperties();

            dic.Add(SerializerKeys.InternalName, InternalName);

            return dic;
        }

        public virtual string InternalName { get; private set; }

        public void AddData(int startIndex, IList<double> data, IHalChannelGroup channelGroup)
        {
            // Convenience overload that passes no timestamps.
            AddData(startIndex, data, null, channelGroup);
        }

        public virtual void AddData(int startIndex, IList<double> data, IList<double> timeStamps, IHalChannelGroup channelGroup)
        {
            // Scaling writes back into the caller's list, so the caller sees converted values
            // after this returns, and the event carries that same list.
            if (DoScaleValues)
            {
                for (int i = 0; i < data.Count; i++)
                {
                    data[i] = ScaleValue(data[i]);
                }
            }

            FireNewDataAvailableEvent(startIndex, data, timeStamps, channelGroup);
        }

        protected virtual bool DoScaleValues
        {
            get
            {
                // Units not listed here, such as Volts or DegreesCelsius, pass through unscaled.
                // Custom units scale only when slope and intercept differ from the identity values
                // 1 and 0.
                switch (SelectedUnits)
                {
                    case Units.DegreesFahrenheit:
                    case Units.Kelvin:
                    case Units.MilliVolts:
                    case Units.MicroVolts:
                    case Units.KiloHertz:
                    case Units.MilliAmps:
                        return true;

                    case Units.Custom:
                        return (CustomSlope != 1.0 || CustomIntercept != 0.0);

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Treats the raw value as Celsius, volts, hertz or amps. For example, 25 becomes 77 in
        /// Fahrenheit or 298.15 in Kelvin, 0.5 V becomes 500 mV, and 2500 Hz becomes 2.5 kHz.
        /// </summary>
        protected virtual double ScaleValue(double value)
        {
            switch (SelectedUnits)
            {
                case Units.DegreesFahrenheit:
                    // The temperature sentinel values are passed through unchanged so they stay
                    // recognizable after conversion.
                    return IsTempChannelErrorValue(value) ? value : (value * 1.8) + 32;

                case Units.Kelvin:
                    return IsTempChannelErrorValue(value) ? value : value + 273.15;

                case Units.MilliVolts:
                    return value * 1000;

                case Units.MicroVolts:
                    return value * 1000000;

                case Units.KiloHertz:
                    return value / 1000;

                case Units.MilliAmps:
                    return value * 1000;

                case Units.Custom:
                    return (value * CustomSlope) + CustomIntercept;

                default:
                    return value;
            }
        }

        private bool IsTempChannelErrorValue(double value)
        {
            // Exact comparisons match only these four sentinel readings; any other value is
            // converted.
            return value == -9999 ||
                   value == -7777 ||
                   value == -6666 ||
                   value == -1111;
        }

        protected void FireNewDataAvailableEvent(int startIndex, IList<double> data, IList<double> timeStamps, IHalChannelGroup channelGroup)
        {
            NewDataAvailable(this, new NewDataAvailableEventArgs(startIndex, data, timeStamps, channelGroup, Device));
        }

        #region Serializer

        private static class SerializerKeys
        {
            public const string InternalName = "InternalName";
        }

        #endregion
    }
}
