/*
 * Wraps a frequency counter's measurement settings as a bindable view model. The constructor
 * copies the gate-invert flag and gate function from the settings. Each later change to either one
 * raises a change notification and writes the new value back to the same settings object. The list
 * of supported gate functions is read once at construction and is exposed read-only.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ChannelModels.CounterModeViewModels
{
    public class FrequencyModeVm : CounterModeVmBase
    {
        #region Private Attributes

        /// <summary>
        /// Holds the same settings object passed to the base class, and both setters below write
        /// through to it.
        /// </summary>
        private ULFrequencyCounterMeasurementSettings _settings;
        private bool _gateInvert;

        IList<CounterGateFunction> _supportedGateFunctions;
        private CounterGateFunction _gateFunction;

        #endregion

        public FrequencyModeVm(ULFrequencyCounterMeasurementSettings settings)
            : base(settings)
        {
            _settings = settings;

            // Goes through the setter, so a true flag raises a notification during construction
            // and writes the same value back to the settings.
            GateInvert = _settings.GateInvert;

            _supportedGateFunctions = settings.SupportedGateFunctions;
            GateFunction = settings.GateFunction;
        }

        public IList<CounterGateFunction> SupportedGateFunctions
        {
            get { return _supportedGateFunctions; }
        }

        public CounterGateFunction GateFunction
        {
            get { return _gateFunction; }
            set
            {
                // An equal value returns early, so there is no notification and no write to the
                // settings.
                if (_gateFunction != value)
                {
                    _gateFunction = value;
                    OnPropertyChanged("GateFunction");
                    _settings.GateFunction = value;
                }
            }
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
            get { return LocalizedCounterMeasurementSubType.Frequency;}
        }

        #endregion // Base Member Overrides


    }
}
