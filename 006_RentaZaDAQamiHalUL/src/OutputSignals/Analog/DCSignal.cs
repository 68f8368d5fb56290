/*
 * Produces a constant analog output level. Value is read and written under a lock, and a change
 * notification is raised outside that lock only when the stored value actually changes. When a
 * scan fills its buffer, every column of this signal's row gets the current value, converted to
 * base units using the unit of the channel's selected range.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.Scans;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Analog
{
    public class DCSignal : AnalogOutputSignal
    {
        private double _value;
        private readonly object _valueLock = new object();

        public DCSignal(ULDevice device, IHalOutputChannel channel)
            : base(device, channel) { }

        public DCSignal(DeserializationResult properties)
            : base(properties)
        {
            _value = properties.GetValue<double>(SerializerKeys.Value);
        }

        /// <summary>
        /// Only Value is saved; channel and device are reattached through the parent-node callback
        /// in OutputSignal.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
            {
                { SerializerKeys.Value, Value }
            };
        }

        private static class SerializerKeys
        {
            public const string Value = "Value";
        }

        public double Value
        {
            get { lock (_valueLock) return _value; }
            set
            {
                var valueChanged = false;
                lock (_valueLock)
                {
                    // Uses plain double comparison, so assigning NaN over NaN still counts as a
                    // change and raises the event.
                    if (_value != value)
                    {
                        _value = value;
                        valueChanged = true;
                    }
                }

                // event outside of synchronize for performance
                if (valueChanged)
                    OnSignalPropertyChanged();
            }
        }

        public override void Reset() { }

        /// <summary>
        /// Row bufferIndex belongs to this signal, and the second dimension indexes scans. scanRate
        /// does not affect a constant level.
        /// </summary>
        public override void FillDataBuffer(int bufferIndex, double[,] buffer, double scanRate)
        {
            // same value for every scan in a continuous slice
            for (int i = 0; i < buffer.GetLength(1); i++)
            {
                buffer[bufferIndex, i] = GetValueInBaseUnits();
            }
        }

        public double GetValueInBaseUnits()
        {
            // scale/convert value to base units
            var oChannel = ((ULAnalogOutputChannel) Channel);
            var r = oChannel.SelectedRange;
            return AoScan.ToBaseUnits(Value, r.Units);
        }
    }
}
