// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.SquareSignal: +amplitude for the first DutyCycle
// percent of each period, -amplitude for the rest.
namespace NationalInstruments.Analysis.SignalGeneration
{
    public class SquareSignal : PeriodicSignal
    {
        public SquareSignal(double frequency, double amplitude, double phase, double dutyCycle)
            : base(frequency, amplitude, phase)
        {
            DutyCycle = dutyCycle;
        }

        /// <summary>The high part of each period, in percent (0 to 100).</summary>
        public double DutyCycle { get; set; }

        protected override double Shape(double position)
        {
            return position < DutyCycle / 100d ? 1d : -1d;
        }
    }
}
