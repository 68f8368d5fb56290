// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.SineSignal: amplitude * sin(2 pi f t + phase).
using System;

namespace NationalInstruments.Analysis.SignalGeneration
{
    public class SineSignal : PeriodicSignal
    {
        public SineSignal(double frequency, double amplitude, double phase)
            : base(frequency, amplitude, phase)
        {
        }

        protected override double Shape(double position)
        {
            return Math.Sin(2d * Math.PI * position);
        }
    }
}
