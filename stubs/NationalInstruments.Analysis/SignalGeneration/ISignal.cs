// Stand-in for National Instruments Measurement Studio's
// NationalInstruments.Analysis.SignalGeneration.ISignal: a signal that produces samples.
namespace NationalInstruments.Analysis.SignalGeneration
{
    public interface ISignal
    {
        /// <summary>
        /// Returns the next <paramref name="numberOfSamples"/> samples at the given rate; a later
        /// call continues where this one ended.
        /// </summary>
        double[] Generate(double samplingRate, long numberOfSamples);

        /// <summary>Starts the signal again from its beginning (its phase).</summary>
        void Reset();
    }
}
