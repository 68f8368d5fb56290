/*
 * View model that exposes a TimerSignal's frequency and duty cycle for editing. At construction it
 * copies the frequency, the duty cycle and the frequency limits from the signal. The limits are
 * read only at that point and raise no change notification. Setting Frequency or DutyCycle updates
 * the view model field and the signal, then raises a property change. All of this is skipped when
 * the new value equals the current one.
 */
using System;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Counter
{
    public class TimerSignalViewModel : OutputSignalViewModel
    {
        #region Private Fields

        private TimerSignal _signal;
        private Double _frequency;
        private Double _dutyCycle;
        private Double _maxFrequency;
        private Double _minFrequency;

        #endregion Private Fields


        /// <summary>
        /// The signal is kept so that edits can be written through to it. The copies held here are
        /// not refreshed if the signal is changed elsewhere.
        /// </summary>
        public TimerSignalViewModel(TimerSignal signal) : base(signal)
        {
            _signal = signal;
            _frequency = signal.Frequency;
            _dutyCycle = signal.DutyCycle;

            _minFrequency = _signal.MinFrequency;
            _maxFrequency = _signal.MaxFrequency;
           
        }


        #region Public Properties

        public Double MaxFrequency
        {
            get
            {
                return _maxFrequency;
            }
        }


        public Double MinFrequency
        {
            get
            {

                return _minFrequency;
            }
        }

       

        #endregion Public Properties



        #region Public Properties

        public Double Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                // The equality check stops a binding from sending the same value to the signal
                // again.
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
            get { return LocalizedOutputControls.Timer; }
        }

        #endregion Public Properties
    }
}
