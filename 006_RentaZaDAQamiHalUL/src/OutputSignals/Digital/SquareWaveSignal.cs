/*
 * Generates a digital square wave on one bit of a scan buffer. It keeps a single NI SquareSignal
 * with amplitude 1 and phase 0, inside a SignalGenerator. At each fill, the current frequency,
 * duty cycle, scan rate and buffer length are pushed onto these objects. Each generated sample
 * becomes a set bit if it is positive, and a cleared bit otherwise. MaxFrequency follows the
 * maximum output scan rate and raises MaxFrequencyChanged when it changes. IdealScanRate and
 * AbsoluteMinScanRate derive suggested rates from the frequency and duty cycle.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Analysis.SignalGeneration;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Digital
{
    public class SquareWaveSignal : DigitalOutputSignal, OutputSignals.IScanBasedSignal
    {
        private static class SerializerKeys
        {
            public const string Frequency = "Frequency";
            public const string DutyCycle = "DutyCycle";
        }
                
        //Square wave frequency
        private double _frequency;
        private double _dutyCycle;
                
        //National Instruments Signal objects
        private NationalInstruments.Analysis.SignalGeneration.SignalGenerator _signalGenerator;
        /// <summary>
        /// Created once in each constructor and then changed in place, never replaced.
        /// </summary>
        private NationalInstruments.Analysis.SignalGeneration.SquareSignal _signal;

        //Used for the UI
        private double _maxFrequency;
        /// <summary>
        /// The empty delegate means the event can be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> MaxFrequencyChanged = delegate { };

        private readonly object _frequencyLock = new object();
        private readonly object _dutyCycleLock = new object();
        
        public SquareWaveSignal(ULDevice device, Hal.UL.Channels.ULDigitalChannel channel) : base(device, channel)
        {            
            _frequency = 100;
            _dutyCycle = 50;

            // The signal is built after the fields are set, so it starts with the chosen frequency
            // and duty cycle. Amplitude 1 and phase 0 stay fixed, because only the sign of each
            // sample matters.
            _signal = new NationalInstruments.Analysis.SignalGeneration.SquareSignal(Frequency, 1, 0, DutyCycle);
            _signalGenerator = new NationalInstruments.Analysis.SignalGeneration.SignalGenerator();
            _signalGenerator.Signals.Add(_signal);
        }

        public SquareWaveSignal(MelvaVik.DeserializationResult properties) : base(properties)
        {
            _frequency = properties.GetValue<double>(SerializerKeys.Frequency);
            _dutyCycle = properties.GetValue<double>(SerializerKeys.DutyCycle);

            _signal = new NationalInstruments.Analysis.SignalGeneration.SquareSignal(Frequency, 1, 0, DutyCycle);
            _signalGenerator = new NationalInstruments.Analysis.SignalGeneration.SignalGenerator();
            _signalGenerator.Signals.Add(_signal);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            var props = new Dictionary<string, object>();
            props[SerializerKeys.DutyCycle] = DutyCycle;
            props[SerializerKeys.Frequency] = Frequency;
            return props;
        }

        public override double MaxOutputScanRate
        {
            get
            {
                return base.MaxOutputScanRate;
            }
            set
            {
                // The max frequency is recalculated only on a real change. For example, a rate of
                // 1000 gives a MaxFrequency of 500.
                if (base.MaxOutputScanRate != value)
                {
                    base.MaxOutputScanRate = value;
                    UpdateMaxFrequency();
                }
            }
        }

        /// <summary>
        /// Updates the max frequency based on the max output scan rate.
        /// </summary>
        private void UpdateMaxFrequency()
        {
            //Nyquist's theorem alleges we should only have to sample at 2x the maximum frequency to accurately represent the waveform
            MaxFrequency = MaxOutputScanRate / 2;
        }

        public double MaxFrequency
        {
            get
            {
                return _maxFrequency;
            }
            // Private, so only UpdateMaxFrequency changes the value, and the event fires only when
            // it differs.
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

        /// <summary>
        /// Copies the settings onto the signal and generator just before generating, which is how
        /// setter changes reach the output.
        /// </summary>
        private void UpdateGenerator(double scanRate, int bufferSize)
        {            
            _signal.Frequency = Frequency;
            _signal.DutyCycle = DutyCycle;
            _signalGenerator.SamplingRate = scanRate;
            _signalGenerator.NumberOfSamples = bufferSize;
        }

        /// <summary>
        /// Writes bit shiftCount of each sample in row channelIndex, keeping the other bits the
        /// buffer already holds.
        /// </summary>
        public override void FillDataBuffer<T>(int channelIndex, T[,] buffer, double scanRate, int shiftCount)
        {            
            UpdateGenerator(scanRate, buffer.GetLength(1));

            var waveform = _signalGenerator.Generate();
            for (var i = 0; i < buffer.GetLength(1); i++)
            {
                // A positive sample sets the bit. Zero or a negative sample clears it.
                buffer[channelIndex, i] = SetBit(buffer[channelIndex, i], shiftCount, waveform[i] > 0);
            }
        }

        /// <summary>
        /// Returns an absolute minimum scan rate in Hz. This is 2x the frequency.
        /// </summary>
        public double AbsoluteMinScanRate
        {
            // For example, 100 Hz needs at least 200 Hz, which means two samples per period.
            get { return Frequency * 2; }
        }

        /// <summary>
        /// Returns the ideal scan rate which is the fastest rate that will generate a complete waveform.
        /// </summary>
        public double IdealScanRate
        {
            get
            {
                // A finer duty cycle needs more samples per period to place the edge: 2 at 50%, 10
                // for multiples of 10, 100 for whole percentages, and 1000 otherwise. For example,
                // 100 Hz at 33% gives 10000.
                var dutyCycle = DutyCycle;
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
            }
        }

        public override void Reset()
        {
            // Both objects are set in every constructor. The null checks guard only against a call
            // before construction finishes.
            if (_signalGenerator != null)
            {
                _signalGenerator.Reset();
            }
            if (_signal != null)
            {
                _signal.Reset();
            }
        }
    }
}
