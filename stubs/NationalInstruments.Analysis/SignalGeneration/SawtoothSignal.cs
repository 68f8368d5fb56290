// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.SawtoothSignal: like the sine it starts at 0 and
// rises, here in a straight line to +amplitude at half the period, then drops to -amplitude and
// rises again.
namespace NationalInstruments.Analysis.SignalGeneration
{
    public class SawtoothSignal : PeriodicSignal
    {
        public SawtoothSignal(double frequency, double amplitude, double phase)
            : base(frequency, amplitude, phase)
        {
        }

        protected override double Shape(double position)
        {
            return position < 0.5d ? 2d * position : 2d * position - 2d;
        }
    }
}
