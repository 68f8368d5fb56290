using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.CounterModeViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    /// <summary>
    /// Represents a counter input channel
    /// </summary>
    public class CiChannelModel : InputChannelModel
    {
        /// <summary>
        /// Filled once in BuildCounterModes, in the order the hardware channel reports its
        /// supported sub-types.
        /// </summary>
        private IList<CounterMeasurementSubType> _supportedCounterModes;
        private CounterMeasurementSubType _selectedCounterMode;
        private CounterModeVmBase _selectedCounterModeViewModel;

        /// <summary>
        /// Holds one mode view model per supported sub-type, so switching modes reuses the same
        /// settings object instead of creating a new one; a duplicate sub-type from the channel
        /// makes Add throw.
        /// </summary>
        private Dictionary<CounterMeasurementSubType, CounterModeVmBase> _counterModeMap =
            new Dictionary<CounterMeasurementSubType, CounterModeVmBase>();


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CiChannelModel class.
        /// </summary>
        /// <param name="parentDevice"></param>
        /// <param name="channel"></param>
        /// <param name="channelGroup"></param>
        /// <param name="color"></param>
        public CiChannelModel(DeviceModel parentDevice, ULCiChannel channel, ULCiChannelGroup channelGroup, SolidColorBrush color)
            : base(parentDevice, channel, channelGroup, color)
        {
            // The data store must exist before BuildCounterModes runs, so that selecting the
            // initial mode can raise change notifications against a fully built channel.
            _data = new ChannelData();
            BuildCounterModes();
        }

        /// <summary>
        /// Initializes a new instance of the CiChannelModel class.
        /// </summary>
        /// <param name="properties"></param>
        public CiChannelModel(DeserializationResult properties)
            : base(properties)
        {
            _data = new ChannelData();
            BuildCounterModes();
        }
        #endregion

        protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            base.OnAcquisitionStateChanged(sender, e);

            // When the device arms, update the CurrentDataChannelModeUnits so we know what units
            // the current collection represents.
            if (e.NewState == ScanStatus.Armed)
            {
                // Capturing the units at arm time fixes what the collected samples mean, even if
                // the user changes the mode's units later.
                CurrentDataChannelModeUnits = SelectedCounterModeViewModel.SelectedUnits;
            }
        }

        protected override void OnFileLoadComplete(object sender, EventArgs e)
        {
            base.OnFileLoadComplete(sender, e);
            // A loaded file has no arm step, so the units are taken from the mode that
            // deserialization restored.
            CurrentDataChannelModeUnits = SelectedCounterModeViewModel.SelectedUnits;
        }

        private UnitsItem _currentDataChannelModeUnits;
        /// <summary>
        /// When the device arms, the CurrentDataChannelMode units gets updated so that
        /// it always represents the units in which the data in the data channel was acquired.
        /// No matter what the user does to the counter mode units afterward,
        /// the measurement units from the time of acquisition will always be known.
        /// </summary>
        public UnitsItem CurrentDataChannelModeUnits
        {
            get { return _currentDataChannelModeUnits; }
            set
            {
                if (_currentDataChannelModeUnits != value)
                {
                    _currentDataChannelModeUnits = value;
                    OnPropertyChanged("CurrentDataChannelModeUnits");
                }
            }
        }

        /// <summary>
        /// Casts assume the base stored a ULCiChannel and a ULCiChannelGroup; any other type throws
        /// InvalidCastException here.
        /// </summary>
        private void BuildCounterModes()
        {
            ULCiChannel halChannel = (ULCiChannel)HalChannel;
            ULCiChannelGroup ulCiChannelGroup = (ULCiChannelGroup)_channelGroup;

            _supportedCounterModes = new List<CounterMeasurementSubType>();
            foreach (CounterMeasurementSubType type in halChannel.SupportedCounterMeasurementSubTypes)
            {
                _supportedCounterModes.Add(type);
                switch (type)
                {
                    case CounterMeasurementSubType.Events:
                        _counterModeMap.Add(type, new EventsModeVm(
                            (ULEventCounterMeasurementSettings)halChannel.GetSettings(type)));
                        break;
                    case CounterMeasurementSubType.Frequency:
                        _counterModeMap.Add(type, new FrequencyModeVm(
                            (ULFrequencyCounterMeasurementSettings)halChannel.GetSettings(type)));
                        break;
                    case CounterMeasurementSubType.Period:
                        _counterModeMap.Add(type, new PeriodModeVm(
                            (ULPeriodCounterMeasurementSettings)halChannel.GetSettings(type)));
                        break;
                    case CounterMeasurementSubType.Pulse:
                        _counterModeMap.Add(type, new PulseWidthModeVm(
                            (ULPulseCounterMeasurementSettings)halChannel.GetSettings(type)));
                        break;
                    case CounterMeasurementSubType.Timing:
                        _counterModeMap.Add(type, new TimingModeVm(
                            (ULTimingCounterMeasurementSettings)halChannel.GetSettings(type)));
                        break;
                    // Every reported sub-type must have a view model, otherwise the map lookup for
                    // that mode would fail later, so an unknown value stops construction.
                    default:
                        throw new InvalidOperationException("Unknown CounterMeasurementSubType");
                }
            }
            // If the channel's selected sub-type equals the field's default, the setter does
            // nothing, so the view model is assigned explicitly on the next line.
            SelectedCounterMode = halChannel.SelectedCounterMeasurementSubType;
            // Throws KeyNotFoundException if the channel reports a selected sub-type that is not
            // in its supported list.
            SelectedCounterModeViewModel = _counterModeMap[SelectedCounterMode];
        }



        /// <summary>
        /// Read-only list of counter modes supported by this channel
        /// </summary>
        public IList<CounterMeasurementSubType> SupportedCounterModes
        {
            get { return _supportedCounterModes; }
        }

        /// <summary>
        /// The currently selected counter mode
        /// </summary>
        public CounterMeasurementSubType SelectedCounterMode
        {
            get { return _selectedCounterMode; }
            set
            {
                if (_selectedCounterMode != value)
                {
                    _selectedCounterMode = value;
                    OnPropertyChanged("SelectedCounterMode");
                    ((ULCiChannel)HalChannel).SelectedCounterMeasurementSubType = value;
                    // Only values present in the supported list are valid here; any other value
                    // throws KeyNotFoundException after the field and hardware channel have
                    // already changed.
                    SelectedCounterModeViewModel = _counterModeMap[value];
                }
            }
        }

        /// <summary>
        /// The view model that corresponds to the currently selected counter mode
        /// </summary>
        public CounterModeVmBase SelectedCounterModeViewModel
        {
            get { return _selectedCounterModeViewModel; }
            private set
            {
                if (_selectedCounterModeViewModel != value)
                {
                    _selectedCounterModeViewModel = value;
                    OnPropertyChanged("SelectedCounterModeViewModel");
                }
            }
        }
    }
}
