/*
 * Keeps the start and stop trigger choices for an acquisition and derives two status texts from
 * the selected stop trigger and the scan rates of the configured devices. Each
 * TriggerViewModelCollection mirrors the HAL device manager's available start or stop triggers as
 * sorted view models and writes the user's choice back to the HAL. The outer view model uses weak
 * event managers to listen to several sources: the configured device list, each device's active
 * channels, group scan rates and composite pacer type, digital channel IsActive and Direction, and
 * the selected stop trigger's SampleCount, Subsystem and Device. Each of those handlers calls
 * UpdateStopTriggerTimeText, which recomputes AcquisitionRunTimeText, AcqTimeTextIsError,
 * DisplayTimeText and ShowDisplayTimeText for binding.
 */
using MelvaVik;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels.ChannelGroups;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ConfigPanel.Triggers;
using RentaZa.DAQami.ViewModels.DeviceModels;
using NationalInstruments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Tabs
{
    /// <summary>
    /// Serialized through IGalsarenSerializable. GetSerializableProperties writes both collections
    /// under SerializerKeys, and the DeserializationResult constructor reads them back under the
    /// same keys before running the shared Init.
    /// </summary>
    public class TriggersConfigTabViewModel : ViewModel, IGalsarenSerializable
    {
        #region Serializer Keys

        /// <summary>
        /// Key names shared by GetSerializableProperties and the deserializing constructor;
        /// renaming one stops data saved under the old name from being found.
        /// </summary>
        private static class SerializerKeys
        {
            public const string StartTrigger = "StartTrigger";
            public const string StopTrigger = "StopTrigger";
        }

        #endregion



        /// <summary>
        /// Read once from the current culture when the type is initialized, so a later culture
        /// change does not alter the format.
        /// </summary>
        private static readonly string _decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        private static readonly string _timeSeparator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;

        /// <summary>
        /// Each separator is preceded by a backslash so a TimeSpan-style custom format treats it as
        /// a literal; with a '.' decimal separator and ':' time separator this gives
        /// dd\.hh\:mm\:ss, that is days, hours, minutes and seconds.
        /// </summary>
        private static readonly string _timeFormat = @"dd\" + _decimalSeparator + @"hh\" + _timeSeparator + @"mm\" + _timeSeparator + @"ss";

        private bool _showDisplayTimeText;
        private string _displayTimeText;

        private string _acquisitionRunTimeText;

        /// <summary>
        /// Set only in the constructors and exposed through StartTrigger and StopTrigger; the stop
        /// collection's SelectedTrigger drives both time texts.
        /// </summary>
        private readonly TriggerViewModelCollection _startTrigger;
        private readonly TriggerViewModelCollection _stopTrigger;

        /// <summary>
        /// Remembers the stop trigger whose SampleCount, Subsystem and Device events are currently
        /// subscribed, so RemoveStopTriggerSubscriptions can detach from it after the collection
        /// has already moved on to a new selection.
        /// </summary>
        private TriggerViewModel _selectedStopTrigger;
        private bool _acqTimeTextIsError;

        /// <summary>
        /// Builds fresh collections bound to the given HAL; the true flag marks the start
        /// collection and false the stop collection.
        /// </summary>
        public TriggersConfigTabViewModel(HalBase hal)
        {
            _startTrigger = new TriggerViewModelCollection(true, hal);
            _stopTrigger = new TriggerViewModelCollection(false, hal);

            Init();
        }

        /// <summary>
        /// Restores both collections from saved properties; Init uses _stopTrigger immediately, so
        /// the stop collection has to be available from the properties.
        /// </summary>
        public TriggersConfigTabViewModel(DeserializationResult properties)
        {
            _startTrigger = properties.GetValue<TriggerViewModelCollection>(SerializerKeys.StartTrigger);
            _stopTrigger = properties.GetValue<TriggerViewModelCollection>(SerializerKeys.StopTrigger);

            Init();
        }

        /// <summary>
        /// Shared tail of both constructors. The current stop trigger is captured and subscribed,
        /// and the texts are computed once before the device and selection handlers are attached,
        /// so the texts are filled in from construction even if no event ever fires.
        /// </summary>
        private void Init()
        {
            _selectedStopTrigger = _stopTrigger.SelectedTrigger;

            AddStopTriggerSubscriptions();
            UpdateStopTriggerTimeText();

            // Weak registration, so the device manager's collection does not keep this view model
            // alive.
            CollectionChangedEventManager.AddHandler(App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);
            // Restricted to the SelectedTrigger property name, so other property changes of the
            // stop collection are ignored.
            PropertyChangedEventManager.AddHandler(_stopTrigger, OnSelectedStopTriggerChanged, "SelectedTrigger");
        }

        /// <summary>
        /// Only the two collections are stored; the texts are derived data and are rebuilt by Init
        /// after loading.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                { SerializerKeys.StartTrigger, StartTrigger },
                { SerializerKeys.StopTrigger, StopTrigger },
            };
        }

        /// <summary>
        /// Runs when the stop collection's SelectedTrigger changes. The texts are recomputed first
        /// from the new selection, then the handlers move from the trigger held in
        /// _selectedStopTrigger to the new one. The old handlers must be removed before
        /// _selectedStopTrigger is overwritten, or the previous trigger would keep raising updates.
        /// </summary>
        private void OnSelectedStopTriggerChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();

            RemoveStopTriggerSubscriptions();

            _selectedStopTrigger = _stopTrigger.SelectedTrigger;

            AddStopTriggerSubscriptions();
        }

        public TriggerViewModelCollection StartTrigger
        {
            get { return _startTrigger; }
        }

        public TriggerViewModelCollection StopTrigger
        {
            get { return _stopTrigger; }
        }

        #region Device Change Subscription Methods

        /// <summary>
        /// Keeps per-device subscriptions in step with the configured device list. Add, Remove and
        /// Replace act on the first item of NewItems or OldItems; Reset subscribes every device now
        /// in the list and removes nothing.
        /// </summary>
        private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddDeviceSubscriptions((DeviceModel)e.NewItems[0]);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveDeviceSubscriptions((DeviceModel)e.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    AddDeviceSubscriptions((DeviceModel)e.NewItems[0]);
                    RemoveDeviceSubscriptions((DeviceModel)e.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    foreach (DeviceModel device in App.Services.DeviceManager.ConfiguredDevices)
                    {
                        AddDeviceSubscriptions(device);
                    }
                    break;
            }

            // Recomputed after every action, including Move, because both texts read device state
            // directly.
            UpdateStopTriggerTimeText();
        }

        #endregion

        #region Update Time Text Display Methods

        /// <summary>
        /// Single entry point for every event handler. The run-time text and the display-time text
        /// set separate properties, so neither depends on the other having run first.
        /// </summary>
        private void UpdateStopTriggerTimeText()
        {
            UpdateAcqTimeText();
            UpdateDisplayTimeText();
        }

        /// <summary>
        /// Computes how long a sample-count stop trigger lets the acquisition run, or the reason it
        /// cannot. A manual stop trigger shows the AcquisitionRunUntilStopButton resource, and any
        /// other trigger type clears the text and resets the error flag.
        /// </summary>
        private void UpdateAcqTimeText()
        {
            TriggerViewModel stopTrigger = StopTrigger.SelectedTrigger;

            if (stopTrigger is SampleCountStopTriggerViewModel)
            {
                SampleCountStopTriggerViewModel st = (SampleCountStopTriggerViewModel)stopTrigger;

                int sampleCount = st.SampleCount;
                DeviceModel triggerDevice = st.Device;

                // A sample-count trigger without a device yields empty text; AcqTimeTextIsError
                // keeps its previous value on this path.
                if (triggerDevice == null)
                {
                    AcquisitionRunTimeText = string.Empty;
                    return;
                }

                // Both flags start true and are cleared only when the trigger's subsystem is found
                // on the device. A Subsystem value other than AnalogIn, DigitalIn or CounterIn
                // therefore falls through to the invalid-subsystem message.
                double maxScanRate = 0;
                bool showInvalidSubsystemText = true;
                bool showInvalidClockSourceText = true;

                CompositeChannelGroupViewModel composite = triggerDevice.ChannelGroups.Composite;
                ChannelGroupViewModel analog = triggerDevice.ChannelGroups.Analog;
                ChannelGroupViewModel digital = triggerDevice.ChannelGroups.Digital;
                ChannelGroupViewModel counter = triggerDevice.ChannelGroups.Counter;

                // With composite pacing every subsystem shares the composite group's rate, taken
                // before the switch; the switch only checks that the trigger's subsystem group
                // exists and has an active channel of its kind.
                if ((composite != null) && (composite.PacerType == InputPacerType.Composite))
                {
                    maxScanRate = composite.RequestedScanRate;
                    switch (st.Subsystem)
                    {
                        case ChannelGroupType.AnalogIn:
                            if (analog != null)
                            {
                                showInvalidSubsystemText = false;

                                if (triggerDevice.ActiveChannels.Any(channel => channel is AiChannelModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                        case ChannelGroupType.DigitalIn:
                            if (digital != null)
                            {
                                showInvalidSubsystemText = false;

                                // The digital subsystem counts as clocked if any individual
                                // digital channel or any digital port is active.
                                if (triggerDevice.ActiveChannels.Any(channel => channel is DigitalChannelModel) ||
                                    triggerDevice.ActiveChannels.Any(channel => channel is DigitalPortModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                        case ChannelGroupType.CounterIn:
                            if (counter != null)
                            {
                                showInvalidSubsystemText = false;

                                if (triggerDevice.ActiveChannels.Any(channel => channel is CiChannelModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Without composite pacing the rate comes from the group matching the
                    // trigger's subsystem, and maxScanRate stays 0 if that group is missing.
                    switch (st.Subsystem)
                    {
                        case ChannelGroupType.AnalogIn:
                            if (analog != null)
                            {
                                maxScanRate = analog.RequestedScanRate;
                                showInvalidSubsystemText = false;

                                if (triggerDevice.ActiveChannels.Any(channel => channel is AiChannelModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                        case ChannelGroupType.DigitalIn:
                            if (digital != null)
                            {
                                maxScanRate = digital.RequestedScanRate;
                                showInvalidSubsystemText = false;

                                if (triggerDevice.ActiveChannels.Any(channel => channel is DigitalChannelModel) ||
                                    triggerDevice.ActiveChannels.Any(channel => channel is DigitalPortModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                        case ChannelGroupType.CounterIn:
                            if (counter != null)
                            {
                                maxScanRate = counter.RequestedScanRate;
                                showInvalidSubsystemText = false;

                                if (triggerDevice.ActiveChannels.Any(channel => channel is CiChannelModel))
                                {
                                    showInvalidClockSourceText = false;
                                }
                            }
                            break;
                    }
                }

                // A missing group takes precedence over a missing active channel; either error
                // ends the method with the error flag set.
                if (showInvalidSubsystemText)
                {
                    AcquisitionRunTimeText = LocalizedConfigPanel.InvalidSubsystem;
                    AcqTimeTextIsError = true;
                    return;
                }

                if (showInvalidClockSourceText)
                {
                    AcquisitionRunTimeText = LocalizedConfigPanel.InvalidHardwareClockedSubsystemWarning;
                    AcqTimeTextIsError = true;
                    return;
                }

                if (maxScanRate != 0)
                {
                    // The span covers sampleCount - 1 intervals between samples, in seconds; for
                    // example 1001 samples at 1000 samples/s give 1000 / 1000 = 1 second. A zero
                    // rate never reaches this line.
                    PrecisionTimeSpan ts = new PrecisionTimeSpan(((sampleCount - 1)/maxScanRate));
                    AcquisitionRunTimeText = LocalizedConfigPanel.AcquisitionRunTime + " " + TimeFormatter.ToString(ts, _timeFormat, 3);
                    AcqTimeTextIsError = false;
                }
                else
                {
                    // A zero rate, for example a group whose RequestedScanRate is 0, shows no text
                    // but is not treated as an error.
                    AcquisitionRunTimeText = string.Empty;
                    AcqTimeTextIsError = false;
                }
            }
            else if (stopTrigger is ManualTriggerViewModel)
            {
                AcquisitionRunTimeText = LocalizedConfigPanel.AcquisitionRunUntilStopButton;
                AcqTimeTextIsError = false;
            }
            else
            {
                AcquisitionRunTimeText = string.Empty;
                AcqTimeTextIsError = false;
            }
        }

        /// <summary>
        /// Computes a second time text. It can be shown only for a sample-count stop trigger with
        /// more than 1,000,000 samples, or for a manual stop trigger, and is hidden for every other
        /// trigger type. In both shown cases the time is 999999 samples divided by the fastest
        /// running scan rate.
        /// </summary>
        private void UpdateDisplayTimeText()
        {
            TriggerViewModel stopTrigger = StopTrigger.SelectedTrigger;

            if (stopTrigger is SampleCountStopTriggerViewModel)
            {
                SampleCountStopTriggerViewModel st = (SampleCountStopTriggerViewModel)stopTrigger;
                DeviceModel triggerDevice = st.Device;

                // With no device there is no rate to use, so the text is hidden and cleared.
                if (triggerDevice == null)
                {
                    ShowDisplayTimeText = false;
                    DisplayTimeText = string.Empty;
                    return;
                }

                ReadOnlyObservableCollection<ChannelModel> activeChannels = triggerDevice.ActiveChannels;
                ChannelGroupCollectionViewModel activeChannelGroups = triggerDevice.ChannelGroups;
                double runningScanRate;

                // Composite pacing uses the composite rate without looking at which channels are
                // active.
                CompositeChannelGroupViewModel composite = triggerDevice.ChannelGroups.Composite;
                if ((composite != null) && (composite.PacerType == InputPacerType.Composite))
                {
                    runningScanRate = composite.RequestedScanRate;
                }
                else
                {
                    // Otherwise each subsystem contributes its group's RequestedScanRate only when
                    // it has a running input, and NegativeInfinity when it does not.
                    double runningAnalogScanRate = double.NegativeInfinity;
                    if (activeChannels.Any(channel => channel is AiChannelModel))
                    {
                        runningAnalogScanRate = activeChannelGroups.Analog.RequestedScanRate;
                    }

                    double runningDigitalScanRate = double.NegativeInfinity;
                    // Digital counts only when some active DigitalPortModel has at least one
                    // channel that is both active and an input; ports with only output channels do
                    // not count.
                    if (activeChannels.Any(channel => channel is DigitalPortModel && ((DigitalPortModel)channel).Channels.Any(digChan => digChan.IsActive && digChan.Direction == IODirection.Input)))
                    {
                        runningDigitalScanRate = activeChannelGroups.Digital.RequestedScanRate;
                    }

                    double runningCounterScanRate = double.NegativeInfinity;
                    if (activeChannels.Any(channel => channel is CiChannelModel))
                    {
                        runningCounterScanRate = activeChannelGroups.Counter.RequestedScanRate;
                    }

                    // The three candidates are combined by MathUtils.Max; a NegativeInfinity
                    // result below is treated as no running input subsystem.
                    runningScanRate = MathUtils.Max(runningAnalogScanRate, runningDigitalScanRate, runningCounterScanRate);
                }

                // Reached when composite pacing is off and no subsystem contributed a rate; the
                // text is hidden.
                if (double.IsNegativeInfinity(runningScanRate))
                {
                    DisplayTimeText = string.Empty;
                    ShowDisplayTimeText = false;
                    return;
                }

                int sampleCount = st.SampleCount;
                // Strictly greater, so exactly 1,000,000 samples keeps the text hidden.
                if (sampleCount > 1000000)
                {
                    // The shown span is based on 999999 samples, not on sampleCount; for example
                    // 2,000,000 samples at 1000 samples/s show 999999 / 1000 = 999.999 seconds.
                    PrecisionTimeSpan ts = new PrecisionTimeSpan(999999 / runningScanRate);
                    ShowDisplayTimeText = true;
                    DisplayTimeText = LocalizedConfigPanel.DisplayTimeText + " " + TimeFormatter.ToString(ts, _timeFormat, 3);
                }
                else
                {
                    ShowDisplayTimeText = false;
                    DisplayTimeText = string.Empty;
                }
            }
            else if (stopTrigger is ManualTriggerViewModel)
            {
                // A manual stop has no sample count and no single device, so the rate is the
                // fastest over all configured devices, each computed as in the branch above.
                // Starting at NegativeInfinity means an empty device list leaves the text hidden.
                double maxRate = double.NegativeInfinity;

                foreach (DeviceModel device in App.Services.DeviceManager.ConfiguredDevices)
                {
                    ReadOnlyObservableCollection<ChannelModel> activeChannels = device.ActiveChannels;
                    ChannelGroupCollectionViewModel activeChannelGroups = device.ChannelGroups;
                    double runningScanRateForDevice;

                    CompositeChannelGroupViewModel composite = device.ChannelGroups.Composite;
                    if ((composite != null) && (composite.PacerType == InputPacerType.Composite))
                    {
                        runningScanRateForDevice = composite.RequestedScanRate;
                    }
                    else
                    {
                        double runningAnalogScanRateForDevice = double.NegativeInfinity;
                        if (activeChannels.Any(channel => channel is AiChannelModel))
                        {
                            runningAnalogScanRateForDevice = activeChannelGroups.Analog.RequestedScanRate;
                        }

                        double runningDigitalScanRateForDevice = double.NegativeInfinity;
                        if (activeChannels.Any(channel => channel is DigitalPortModel && ((DigitalPortModel)channel).Channels.Any(digChan => digChan.IsActive && digChan.Direction == IODirection.Input)))
                        {
                            runningDigitalScanRateForDevice = activeChannelGroups.Digital.RequestedScanRate;
                        }

                        double runningCounterScanRateForDevice = double.NegativeInfinity;
                        if (activeChannels.Any(channel => channel is CiChannelModel))
                        {
                            runningCounterScanRateForDevice = activeChannelGroups.Counter.RequestedScanRate;
                        }

                        runningScanRateForDevice = MathUtils.Max(runningAnalogScanRateForDevice, runningDigitalScanRateForDevice, runningCounterScanRateForDevice);
                    }

                    // Keeps the fastest device rate; a device with nothing running stays at
                    // NegativeInfinity and never replaces a real rate.
                    if (runningScanRateForDevice > maxRate)
                    {
                        maxRate = runningScanRateForDevice;
                    }
                }

                // Here a zero or negative rate is also hidden, so 999999 is never divided by zero
                // on this path.
                if (double.IsNegativeInfinity(maxRate) || maxRate <= 0.0)
                {
                    DisplayTimeText = string.Empty;
                    ShowDisplayTimeText = false;
                }
                else
                {
                    // For example, a fastest device at 10000 samples/s gives 999999 / 10000 =
                    // 99.9999 seconds.
                    PrecisionTimeSpan ts = new PrecisionTimeSpan(999999 / maxRate);
                    ShowDisplayTimeText = true;
                    DisplayTimeText = LocalizedConfigPanel.DisplayTimeText + " " + TimeFormatter.ToString(ts, _timeFormat, 3);
                }
            }
            else
            {
                ShowDisplayTimeText = false;
                DisplayTimeText = string.Empty;
            }
        }

        #endregion

        #region Device and Channel Subscription Methods

        /// <summary>
        /// Attaches the per-device sources that can change a time text. These are the active
        /// channel list, any group's requested scan rate (raised by the ChannelGroups collection)
        /// and, when the device has a composite group, its PacerType. Channel-level handlers are
        /// attached only from OnActiveChannelsChanged.
        /// </summary>
        private void AddDeviceSubscriptions(DeviceModel device)
        {
            CollectionChangedEventManager.AddHandler(device.ActiveChannels, OnActiveChannelsChanged);
            WeakEventManager<ChannelGroupCollectionViewModel, ScanRateChangedEventArgs>.AddHandler(device.ChannelGroups, "ChannelGroupRequestedScanRateChanged", OnChannelGroupRequestedScanRateChanged);

            CompositeChannelGroupViewModel composite = device.ChannelGroups.Composite;
            if (composite != null)
            {
                PropertyChangedEventManager.AddHandler(composite, OnCompositePacerTypeChanged, "PacerType");
            }
        }

        private void OnCompositePacerTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        /// <summary>
        /// Mirror of AddDeviceSubscriptions; each RemoveHandler uses the same source, event name
        /// and handler as its AddHandler call so the weak manager can find the registration.
        /// </summary>
        private void RemoveDeviceSubscriptions(DeviceModel device)
        {
            CollectionChangedEventManager.RemoveHandler(device.ActiveChannels, OnActiveChannelsChanged);
            WeakEventManager<ChannelGroupCollectionViewModel, ScanRateChangedEventArgs>.RemoveHandler(device.ChannelGroups, "ChannelGroupRequestedScanRateChanged", OnChannelGroupRequestedScanRateChanged);

            CompositeChannelGroupViewModel composite = device.ChannelGroups.Composite;
            if (composite != null)
            {
                PropertyChangedEventManager.RemoveHandler(composite, OnCompositePacerTypeChanged, "PacerType");
            }
        }

        /// <summary>
        /// Keeps digital-channel subscriptions in step with one device's ActiveChannels. Add,
        /// Remove and Replace take the first changed item, and Reset subscribes every channel in
        /// the sender, which is the ActiveChannels collection cast to IList&lt;ChannelModel&gt;.
        /// </summary>
        private void OnActiveChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddChannelSubscriptions((ChannelModel)e.NewItems[0]);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveChannelSubscriptions((ChannelModel)e.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    AddChannelSubscriptions((ChannelModel)e.NewItems[0]);
                    RemoveChannelSubscriptions((ChannelModel)e.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    foreach (ChannelModel channel in ((IList<ChannelModel>)sender))
                    {
                        AddChannelSubscriptions(channel);
                    }
                    break;
            }

            UpdateStopTriggerTimeText();
        }

        /// <summary>
        /// Only digital ports get per-channel handlers, because a port's active input channels
        /// decide whether the digital rate counts in UpdateDisplayTimeText; for other channel types
        /// the ActiveChannels change itself triggers the update.
        /// </summary>
        private void AddChannelSubscriptions(ChannelModel channel)
        {
            if (channel is DigitalPortModel)
            {
                DigitalPortModel digitalPort = (DigitalPortModel)channel;
                foreach (DigitalChannelModel digitalChannel in digitalPort.Channels)
                {
                    PropertyChangedEventManager.AddHandler(digitalChannel, OnDigitalChannelIsActiveChanged, "IsActive");
                    PropertyChangedEventManager.AddHandler(digitalChannel, OnChannelDirectionChanged, "Direction");
                }
            }
        }

        /// <summary>
        /// Detaches exactly what AddChannelSubscriptions attached, walking the same port's
        /// Channels.
        /// </summary>
        private void RemoveChannelSubscriptions(ChannelModel channel)
        {
            if (channel is DigitalPortModel)
            {
                DigitalPortModel digitalPort = (DigitalPortModel)channel;
                foreach (DigitalChannelModel digitalChannel in digitalPort.Channels)
                {
                    PropertyChangedEventManager.RemoveHandler(digitalChannel, OnDigitalChannelIsActiveChanged, "IsActive");
                    PropertyChangedEventManager.RemoveHandler(digitalChannel, OnChannelDirectionChanged, "Direction");
                }
            }
        }

        /// <summary>
        /// IsActive and Direction both feed the active-input test on digital ports, so either
        /// change can switch the digital rate in or out.
        /// </summary>
        private void OnDigitalChannelIsActiveChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        private void OnChannelDirectionChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        /// <summary>
        /// Raised by a device's ChannelGroups when any group's requested rate changes; rates feed
        /// both texts.
        /// </summary>
        private void OnChannelGroupRequestedScanRateChanged(object sender, ScanRateChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        #endregion

        #region Selected Trigger Subscription Methods

        /// <summary>
        /// These three handlers react to the selected stop trigger's own properties: SampleCount
        /// changes the span, Subsystem changes which group's rate and checks apply, and Device
        /// changes which device is examined.
        /// </summary>
        private void OnTriggerSampleCountChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        private void OnTriggerSubsystemChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        private void OnTriggerDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStopTriggerTimeText();
        }

        /// <summary>
        /// Only sample-count triggers get handlers; other trigger types are left unsubscribed.
        /// RemoveStopTriggerSubscriptions tests the same type, so attach and detach stay balanced.
        /// </summary>
        private void AddStopTriggerSubscriptions()
        {
            if (_selectedStopTrigger is SampleCountStopTriggerViewModel)
            {
                PropertyChangedEventManager.AddHandler(_selectedStopTrigger, OnTriggerSampleCountChanged, "SampleCount");
                PropertyChangedEventManager.AddHandler(_selectedStopTrigger, OnTriggerSubsystemChanged, "Subsystem");
                PropertyChangedEventManager.AddHandler(_selectedStopTrigger, OnTriggerDeviceChanged, "Device");
            }
        }

        private void RemoveStopTriggerSubscriptions()
        {
            if (_selectedStopTrigger is SampleCountStopTriggerViewModel)
            {
                PropertyChangedEventManager.RemoveHandler(_selectedStopTrigger, OnTriggerSampleCountChanged, "SampleCount");
                PropertyChangedEventManager.RemoveHandler(_selectedStopTrigger, OnTriggerSubsystemChanged, "Subsystem");
                PropertyChangedEventManager.RemoveHandler(_selectedStopTrigger, OnTriggerDeviceChanged, "Device");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This and the three properties below raise PropertyChanged only when the value differs,
        /// so recomputing the same result does not refresh bindings.
        /// </summary>
        public bool AcqTimeTextIsError
        {
            get { return _acqTimeTextIsError; }
            set
            {
                if (_acqTimeTextIsError != value)
                {
                    _acqTimeTextIsError = value;
                    OnPropertyChanged("AcqTimeTextIsError");
                }
            }
        }

        /// <summary>
        /// String inequality compares by value, so an identical recomputed text raises no
        /// notification.
        /// </summary>
        public string AcquisitionRunTimeText
        {
            get { return _acquisitionRunTimeText; }
            set
            {
                if (_acquisitionRunTimeText != value)
                {
                    _acquisitionRunTimeText = value;
                    OnPropertyChanged("AcquisitionRunTimeText");
                }
            }
        }

        public bool ShowDisplayTimeText
        {
            get { return _showDisplayTimeText; }
            set
            {
                if (_showDisplayTimeText != value)
                {
                    _showDisplayTimeText = value;
                    OnPropertyChanged("ShowDisplayTimeText");
                }
            }
        }

        public string DisplayTimeText
        {
            get { return _displayTimeText; }
            set
            {
                if (_displayTimeText != value)
                {
                    _displayTimeText = value;
                    OnPropertyChanged("DisplayTimeText");
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Wraps one side, start or stop, of the HAL device manager's triggers. AvailableTriggers
        /// holds one view model per available HAL trigger, ordered by SortingValue, and
        /// SelectedTrigger is kept equal to the HAL's current trigger for that side; setting it
        /// writes the choice back to the HAL.
        /// </summary>
        public class TriggerViewModelCollection : ViewModel, IGalsarenSerializable
        {
            

            #region Serializer Keys

            private static class SerializerKeys
            {
                public const string SelectedDevice = "SelectedDevice";
                public const string HalTrigger = "HalTrigger";
                public const string Hal = "Hal";
                public const string IsStartTrigger = "IsStartTrigger";
            }

            #endregion

            #region TriggerSortingComparer

            /// <summary>
            /// Orders by SortingValue only, with ties comparing equal; AddSorted uses it to place
            /// each new view model.
            /// </summary>
            private class TriggerSortingComparer : Comparer<TriggerViewModel>
            {
                public override int Compare(TriggerViewModel x, TriggerViewModel y)
                {
                    return x.SortingValue.CompareTo(y.SortingValue);
                }
            }

            #endregion

            /// <summary>
            /// Holds no state, so one shared instance serves every collection.
            /// </summary>
            private static readonly TriggerSortingComparer _sortingComparer = new TriggerSortingComparer();

            private TriggerViewModel _selectedTrigger;

            /// <summary>
            /// Fixed for the instance's lifetime: true tracks AvailableStartTriggers and
            /// StartTrigger, false tracks AvailableStopTriggers and StopTrigger.
            /// </summary>
            private readonly bool _isStartTrigger;
            /// <summary>
            /// Created inside Init's UI-thread call; outside code sees it only through the
            /// read-only wrapper.
            /// </summary>
            private ObservableCollection<TriggerViewModel> _availableTriggers;
            private ReadOnlyObservableCollection<TriggerViewModel> _availableTriggersAsReadOnly;
            private HalBase _hal;

            /// <summary>
            /// Fresh collection; Init fills AvailableTriggers and selects whichever trigger the HAL
            /// currently holds.
            /// </summary>
            public TriggerViewModelCollection(bool isStartTrigger, HalBase hal)
            {
                _hal = hal;
                _isStartTrigger = isStartTrigger;

                Init();
            }

            /// <summary>
            /// Restores only the HAL and the start/stop flag. The selection is not read from the
            /// properties; Init picks the view model matching the HAL's current trigger, so the
            /// restored HAL has to carry that trigger already.
            /// </summary>
            public TriggerViewModelCollection(DeserializationResult properties)
            {
                _hal = properties.GetValue<HalBase>(SerializerKeys.Hal);
                _isStartTrigger = properties.GetValue<bool>(SerializerKeys.IsStartTrigger);

                Init();

                // For saved data with FileVersion below 4, a device trigger's device is stored
                // separately under SelectedDevice and is applied to the restored selection here.
                if (properties.FileVersion < 4)
                {
                    if (SelectedTrigger != null && SelectedTrigger is DeviceTriggerViewModel)
                    {
                        DeviceModel device = properties.GetValue<DeviceModel>(SerializerKeys.SelectedDevice);
                        ((DeviceTriggerViewModel)SelectedTrigger).Device = device;
                    }
                }
            }

            /// <summary>
            /// Writes the HAL and the flag, plus the selected view model's HalTrigger; the view
            /// models themselves are not stored.
            /// </summary>
            public IDictionary<string, object> GetSerializableProperties()
            {
                Dictionary<string, object> dict = new Dictionary<string, object>
                {
                    {SerializerKeys.Hal, _hal}, 
                    {SerializerKeys.IsStartTrigger, _isStartTrigger},
                };

                // No HalTrigger entry is written when nothing is selected.
                if (SelectedTrigger != null)
                {
                    dict.Add(SerializerKeys.HalTrigger, SelectedTrigger.HalTrigger);
                }

                return dict;
            }

            /// <summary>
            /// The collections are created and filled inside a call to Util.InvokeOnUIThread with
            /// DispatcherPriority.Send, the highest dispatcher priority. After that, handlers are
            /// attached for device and HAL trigger-list changes.
            /// </summary>
            private void Init()
            {
                Util.InvokeOnUIThread(() =>
                {
                    _availableTriggers = new ObservableCollection<TriggerViewModel>();
                    _availableTriggersAsReadOnly = new ReadOnlyObservableCollection<TriggerViewModel>(_availableTriggers);
                    UpdateAvailableTriggers();
                }, DispatcherPriority.Send);

                // Weakly subscribed so a device trigger can receive its DeviceModel when the
                // matching device appears.
                CollectionChangedEventManager.AddHandler(App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);

                // Rebuilds the list whenever the HAL reports that its available triggers changed;
                // the weak manager finds the event by its name.
                WeakEventManager<HalDeviceManager, EventArgs>.AddHandler(_hal.DeviceManager, "AvailableTriggersChanged", OnHalAvailableTriggersChanged);
            }

            private void OnHalAvailableTriggersChanged(object sender, EventArgs e)
            {
                UpdateAvailableTriggers();
            }

            /// <summary>
            /// Reconciles _availableTriggers with this side's HAL list. Each HAL trigger without a
            /// view model gets one from TriggerViewModelFactory, inserted at its sorted place, and
            /// each view model whose HAL trigger is gone is removed. Existing view models are kept,
            /// so their settings survive a refresh. The selection is then re-aligned with the HAL's
            /// current trigger.
            /// </summary>
            private void UpdateAvailableTriggers()
            {
                Util.InvokeOnUIThread(() =>
                {
                    if (_isStartTrigger)
                    {
                        foreach (Hal.Triggers.Trigger halTrigger in _hal.DeviceManager.AvailableStartTriggers)
                        {
                            // Matching compares HalTrigger with ==, and a view model is created
                            // only when none matches yet.
                            if (_availableTriggers.Any(trigger => trigger.HalTrigger == halTrigger) == false)
                            {
                                TriggerViewModel triggerVM = TriggerViewModelFactory.CreateTriggerViewModel(halTrigger, _isStartTrigger);

                                _availableTriggers.AddSorted(triggerVM, _sortingComparer);
                            }
                        }

                        // ToList snapshots the stale entries first; removing from
                        // _availableTriggers while Where is still enumerating it would throw
                        // InvalidOperationException.
                        foreach (TriggerViewModel triggerVM in _availableTriggers.Where(trigger => _hal.DeviceManager.AvailableStartTriggers.Contains(trigger.HalTrigger) == false).ToList())
                        {
                            _availableTriggers.Remove(triggerVM);
                        }
                    }
                    else
                    {
                        foreach (Hal.Triggers.Trigger halTrigger in _hal.DeviceManager.AvailableStopTriggers)
                        {
                            if (_availableTriggers.Any(trigger => trigger.HalTrigger == halTrigger) == false)
                            {
                                TriggerViewModel triggerVM = TriggerViewModelFactory.CreateTriggerViewModel(halTrigger, _isStartTrigger);

                                _availableTriggers.AddSorted(triggerVM, _sortingComparer);
                            }
                        }

                        foreach (TriggerViewModel triggerVM in _availableTriggers.Where(trigger => _hal.DeviceManager.AvailableStopTriggers.Contains(trigger.HalTrigger) == false).ToList())
                        {
                            _availableTriggers.Remove(triggerVM);
                        }
                    }

                    // If the SelectedTrigger is null, it means a serialized file was just read in, and the trigger on this view model
                    // has not yet been set to the correct trigger.
                    if (_isStartTrigger)
                    {
                        // Reselects when nothing is selected or the selection no longer matches
                        // the HAL; if the HAL's trigger has no view model, FirstOrDefault yields
                        // null.
                        if (SelectedTrigger == null || SelectedTrigger.HalTrigger != _hal.DeviceManager.StartTrigger)
                        {
                            SelectedTrigger = _availableTriggers.FirstOrDefault(trigger => trigger.HalTrigger == _hal.DeviceManager.StartTrigger);
                        }
                    }
                    else
                    {
                        if (SelectedTrigger == null || SelectedTrigger.HalTrigger != _hal.DeviceManager.StopTrigger)
                        {
                            SelectedTrigger = _availableTriggers.FirstOrDefault(trigger => trigger.HalTrigger == _hal.DeviceManager.StopTrigger);
                        }
                    }
                }, DispatcherPriority.Send);
            }

            /// <summary>
            /// Read-only view of the live list; changes made by UpdateAvailableTriggers reach
            /// bindings through the wrapper's collection events.
            /// </summary>
            public IList<TriggerViewModel> AvailableTriggers
            {
                get { return _availableTriggersAsReadOnly; }
            }

            /// <summary>
            /// Acts on Add and Replace only, for the first new item. When this side's HAL trigger
            /// is a DeviceTrigger whose Device equals the new device's HalDevice, the selected view
            /// model receives that DeviceModel. The cast requires the selection to be a
            /// DeviceTriggerViewModel whenever the HAL trigger is a DeviceTrigger.
            /// </summary>
            private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // If a new device is added and we have a device trigger,
                // then assign the new device to the device trigger

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Replace:
                        {
                            DeviceModel device = (DeviceModel) e.NewItems[0];

                            if (SelectedTrigger != null)
                            {
                                if (_isStartTrigger)
                                {
                                    if (_hal.DeviceManager.StartTrigger is DeviceTrigger)
                                    {
                                        DeviceTrigger trigger = (DeviceTrigger) _hal.DeviceManager.StartTrigger;
                                        if (trigger.Device == device.HalDevice)
                                        {
                                            ((DeviceTriggerViewModel) SelectedTrigger).Device = device;
                                        }
                                    }
                                }
                                else
                                {
                                    if (_hal.DeviceManager.StopTrigger is DeviceTrigger)
                                    {
                                        DeviceTrigger trigger = (DeviceTrigger) _hal.DeviceManager.StopTrigger;
                                        if (trigger.Device == device.HalDevice)
                                        {
                                            ((DeviceTriggerViewModel) SelectedTrigger).Device = device;
                                        }
                                    }
                                }
                            }

                            break;
                        }
                }
            }

            /// <summary>
            /// Setting a different value carries the device over, stores the value, pushes its
            /// HalTrigger to this side of the HAL and raises PropertyChanged, which the outer view
            /// model listens to. A null value is stored without touching the HAL.
            /// </summary>
            public TriggerViewModel SelectedTrigger
            {
                get { return _selectedTrigger; }
                set
                {
                    if (_selectedTrigger != value)
                    {
                        // In this case we want to preserve the selected device,
                        // so set the new device's DeviceModel equal to the old value
                        if (_selectedTrigger is DeviceTriggerViewModel)
                        {
                            // When the new value is not a DeviceTriggerViewModel, the old device
                            // is not carried over.
                            DeviceModel oldDevice = ((DeviceTriggerViewModel)_selectedTrigger).Device;

                            if (value is DeviceTriggerViewModel)
                            {
                                ((DeviceTriggerViewModel)value).Device = oldDevice;
                            }
                        }

                        _selectedTrigger = value;

                        if (value != null)
                        {
                            if (_isStartTrigger)
                            {
                                _hal.DeviceManager.StartTrigger = value.HalTrigger;
                            }
                            else
                            {
                                _hal.DeviceManager.StopTrigger = value.HalTrigger;
                            }
                        }

                        OnPropertyChanged("SelectedTrigger");
                    }
                }
            }
        }
    }
}
