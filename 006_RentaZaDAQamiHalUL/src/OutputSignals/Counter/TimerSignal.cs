/*
 * Holds the frequency and duty-cycle settings for a counter timer output. Whenever the device or
 * channel is replaced, it looks up that channel's allowed frequency range from the device's
 * counter capabilities. It generates no samples itself, and Reset does nothing. Each setting has
 * its own lock, and its setter notifies listeners only when the value actually changes.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Counter
{
    /// <summary>
    /// A timer signal. The timer signal takes a channel that derives from IHalOutputChannel, but
    /// is in fact only valid with objects of type ULCounterChannel.
    /// 
    /// The Frequency and DutyCycle properties are intended to be bound to interactive UI elements.
    /// </summary>
    public class TimerSignal : OutputSignal
    {
        /// <summary>
        /// These keys match the deserializing constructor, so saved values read back under the same
        /// names.
        /// </summary>
        private static class SerializerKeys
        {
            public const string Frequency = "Frequency";
            public const string DutyCycle = "DutyCycle";
        }

        private double _frequency;
        private double _dutyCycle;

        //Updated when device or channel change
        private double _maxFrequency;
        /// <summary>
        /// Both limits stay 0 until a device and a channel have both been set.
        /// </summary>
        private double _minFrequency;

        private readonly object _frequencyLock = new object();
        private readonly object _dutyCycleLock = new object();
        
        /// <summary>
        /// Defaults to 100 Hz with a 50% duty cycle.
        /// </summary>
        public TimerSignal(ULDevice device, Hal.Channels.IHalOutputChannel channel) : base(device, channel)
        {
            _frequency = 100;
            _dutyCycle = 50;
        }

        public TimerSignal(MelvaVik.DeserializationResult properties) : base(properties)
        {
            _frequency = properties.GetValue<double>(SerializerKeys.Frequency);
            _dutyCycle = properties.GetValue<double>(SerializerKeys.DutyCycle);
        }

        public override ULDevice Device
        {
            get
            {
                return base.Device;
            }
            protected set
            {
                // The limits are recomputed only when the device actually changes. The Channel
                // override below does the same.
                if (base.Device != value)
                {
                    base.Device = value;
                    UpdateFrequencyLimits();
                }
            }
        }

        public override Hal.Channels.IHalOutputChannel Channel
        {
            get
            {
                return base.Channel;
            }
            protected set
            {
                if (base.Channel != value)
                {
                    base.Channel = value;
                    UpdateFrequencyLimits();
                }
            }
        }

        private void UpdateFrequencyLimits()
        {
            var ulDevice = Device;
            var channel = Channel;
            // If either the device or the channel is missing, the previous limits and frequency
            // are left as they are.
            if (ulDevice != null && channel != null)
            {
                var caps = ulDevice.Caps.Co;
                _maxFrequency = caps.GetMaxTimerFrequency(channel.ChannelNumber);
                _minFrequency = caps.GetMinTimerFrequency(channel.ChannelNumber);

                //Clamp frequency
                _frequency = Shared.MathUtils.Clamp(_frequency, _minFrequency, _maxFrequency);
            }
        }

        public override void Reset()
        {
            //noop
        }

        public double MaxFrequency { get { return _maxFrequency; } }
        public double MinFrequency { get { return _minFrequency; } }

        public double Frequency
        {
            get
            {
                lock (_frequencyLock)
                {
                    return _frequency;
                }
            }
            // Unlike UpdateFrequencyLimits, this setter does not clamp to MinFrequency or
            // MaxFrequency.
            set
            {
                bool changed = false;
                lock (_frequencyLock)
                {
                    if (_frequency != value)
                    {
                        changed = true;
                        _frequency = value;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }

        public double DutyCycle
        {
            get
            {
                lock (_dutyCycleLock)
                {
                    return _dutyCycle;
                }
            }
            set
            {
                bool changed = false;
                lock (_dutyCycleLock)
                {
                    if (_dutyCycle != value)
                    {
                        changed = true;
                        _dutyCycle = value;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var props = new Dictionary<string, object>();
            props[SerializerKeys.DutyCycle] = DutyCycle;
            props[SerializerKeys.Frequency] = Frequency;
            return props;
        }
    }
}
