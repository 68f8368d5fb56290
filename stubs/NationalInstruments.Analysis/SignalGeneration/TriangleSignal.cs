// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.TriangleSignal: like the sine it starts at 0,
// reaches +amplitude at a quarter period and -amplitude at three quarters, in straight lines.
namespace NationalInstruments.Analysis.SignalGeneration
{
    public class TriangleSignal : PeriodicSignal
    {
        public TriangleSignal(double frequency, double amplitude, double phase)
            : base(frequency, amplitude, phase)
        {
        }

        protected override double Shape(double position)
        {
            if (position < 0.25d)
                return 4d * position;
            if (position < 0.75d)
                return 2d - 4d * position;
            return 4d * position - 4d;
        }
    }
}
