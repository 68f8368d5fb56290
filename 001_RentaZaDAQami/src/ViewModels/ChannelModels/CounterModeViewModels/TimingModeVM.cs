/*
 * Exposes a timing counter's gate-invert flag as a bindable property. A change raises a
 * notification and is written back to the settings object.
 */
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ChannelModels.CounterModeViewModels
{
    public class TimingModeVm : CounterModeVmBase
    {
        #region Private Attributes

        private ULTimingCounterMeasurementSettings _settings;
        private bool _gateInvert;

        #endregion

        public TimingModeVm(ULTimingCounterMeasurementSettings settings)
            : base(settings)
        {
            _settings = settings;

            // Goes through the setter, so a true flag raises a notification and writes the same
            // value back to the settings.
            GateInvert = _settings.GateInvert;
        }

        public bool GateInvert
        {
            get { return _gateInvert; }
            set
            {
                if (_gateInvert != value)
                {
                    _gateInvert = value;
                    OnPropertyChanged("GateInvert");
                    _settings.GateInvert = value;
                }
            }
        }

        #region Base Member Overrides

        public override string Name
        {
            get { return LocalizedCounterMeasurementSubType.Timing; }
        }

        #endregion
    }
}
