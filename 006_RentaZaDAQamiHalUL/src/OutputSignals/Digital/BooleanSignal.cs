/*
 * Drives a single digital output bit at a constant level. Value is the level, kept under its own
 * lock and announced only when it changes. FillDataBuffer and SetBitToValue use SetBit to write
 * that level at a given bit offset, either into every sample of a buffer row or into one word.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Digital
{
    public class BooleanSignal : DigitalOutputSignal
    {
        private static class SerializerKeys
        {
            public const string Value = "Value";
        }

        private bool _value;
        private readonly object _valueLock = new object();

        public BooleanSignal(ULDevice device, Hal.Channels.IHalOutputChannel channel) : base(device, channel)
        {
            // New signals start with the bit cleared.
            _value = false;
        }

        public BooleanSignal(MelvaVik.DeserializationResult properties) : base(properties)
        {
            _value = properties.GetValue<bool>(SerializerKeys.Value);
        }

        public override void Reset()
        {
            //noop
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var props = new Dictionary<string, object>();
            props[SerializerKeys.Value] = Value;
            return props;
        }

        /// <summary>
        /// Value is read once, so the whole buffer gets one level even if Value changes during the
        /// fill. Only the bit at shiftCount is written, via SetBit, and the rest of each sample
        /// comes from what the buffer already holds.
        /// </summary>
        public override void FillDataBuffer<T>(int channelIndex, T[,] buffer, double scanRate, int shiftCount)
        {
            var setOrUnset = Value;
            var numSamples = buffer.GetLength(1);
            for (var i = 0; i < numSamples; i++)
            {
                buffer[channelIndex, i] = SetBit(buffer[channelIndex, i], shiftCount, setOrUnset);
            }
        }

        public bool Value
        {
            get
            {
                lock (_valueLock)
                {
                    return _value;
                }
            }
            set
            {
                var changed = false;
                lock (_valueLock)
                {
                    if (_value != value)
                    {
                        _value = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Applies the current Value to one word at the given bit offset, for use outside a scan
        /// buffer.
        /// </summary>
        public uint SetBitToValue(uint originalValue, int offset)
        {
            return SetBit(originalValue, offset, Value);
        }                
    }
}
