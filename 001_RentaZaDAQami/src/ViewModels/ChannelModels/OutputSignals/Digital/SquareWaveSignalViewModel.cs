/*
 * View model for a SquareWaveSignal's frequency and duty cycle, with a maximum frequency that
 * follows the signal. The signal's MaxFrequencyChanged event, subscribed weakly, triggers
 * UpdateMaxFrequency. That method lowers Frequency to the new ceiling when needed and then
 * publishes MaxFrequency. Frequency and DutyCycle write through to the signal and notify only when
 * their value changes.
 */
using System;
using System.Windows;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Digital
{
    public class SquareWaveSignalViewModel : OutputSignalViewModel
    {
        #region Private Fields

        private SquareWaveSignal _signal;
        private Double _frequency;
        private Double _dutyCycle;
        private Double _maxFrequency;

        #endregion Private Fields


        public SquareWaveSignalViewModel(SquareWaveSignal signal) : base(signal)
        {
            _signal = signal;
            _frequency = signal.Frequency;
            _dutyCycle = signal.DutyCycle;

            UpdateMaxFrequency();

            // WeakEventManager holds the handler weakly, so the signal's event does not keep this
            // view model alive. The name string must match the event's name.
            WeakEventManager<SquareWaveSignal, EventArgs>.AddHandler(signal, "MaxFrequencyChanged", OnSignalMaxFrequencyChanged);
        }


        #region Public Properties

        public Double MaxFrequency
        {
            get
            {
                return _maxFrequency;
            }
            private set
            {
                if (_maxFrequency != value)
                {
                    _maxFrequency = value;
                    OnPropertyChanged(() => MaxFrequency);
                }
            }
        }

        #endregion Public Properties


        private void OnSignalMaxFrequencyChanged(Object sender, EventArgs e)
        {
            UpdateMaxFrequency();
        }


        /// <summary>
        /// The ceiling is the signal's MaxFrequency passed through MathUtils.RoundDown with 3.
        /// Frequency is clamped before MaxFrequency is set, so by the time MaxFrequency changes,
        /// both Frequency and the signal already sit at or below it.
        /// </summary>
        private void UpdateMaxFrequency()
        {
            Double maxFreq = MathUtils.RoundDown(_signal.MaxFrequency, 3);

            if(Frequency > maxFreq)
            {
                Frequency = maxFreq;
            }

            MaxFrequency = maxFreq;
        }


        #region Public Properties

        public Double Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                if (_frequency != value)
                {
                    _frequency = value;
                    _signal.Frequency = value;
                    OnPropertyChanged(() => Frequency);
                }
            }
        }


        public Double DutyCycle
        {
            get
            {  
                return _dutyCycle;
            }
            set
            {
                if (_dutyCycle != value)
                {
                    _dutyCycle = value;
                    _signal.DutyCycle = value;
                    OnPropertyChanged(() => DutyCycle);
                }
            }
        }


        public override String LocalizedName
        {
            get { return LocalizedOutputControls.SquareWave; }
        }

        #endregion Public Properties
    }
}
