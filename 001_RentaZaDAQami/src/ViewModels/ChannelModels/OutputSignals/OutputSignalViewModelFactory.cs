/*
 * Picks the view model class for an output signal according to the signal's runtime type.
 */
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Analog;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Counter;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Digital;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals
{
    public static class OutputSignalViewModelFactory
    {
        /// <summary>
        /// Types are tested in order and the first match wins, so a signal that passes more than
        /// one check gets the earlier view model. A null or unlisted signal returns null. A
        /// DCSignal needs an AoChannelModel, because the cast throws InvalidCastException
        /// otherwise. Only waveform signals also receive the channel; the other types ignore it.
        /// </summary>
        public static OutputSignalViewModel CreateViewModel(ChannelModel channel, IOutputSignal signal)
        {
            if (signal as DCSignal != null)
            {
                return new DCSignalViewModel ((AoChannelModel)channel, (DCSignal)signal);
            }
            if (signal as WaveformSignal != null)
            {
                return new WaveformSignalViewModel(channel, (WaveformSignal)signal);
            }
            if (signal as BooleanSignal != null)
            {
                return new BooleanSignalViewModel((BooleanSignal)signal);
            }
            if(signal as SquareWaveSignal != null)
            {
                return new SquareWaveSignalViewModel((SquareWaveSignal)signal);
            }
            if (signal as TimerSignal != null)
            {
                return new TimerSignalViewModel((TimerSignal)signal);
            }
            return null;
        }
    }
}
