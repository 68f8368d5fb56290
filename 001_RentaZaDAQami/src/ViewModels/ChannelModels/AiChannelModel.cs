/*
 * Wraps one hardware analog-input channel for the UI. It builds lists of data rates, channel
 * modes, units and temperature sensor types from the HAL channel, and its setters write each user
 * choice back to that channel before raising PropertyChanged. Init fills these lists, either from
 * the hardware constructor or, for a deserialized channel, once its parent DeviceModel reports
 * that deserialization is complete. Custom units stay in sync through weak property-change
 * subscriptions on the selected UnitsItem, so later edits to its slope, intercept or name reach
 * the HAL channel. Incoming samples are scanned for OPEN_TC_VALUE, which sets OpenTcDetected until
 * the data is cleared.
 */
namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using MelvaVik;
    using Hal;
    using Hal.Enums;
    using Hal.UL.ChannelGroups;
    using Helpers;
    using ViewModels.ChannelModels.Data;
    using ViewModels.DeviceModels;
    using System.Windows.Media;
    using Hal.Channels;
    using System.Linq.Expressions;

    public class AiChannelModel : InputChannelModel
    {
        #region Private Fields

        /// <summary>
        /// Samples are compared to this with exact double equality in UpdateOpenTcDetected. A
        /// sample equal to it sets OpenTcDetected.
        /// </summary>
        private const double OPEN_TC_VALUE = -9999.0;

        /// <summary>
        /// These property names filter the PropertyChangedEventManager subscriptions on the
        /// selected UnitsItem, so each handler fires only for its own property.
        /// </summary>
        private const string SLOPE = "Slope";
        private const string INTERCEPT = "Intercept";
        private const string NAME = "Name";

        private DataRate _selectedDataRate;
        private List<DataRate> _supportedDataRates;
        private IList<TempSensorType> _supportedTempSensorTypes;
        private IList<ChannelMode> _supportedChannelModes;
        private ChannelMode _channelMode;
        private TempSensorType _selectedTempSensorType;

        /// <summary>
        /// _supportedUnits is the mutable store. SupportedUnits hands out only the read-only
        /// wrapper, so views see changes but cannot edit the list.
        /// </summary>
        private ObservableCollection<UnitsItem> _supportedUnits;
        private ReadOnlyObservableCollection<UnitsItem> _supportedUnitsAsReadOnly;

        #endregion

        /// <summary>
        /// This constructor is for the designer only. It throws outside design time and never calls
        /// Init, so every list stays null.
        /// </summary>
        public AiChannelModel()
            : base(null, null, null, null)
        {
            if (!IsDesignTime)
            {
                throw new Exception("Do not use this constructor outside of design time!");
            }

            _data = new ChannelData();
        }

        public AiChannelModel(DeviceModel parentDevice, IHalInputChannel channel, ULChannelGroup channelGroup, SolidColorBrush color)
            : base(parentDevice, channel, channelGroup, color)
        {
            _data = new ChannelData();
            Init();
        }

        /// <summary>
        /// Init is deferred to ParentNodeDeserializationComplete because it reads ParentDevice and
        /// the HAL channel.
        /// </summary>
        public AiChannelModel(DeserializationResult properties)
            : base(properties)
        { 
            _data = new ChannelData();
        }

        public override void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            base.ParentNodeDeserializationComplete(obj, fileVersion);

            // Only completion of a DeviceModel parent triggers Init. Other nodes that report
            // completion just pass through to the base.
            if (obj is DeviceModel)
            {
                Init();
            }
        }

        /// <summary>
        /// Data rates are gathered first but selected last, through SelectedDataRate, so the HAL's
        /// current rate is pushed back and announced after the other lists exist. defaultDataRate
        /// stays null when the channel is not an IDataRateChannel.
        /// </summary>
        private void Init()
        {
            _supportedDataRates = new List<DataRate>();
            DataRate defaultDataRate = null;

            if (_halChannel is IDataRateChannel)
            {
                IDataRateChannel channel = (IDataRateChannel) _halChannel;
                IList<double> dataRates = channel.SupportedDataRates;

                foreach (double dataRate in dataRates)
                {
                    double d = dataRate;
                    DataRate dr = new DataRate(d);
                    _supportedDataRates.Add(dr);
                }

                // The match uses exact double equality. If no supported rate equals the HAL's
                // selected rate, this yields null.
                defaultDataRate = _supportedDataRates.FirstOrDefault(item => item.Value == channel.SelectedDataRate);
            }

            // The half-group test uses integer division: with a group Count of 9 the limit is 4,
            // so channel 3 gets both modes and channel 4 gets only Differential, unless the device
            // has dedicated differential pins. When SupportsIndividualChannelModeConfig is false,
            // _supportedChannelModes stays null and _channelMode keeps its default.
            if (ParentDevice.SupportsIndividualChannelModeConfig)
            {
                // Channel modes apply to single-ended channels. In differential mode we will hide the unavailable channels in this channel group.
                // (i.e. when in differential mode in a channel group starting at 0, 0 to 7 will show, 8 to 15 will be hidden.)
                if (ParentDevice.DedicatedDifferentialPins || ChannelNumber < _channelGroup.Count / 2)
                {
                    _supportedChannelModes = new[] { ChannelMode.Differential, ChannelMode.SingleEnded };
                    // On this path the HAL channel must implement IVoltageInChannel, or the cast
                    // throws.
                    _channelMode = ((IVoltageInChannel) _halChannel).ChannelMode;
                }
                else
                {
                    _supportedChannelModes = new[] { ChannelMode.Differential };
                    // The forced mode is stored only in the field. Nothing is written to the HAL
                    // channel here.
                    _channelMode = ChannelMode.Differential;
                }
            }

            // LC_DAQAMI-497 specifies that user selectable units should show for the Voltage mode channel
            Util.InvokeOnUIThread(() =>
                {
                    // The collections are created through Util.InvokeOnUIThread at Send priority.
                    // UpdateUnitsItemsFromHal fills them right after, so it relies on them
                    // existing once the invoke returns.
                    _supportedUnits = new ObservableCollection<UnitsItem>();
                    _supportedUnitsAsReadOnly = new ReadOnlyObservableCollection<UnitsItem>(_supportedUnits);
                }, System.Windows.Threading.DispatcherPriority.Send);
            UpdateUnitsItemsFromHal();

            if (_halChannel is ITemperatureChannel)
            {
                ITemperatureChannel channel = (ITemperatureChannel) _halChannel;
                _supportedTempSensorTypes = channel.SupportedTempSensorTypes;
                // This goes through the setter, which writes the same value back to the HAL and
                // raises PropertyChanged, but only if the value differs from the field's default.
                SelectedTempSensorType = channel.SelectedTempSensorType;
            }

            SelectedDataRate = defaultDataRate;
        }

        #region Public

        public IList<ChannelMode> SupportedChannelModes
        {
            get { return _supportedChannelModes; }
        }

        public ChannelMode ChannelMode
        {
            get { return _channelMode; } 
            set
            {
                // The HAL channel receives the mode only when it is a voltage-input channel.
                // Otherwise only the field and the event change.
                if (_channelMode != value)
                {
                    _channelMode = value;

                    if (_halChannel is IVoltageInChannel)
                    {
                        ((IVoltageInChannel) _halChannel).ChannelMode = value;
                    }

                    OnPropertyChanged("ChannelMode");
                }
            }
        }

        public override MeasurementType SelectedMeasurementType
        {
            get
            {
                return base.SelectedMeasurementType;
            }
            set
            {
                if (base.SelectedMeasurementType != value)
                {
                    // After the base changes the measurement type, the units list and selection
                    // are rebuilt from whatever the HAL channel now reports.
                    base.SelectedMeasurementType = value;
                    OnPropertyChanged(P.GetName(() => this.SelectedMeasurementType));
                    UpdateUnitsItemsFromHal();
                }
            }
        }

        public override ReadOnlyObservableCollection<UnitsItem> SupportedUnits
        {
            get
            {
                return _supportedUnitsAsReadOnly;
            }
        }

        /// <summary>
        /// Only meant to be called after switching HAL channels.
        /// </summary>
        private void UpdateUnitsItemsFromHal()
        {
            // LC_DAQAMI-497 specifies that user selectable units should show for the Voltage mode channel
            IList<Units> halSupportedUnits = _halChannel.SupportedUnits;
            // Each HAL unit becomes a UnitsItem. Units.Custom maps to the shared UnitsItem.Custom
            // placeholder instead of a new item.
            List<UnitsItem> viewModelSupportedUnits = new List<UnitsItem>();
            foreach (Units unit in halSupportedUnits)
            {
                if (unit == Units.Custom)
                {
                    viewModelSupportedUnits.Add(UnitsItem.Custom);
                }
                else
                {
                    UnitsItem item = new UnitsItem(unit);
                    viewModelSupportedUnits.Add(item);
                }
            }

            Units halSelectedUnits = _halChannel.SelectedUnits;

            // When the HAL is already on Custom, a second Custom item carrying the HAL's label,
            // slope and intercept is appended and selected. For example, if the HAL supports X and
            // Custom with Custom selected, the list becomes X, the placeholder, then the new item,
            // and the third entry is selected.
            if (halSelectedUnits == Units.Custom)
            {
                UnitsItem item = new UnitsItem(Units.Custom);
                item.Name = _halChannel.CustomUnitsLabel;
                item.Slope = _halChannel.CustomSlope;
                item.Intercept = _halChannel.CustomIntercept;
                viewModelSupportedUnits.Add(item);

                // The collection is cleared and refilled in place rather than replaced, so the
                // read-only wrapper already handed to views stays valid.
                _supportedUnits.Clear();
                foreach (UnitsItem guy in viewModelSupportedUnits)
                {
                    _supportedUnits.Add(guy);
                }

                SelectedUnits = item;
            }
            else
            {
                _supportedUnits.Clear();
                foreach (UnitsItem guy in viewModelSupportedUnits)
                {
                    _supportedUnits.Add(guy);
                }

                // This selects the first item whose UnitsType matches the HAL's selection, or null
                // if none does.
                SelectedUnits = SupportedUnits.FirstOrDefault(item => item.UnitsType == halSelectedUnits);
            }

        }

        public override UnitsItem SelectedUnits
        {
            get
            {
                return base.SelectedUnits;
            }
            set
            {
                if (base.SelectedUnits != value)
                {
                    // The old item is unsubscribed first, so at most one UnitsItem forwards edits
                    // to the HAL at a time.
                    UnitsItem oldVal = base.SelectedUnits;
                    if (oldVal != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsSlopeChanged, SLOPE);
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsInterceptChanged, INTERCEPT);
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsNameChanged, NAME);
                    }

                    if (value != null)
                    {
                        // The HAL's units type is set before any custom values are copied.
                        _halChannel.SelectedUnits = value.UnitsType;

                        // For Custom units, each value is copied to the HAL and then watched.
                        // PropertyChangedEventManager uses weak subscriptions, so later edits on
                        // the item reach the handlers below without the item keeping this model
                        // alive.
                        if (value.UnitsType == Units.Custom)
                        {
                            _halChannel.CustomSlope = value.Slope;
                            PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsSlopeChanged, SLOPE);
                            _halChannel.CustomIntercept = value.Intercept;
                            PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsInterceptChanged, INTERCEPT);
                            _halChannel.CustomUnitsLabel = value.Name;
                            PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsNameChanged, NAME);

                            // User-defined custom units will have a UnitType of Custom. There can only be one such unit in this list, however. LC_DAQAMI-497
                            // Their units will be defined by the custom units controls that go with a channel.
                            if (value != UnitsItem.Custom && !SupportedUnits.Contains(value))
                            {
                                // A user-defined Custom item that is not yet listed is added so
                                // the list can show the selection. The shared placeholder is never
                                // added a second time.
                                _supportedUnits.Add(value);
                            }
                        }
                    }

                    // The base value is updated only after the HAL has been written.
                    base.SelectedUnits = value;
                }
            }
        }

        public IList<Range> SupportedRanges
        {
            get
            {
                // Channels that are not voltage inputs get null, so bindings must tolerate a
                // missing list.
                if (!(_halChannel is IVoltageInChannel))
                {
                    return null;
                }

                return ((IVoltageInChannel) _halChannel).SupportedRanges;
            }
        }

        public void UpdateSupportedRangesToMatchHal()
        {
            if (_halChannel is IVoltageInChannel)
            {
                // Raising the change makes bindings re-read the list from the HAL. The first range
                // is then selected, which requires the list to be non-empty.
                OnPropertyChanged(P.GetName(() => SupportedRanges));
                SelectedRange = SupportedRanges[0]; 
            }
        }

        public Range SelectedRange
        {
            get
            {
                // There is no backing field: the getter and setter go straight to the HAL, so the
                // value always reflects the HAL's current range. Non-voltage channels read null
                // and ignore writes.
                if (!(_halChannel is IVoltageInChannel))
                {
                    return null;
                }

                return ((IVoltageInChannel) _halChannel).SelectedRange;
            }

            set
            {
                if (!(_halChannel is IVoltageInChannel))
                {
                    return;
                }

                if (((IVoltageInChannel) _halChannel).SelectedRange != value)
                {
                    ((IVoltageInChannel) _halChannel).SelectedRange = value;
                    OnPropertyChanged(P.GetName(() => SelectedRange));
                }
            }
        }

        public IList<ThermocoupleType> SupportedThermocoupleTypes
        {
            get
            {
                // Channels that are not temperature channels return null.
                if (!(_halChannel is ITemperatureChannel))
                {
                    return null;
                }

                return ((ITemperatureChannel) _halChannel).SupportedTCTypes;
            }
        }

        public ThermocoupleType SelectedThermocoupleType
        {
            get
            {
                // Non-temperature channels read the enum's default and ignore writes.
                if (!(_halChannel is ITemperatureChannel))
                {
                    return default(ThermocoupleType);
                }

                return ((ITemperatureChannel) _halChannel).SelectedTCType;
            }

            set
            {
                if (!(_halChannel is ITemperatureChannel))
                {
                    return;
                }

                if (((ITemperatureChannel) _halChannel).SelectedTCType != value)
                {
                    ((ITemperatureChannel) _halChannel).SelectedTCType = value;
                    OnPropertyChanged(P.GetName(() => SelectedThermocoupleType));
                }
            }
        }

        public IList<TempSensorType> SupportedTempSensorTypes
        {
            get
            {
                return _supportedTempSensorTypes;
            }
        }

        public TempSensorType SelectedTempSensorType
        {
            get
            {
                return _selectedTempSensorType;
            }

            set
            {
                // Unlike the thermocouple type, this value is cached in a field. The equality
                // check runs before the channel-type check, so on a non-temperature channel the
                // field stays unchanged and no event fires.
                if (_selectedTempSensorType != value)
                {
                    if (!(_halChannel is ITemperatureChannel))
                    {
                        return;
                    }

                    ((ITemperatureChannel) _halChannel).SelectedTempSensorType = value;
                    _selectedTempSensorType = value;
                    OnPropertyChanged(P.GetName(() => SelectedTempSensorType));
                }
            }
        }

        public IList<DataRate> SupportedDataRates
        {
            get { return _supportedDataRates; }
        }

        public DataRate SelectedDataRate
        {
            get { return _selectedDataRate; }
            set
            {
                // For a data-rate channel, the setter copies value.Value to the HAL and so needs a
                // non-null DataRate. For other channels only the field and the event change.
                if (_selectedDataRate != value)
                {
                    _selectedDataRate = value;

                    if (_halChannel is IDataRateChannel)
                    {
                        ((IDataRateChannel) _halChannel).SelectedDataRate = value.Value;
                    }

                    OnPropertyChanged(P.GetName(() => SelectedDataRate));
                }
            }
        }

        private void OnSelectedUnitsInterceptChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each handler reads the current SelectedUnits rather than the sender. This works
            // because only the selected item is subscribed.
            if (SelectedUnits.UnitsType == Units.Custom)
            {
                _halChannel.CustomIntercept = SelectedUnits.Intercept;
            }
        }

        private void OnSelectedUnitsNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike its siblings, this handler has no Custom check. It is only subscribed while
            // the selection is Custom.
            _halChannel.CustomUnitsLabel = SelectedUnits.Name;
        }

        private void OnSelectedUnitsSlopeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedUnits.UnitsType == Units.Custom)
            {
                _halChannel.CustomSlope = SelectedUnits.Slope;
            }
        }

        #endregion

        protected override void DataCleared()
        {
            // This is the only place here that resets the open flag.
            base.DataCleared();
            OpenTcDetected = false;
        }
        protected override void DataAdded(IList<double> data)
        {
            // Both DataAdded overloads let the base handle the batch first, then scan the same
            // samples.
            base.DataAdded(data);
            UpdateOpenTcDetected(data);
        }

        protected override void DataAdded(IList<double> data, IList<double> timeStamps)
        {
            base.DataAdded(data, timeStamps);
            UpdateOpenTcDetected(data);
        }

        /// <summary>
        /// Samples are scanned only in Temperature measurement. The first sample equal to
        /// OPEN_TC_VALUE sets the flag on the UI thread and stops the scan. For example, in a batch
        /// of 1.5, OPEN_TC_VALUE, 2.0, the scan stops at the second sample. A batch without a match
        /// leaves an earlier true flag as it is.
        /// </summary>
        private void UpdateOpenTcDetected(IList<double> data)
        {
            if(SelectedMeasurementType == MeasurementType.Temperature)
            {
                foreach (double d in data)
                {
                    double value = d;
                    if(value == OPEN_TC_VALUE)
                    {
                        Action task = () => { OpenTcDetected = true; };
                        Util.InvokeOnUIThread(task, System.Windows.Threading.DispatcherPriority.Send);
                        return;
                    }
                }
            }
        }

        private bool _openTcDetected;
        public bool OpenTcDetected
        {
            get { return _openTcDetected; }
            set
            {
                // The change event is raised only on a real transition.
                if (_openTcDetected != value)
                {
                    _openTcDetected = value;
                    OnPropertyChanged(() => OpenTcDetected);
                }
            }
        }

    }
}
