/*
 * View model for a BooleanSignal's on/off value, labelled with the localized switch name. The
 * value is copied from the signal once, at construction. Setting Value to a different value
 * updates the copy, passes it to the signal and raises a change notification. Setting an equal
 * value does nothing.
 */
using System;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals.Digital
{
    public class BooleanSignalViewModel : OutputSignalViewModel
    {
        #region Private Fields

        private BooleanSignal _booleanSignal;
        private Boolean _value;

        #endregion Private Fields


        public BooleanSignalViewModel(BooleanSignal signal) : base(signal)
        {
            _booleanSignal = signal;
            _value = signal.Value;
        }


        #region Public Properties

        public Boolean Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    _booleanSignal.Value = value;
                    OnPropertyChanged(() => Value);
                }
            }
        }


        public override String LocalizedName
        {
            get { return LocalizedOutputControls.Switch; }
        }

        #endregion Public Properties
    }
}
