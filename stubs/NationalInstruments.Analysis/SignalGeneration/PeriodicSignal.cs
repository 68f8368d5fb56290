// Part of the stand-in for National Instruments Measurement Studio's signal generation: the common
// base of the periodic waveforms (sine, square, sawtooth, triangle).
using System;

namespace NationalInstruments.Analysis.SignalGeneration
{
    /// <summary>
    /// A periodic waveform of a given frequency (Hz), amplitude (peak) and phase (degrees). It
    /// keeps its position within the period between calls, so consecutive Generate calls give one
    /// continuous waveform, also across changes of frequency or amplitude.
    /// </summary>
    public abstract class PeriodicSignal : ISignal
    {
        private double _phase;

        /// <summary>Position within the period for the next sample, from 0 to 1.</summary>
        private double _position;

        protected PeriodicSignal(double frequency, double amplitude, double phase)
        {
            Frequency = frequency;
            Amplitude = amplitude;
            Phase = phase;
        }

        public double Frequency { get; set; }

        public double Amplitude { get; set; }

        /// <summary>
        /// The phase, in degrees, at which the waveform starts. Setting it restarts the waveform
        /// at that phase.
        /// </summary>
        public double Phase
        {
            get { return _phase; }
            set
            {
                _phase = value;
                _position = StartPosition;
            }
        }

        public double[] Generate(double samplingRate, long numberOfSamples)
        {
            double[] values = new double[numberOfSamples];
            double step = Frequency / samplingRate;
            for (long i = 0; i < numberOfSamples; i++)
            {
                double position = _position + i * step;
                values[i] = Amplitude * Shape(position - Math.Floor(position));
            }
            double next = _position + numberOfSamples * step;
            _position = next - Math.Floor(next);
            return values;
        }

        public void Reset()
        {
            _position = StartPosition;
        }

        /// <summary>The waveform at a position within one period (0 to 1), for amplitude 1.</summary>
        protected abstract double Shape(double position);

        private double StartPosition
        {
            get
            {
                double cycles = _phase / 360d;
                return cycles - Math.Floor(cycles);
            }
        }
    }
}
