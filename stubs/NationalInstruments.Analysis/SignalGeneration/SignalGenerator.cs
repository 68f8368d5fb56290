// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.SignalGenerator (only the members this program
// calls): the sum of its signals plus a DC offset, one buffer of samples per Generate call.
using System.Collections.ObjectModel;

namespace NationalInstruments.Analysis.SignalGeneration
{
    public class SignalGenerator
    {
        private readonly Collection<ISignal> _signals = new Collection<ISignal>();

        public SignalGenerator()
            : this(1000d, 1000, 0d, null)
        {
        }

        public SignalGenerator(double samplingRate, int numberOfSamples, double dcOffset, ISignal signal)
        {
            SamplingRate = samplingRate;
            NumberOfSamples = numberOfSamples;
            DCOffset = dcOffset;
            if (signal != null)
                _signals.Add(signal);
        }

        public Collection<ISignal> Signals
        {
            get { return _signals; }
        }

        /// <summary>Samples per second.</summary>
        public double SamplingRate { get; set; }

        /// <summary>Samples returned by each <see cref="Generate"/> call.</summary>
        public int NumberOfSamples { get; set; }

        public double DCOffset { get; set; }

        /// <summary>
        /// Returns the next NumberOfSamples samples; each signal continues from where the previous
        /// call ended.
        /// </summary>
        public double[] Generate()
        {
            double[] values = new double[NumberOfSamples];
            for (int i = 0; i < values.Length; i++)
                values[i] = DCOffset;

            foreach (ISignal signal in _signals)
            {
                double[] signalValues = signal.Generate(SamplingRate, NumberOfSamples);
                for (int i = 0; i < values.Length; i++)
                    values[i] += signalValues[i];
            }
            return values;
        }

        /// <summary>Starts every signal again from its beginning.</summary>
        public void Reset()
        {
            foreach (ISignal signal in _signals)
                signal.Reset();
        }
    }
}
