/*
 * Produces an analog output waveform (sine, square, sawtooth or triangle) from a National
 * Instruments signal generator, and writes clamped samples into a channel row of a scan buffer.
 * The settings live in separate fields, each with its own lock, so UI threads can change them
 * while scans run. Each setter raises OnSignalPropertyChanged only when the value really changes.
 * At every FillDataBuffer call, UpdateGenerator copies the current settings onto the cached NI
 * signal and reuses or rebuilds the generator. Phase is pushed only when flagged dirty, so an
 * unchanged phase is not reapplied to a running waveform. MaxFrequency is recalculated whenever
 * the waveform type or the maximum output scan rate changes.
 */
using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Analog
{
    public class WaveformSignal : AnalogOutputSignal, IScanBasedSignal
    {
        /// <summary>
        /// These keys are shared by GetSerializableProperties and the deserializing constructor, so
        /// a saved signal reads back under the same names.
        /// </summary>
        private static class SerializerKeys
        {
            public const string WaveformType = "WaveformType";
            public const string Frequency = "Frequency";
            public const string Amplitude = "Amplitude";
            public const string DutyCycle = "DutyCycle";
            public const string Phase = "Phase";
            public const string DCOffset = "DCOffset";
        }

        private double _frequency;
        private double _amplitude;
        private double _dutyCycle;
        private double _phase;
        /// <summary>
        /// Set by the Phase setter and Reset, and cleared once _phase has been copied to an NI
        /// signal. It is guarded by _phaseLock.
        /// </summary>
        private bool _phaseDirty;
        private double _dcOffset;

        private Enums.WaveformType _waveformType;
        private NationalInstruments.Analysis.SignalGeneration.SignalGenerator _signalGenerator;
        /// <summary>
        /// Rebuilt only when the waveform type changes. Frequency, amplitude and duty cycle are
        /// pushed onto it at each fill, not when they are set.
        /// </summary>
        private NationalInstruments.Analysis.SignalGeneration.ISignal _signal;

        //Used for the UI
        private double _maxFrequency;
        /// <summary>
        /// The empty delegate means the event can be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> MaxFrequencyChanged = delegate { };

        //locks
        private readonly object _frequencyLock = new object();
        private readonly object _amplitudeLock = new object();
        private readonly object _dutyCycleLock = new object();
        private readonly object _phaseLock = new object();
        private readonly object _dcOffsetLock = new object();
        /// <summary>
        /// Also guards _signal, which is always replaced together with _waveformType.
        /// </summary>
        private readonly object _waveformTypeLock = new object();

        /// <summary>
        /// Defaults to a 100 Hz, 5 amplitude sine with 50% duty cycle, and phase and offset left at
        /// zero. _maxFrequency stays 0 until the scan rate or waveform type is set.
        /// </summary>
        public WaveformSignal(ULDevice device, Hal.Channels.IHalOutputChannel channel) : base(device, channel)
        {
            _waveformType = Enums.WaveformType.Sine;
            _frequency = 100;
            _amplitude = 5;
            _dutyCycle = 50;
                        
            // This must run after the fields above are set, because GetNISignal reads Frequency,
            // Amplitude, DutyCycle and _phase to build the signal.
            _signal = GetNISignal(_waveformType);
        }

        public WaveformSignal(MelvaVik.DeserializationResult properties)
            : base(properties)
        {
            // All six fields are restored before the signal is built, so the new NI signal starts
            // with the saved settings, including phase.
            _waveformType = properties.GetValue<Enums.WaveformType>(SerializerKeys.WaveformType);
            _frequency = properties.GetValue<double>(SerializerKeys.Frequency);
            _amplitude = properties.GetValue<double>(SerializerKeys.Amplitude);
            _dutyCycle = properties.GetValue<double>(SerializerKeys.DutyCycle);
            _dcOffset = properties.GetValue<double>(SerializerKeys.DCOffset);
            _phase = properties.GetValue<double>(SerializerKeys.Phase);

            _signal = GetNISignal(_waveformType);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var props = new Dictionary<string, object>();
            props[SerializerKeys.Amplitude] = Amplitude;
            props[SerializerKeys.DutyCycle] = DutyCycle;
            props[SerializerKeys.Frequency] = Frequency;
            props[SerializerKeys.WaveformType] = WaveformType;
            props[SerializerKeys.DCOffset] = DCOffset;
            props[SerializerKeys.Phase] = Phase;
            return props;
        }

        /// <summary>
        /// Only flags the phase as dirty, so the next UpdateGenerator writes the stored phase back
        /// onto the NI signal and the waveform restarts from that phase.
        /// </summary>
        public override void Reset()
        {
            lock (_phaseLock)
            {
                _phaseDirty = true;
            }
        }

        /// <summary>
        /// Builds a new NI signal for the given type from the current settings. It reads the phase
        /// under _phaseLock and clears the dirty flag, because the phase is already baked into the
        /// new object. Only the square wave takes a duty cycle.
        /// </summary>
        private NationalInstruments.Analysis.SignalGeneration.ISignal GetNISignal(Enums.WaveformType type)
        {
            var phase = 0.0;
            // When called from the WaveformType setter, this lock is taken while _waveformTypeLock
            // is held.
            lock (_phaseLock)
            {
                phase = _phase;
                _phaseDirty = false;
            }

            switch (type)
            {
                case Enums.WaveformType.Sine:
                    return new NationalInstruments.Analysis.SignalGeneration.SineSignal(Frequency, Amplitude, phase);
                case Enums.WaveformType.Square:
                    return new NationalInstruments.Analysis.SignalGeneration.SquareSignal(Frequency, Amplitude, phase, DutyCycle);
                case Enums.WaveformType.Sawtooth:
                    return new NationalInstruments.Analysis.SignalGeneration.SawtoothSignal(Frequency, Amplitude, phase);
                case Enums.WaveformType.Triangle:
                    return new NationalInstruments.Analysis.SignalGeneration.TriangleSignal(Frequency, Amplitude, phase);
                default:
                    throw new InvalidOperationException("Unsupported WaveformType " + type);
            }
        }

        public Enums.WaveformType WaveformType
        {
            get
            {
                lock (_waveformTypeLock)
                {
                    return _waveformType;
                }

            }
            set
            {
                bool changed = false;
                lock (_waveformTypeLock)
                {
                    if (_waveformType != value)
                    {
                        changed = true;
                        _waveformType = value;
                        // The signal is rebuilt under the same lock as the type, so
                        // UpdateGenerator never sees a type paired with a signal of another class.
                        _signal = GetNISignal(value);
                    }
                }
                // Listeners are notified outside the lock. The max frequency is recalculated
                // because its divisor depends on the type.
                if (changed)
                {
                    UpdateMaxFrequency();
                    OnSignalPropertyChanged();
                }
            }
        }

        public double Amplitude
        {
            get
            {
                lock (_amplitudeLock)
                {
                    return _amplitude;
                }
            }
            set
            {
                bool changed = false;
                lock (_amplitudeLock)
                {
                    if (_amplitude != value)
                    {
                        changed = true;
                        _amplitude = value;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }


        public override double MaxOutputScanRate
        {
            get
            {
                return base.MaxOutputScanRate;
            }
            set
            {
                // The maximum frequency is recalculated only on a real change, which avoids
                // raising MaxFrequencyChanged for a repeated value.
                if (base.MaxOutputScanRate != value)
                {
                    base.MaxOutputScanRate = value;
                    UpdateMaxFrequency();
                }
            }
        }

        /// <summary>
        /// Updates the max frequency based on the max output scan rate and the waveform type.
        /// </summary>
        private void UpdateMaxFrequency()
        {
            // A square wave allows half the scan rate; the other shapes allow a tenth. For
            // example, a rate of 1000 gives 500 for square and 100 for sine.
            if (WaveformType == Enums.WaveformType.Square) {
                MaxFrequency = MaxOutputScanRate / 2;
            } else {
                MaxFrequency = MaxOutputScanRate / 10;
            }
        }

        public double MaxFrequency
        {
            get
            {
                return _maxFrequency;
            }
            // Private, so the value comes only from UpdateMaxFrequency. The event fires only when
            // the computed value differs.
            private set
            {
                if (_maxFrequency != value)
                {
                    _maxFrequency = value;
                    this.MaxFrequencyChanged(this, EventArgs.Empty);
                }
            }
        }
        
        public double Frequency
        {
            get
            {
                lock (_frequencyLock)
                {
                    return _frequency;
                }
            }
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

        public double Phase
        {
            get
            {
                lock (_phaseLock)
                {
                    return _phase;
                }
            }
            set
            {
                bool changed = false;
                lock (_phaseLock)
                {
                    if (_phase != value)
                    {
                        changed = true;
                        _phase = value;
                        // Marks the new phase for UpdateGenerator to apply at the next fill.
                        _phaseDirty = true;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }

        public double DCOffset
        {
            get
            {
                lock (_dcOffsetLock)
                {
                    return _dcOffset;
                }
            }
            set
            {
                var changed = false;
                lock (_dcOffsetLock)
                {
                    if (_dcOffset != value)
                    {
                        changed = true;
                        _dcOffset = value;
                    }
                }
                if (changed)
                {
                    OnSignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// An ISignal whose Generate returns numberOfSamples copies of Value. It keeps no state, so
        /// Reset has nothing to do.
        /// </summary>
        private class DCOffsetSignal : NationalInstruments.Analysis.SignalGeneration.ISignal
        {
            public double Value
            {
                get;
                set;
            }

            public double[] Generate(double samplingRate, long numberOfSamples)
            {
                var values = new double[numberOfSamples];
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = Value;
                }
                return values;
            }

            public void Reset()
            {
                //No-op
            }
        }

        /// <summary>
        /// Pushes the current settings onto the cached signal before a fill. The type and the
        /// signal are read together under one lock, and then that lock is released before the other
        /// property locks are taken.
        /// </summary>
        private void UpdateGenerator(double scanRate, int bufferSize)
        {
            Enums.WaveformType wfType;
            NationalInstruments.Analysis.SignalGeneration.ISignal signal;
            lock (_waveformTypeLock)
            {
                wfType = _waveformType;
                signal = _signal;
            }

            switch (wfType)
            {
                case Enums.WaveformType.Sine:
                    // The cast relies on _signal having been built by GetNISignal for the same
                    // type that was read with it.
                    var sineSignal = (NationalInstruments.Analysis.SignalGeneration.SineSignal)signal;
                    sineSignal.Frequency = Frequency;
                    sineSignal.Amplitude = Amplitude;

                    // A phase is applied only when dirty, so a running waveform is not snapped
                    // back to the stored phase at every buffer.
                    lock (_phaseLock)
                    {
                        if (_phaseDirty)
                        {
                            sineSignal.Phase = _phase;
                            _phaseDirty = false;
                        }
                    }
                    break;
                case Enums.WaveformType.Square:
                    var squareSignal = (NationalInstruments.Analysis.SignalGeneration.SquareSignal)signal;
                    squareSignal.Frequency = Frequency;
                    squareSignal.Amplitude = Amplitude;
                    squareSignal.DutyCycle = DutyCycle;

                    lock (_phaseLock)
                    {
                        if (_phaseDirty)
                        {
                            squareSignal.Phase = _phase;
                            _phaseDirty = false;
                        }
                    }
                    break;
                case Enums.WaveformType.Sawtooth:
                    var sawToothSignal = (NationalInstruments.Analysis.SignalGeneration.SawtoothSignal)signal;
                    sawToothSignal.Frequency = Frequency;
                    sawToothSignal.Amplitude = Amplitude;

                    lock (_phaseLock)
                    {
                        if (_phaseDirty)
                        {
                            sawToothSignal.Phase = _phase;
                            _phaseDirty = false;
                        }
                    }
                    break;
                case Enums.WaveformType.Triangle:
                    var triangleSignal = (NationalInstruments.Analysis.SignalGeneration.TriangleSignal)signal;
                    triangleSignal.Frequency = Frequency;
                    triangleSignal.Amplitude = Amplitude;
                    lock (_phaseLock)
                    {
                        if (_phaseDirty)
                        {
                            triangleSignal.Phase = _phase;
                            _phaseDirty = false;
                        }
                    }
                    break;
                default:
                    throw new InvalidOperationException("Unsupported WaveformType " + wfType);
            }

            // The generator is rebuilt when there is none yet, when a waveform type change
            // produced a new signal object, or when the scan rate changed. Otherwise only the
            // offset and buffer length are updated in place.
            if (_signalGenerator == null ||
                _signalGenerator.Signals[0] != signal ||
                _signalGenerator.SamplingRate != scanRate)
            {
                _signalGenerator = new NationalInstruments.Analysis.SignalGeneration.SignalGenerator(scanRate, bufferSize, DCOffset, signal);
            }
            else
            {
                _signalGenerator.DCOffset = DCOffset;
                _signalGenerator.NumberOfSamples = bufferSize;
            }
        }

        /// <summary>
        /// Fills row bufferIndex of the buffer. The second dimension is the sample count, so the
        /// generator produces exactly that many samples.
        /// </summary>
        public override void FillDataBuffer(int bufferIndex, double[,] buffer, double scanRate)
        {
            UpdateGenerator(scanRate, buffer.GetLength(1));

            // The cast assumes the channel is a ULAnalogOutputChannel. Every sample is clamped to
            // the channel's selected range.
            var range = ((Hal.UL.Channels.ULAnalogOutputChannel)Channel).SelectedRange;
            var waveform = _signalGenerator.Generate();
            for (var i = 0; i < buffer.GetLength(1); i++)
            {
                // output board will wrap around at the range boundaries, so clamp values
                buffer[bufferIndex, i] = Shared.MathUtils.Clamp(waveform[i], range.Min, range.Max);
            }
        }

        /// <summary>
        /// Returns the ideal scan rate for a given waveform using lowest possible sample rate.
        /// </summary>
        public double IdealScanRate
        {
            get
            {
                switch (WaveformType)
                {
                    case Enums.WaveformType.Square:
                        var dutyCycle = DutyCycle;
                        // The coarser the duty-cycle resolution, the more samples each period
                        // needs. At 50 two samples suffice, a multiple of 10 needs 10, a whole
                        // number needs 100, and anything finer needs 1000. For example, 100 Hz at
                        // 25% gives 10000.
                        if (dutyCycle == 50)
                        {
                            return Frequency * 2;
                        }
                        else if (dutyCycle % 10 == 0)
                        {
                            return Frequency * 10;
                        }
                        else if (dutyCycle % 1 == 0)
                        {
                            return Frequency * 100;
                        }
                        else
                        {
                            return Frequency * 1000;
                        }
                    case Enums.WaveformType.Sine:
                    case Enums.WaveformType.Sawtooth:
                    // Triangle also reaches this branch, so non-square shapes use 100 samples per
                    // period.
                    default:
                        return Frequency * 100;
                }
            }
        }
    }
}
