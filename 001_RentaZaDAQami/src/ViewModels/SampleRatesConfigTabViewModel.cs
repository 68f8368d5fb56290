/*
 * Drives the sample-rate tab for the selected device: it decides which rate entry boxes, the
 * hardware-pacer choice and a warning are shown, and keeps the device's composite pacer type in
 * step with the chosen hardware-paced subsystem. Setting SelectedDevice moves weak event
 * subscriptions from the old device to the new one, covering its active-channel collection, its
 * composite group's PacerType and each digital bit's IsActive and Direction. Every one of those
 * events funnels into UpdateAvailableSubsystems, which recomputes the Show flags from the active
 * channels and the current pacer type. The HardwarePacedSubsystem and CompositeInputEnabled
 * setters write the pacer type back to the composite group and then refresh, so the change checks
 * in each setter are what end that round trip.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using RentaZa.DAQami.ViewModels.ChannelGroups;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Enums;
using System.Linq.Expressions;

namespace RentaZa.DAQami.ViewModels
{
    public class SampleRatesConfigTabViewModel : ConfigPanel.Tabs.ConfigTabViewModel
    {
        /// <summary>
        /// Which channel groups the selected device has, set from its ChannelGroups when a device
        /// is selected.
        /// </summary>
        private bool _analogInputSupported;
        private bool _digitalInputSupported;
        private bool _counterInputSupported;

        /// <summary>
        /// Visibility of each per-subsystem rate entry; written by UpdateAvailableSubsystems.
        /// </summary>
        private bool _showAnalogRateEntry;
        private bool _showDigitalRateEntry;
        private bool _showCounterRateEntry;

        /// <summary>
        /// True when at least one analog, digital or counter input is active.
        /// </summary>
        private bool _inputChannelsActive;

        /// <summary>
        /// Composite support, whether the composite pacer is in use, and whether its single rate
        /// entry is shown.
        /// </summary>
        private bool _compositeInputSupported;
        private bool _showCompositeRateEntry;
        private bool _compositeInputEnabled;

        /// <summary>
        /// Whether the hardware-pacer picker and the warning about a picked subsystem with no
        /// active inputs are shown.
        /// </summary>
        private bool _showHardwareClockedSubsystemSelection;
        private bool _showInvalidHardwareClockedSubsystemWarning;

        /// <summary>
        /// Subsystem whose hardware clock paces acquisition; None corresponds to software pacing.
        /// </summary>
        private HardwarePacedSubsystem _hardwarePacedSubsystem;

        /// <summary>
        /// No subscriptions exist yet; they are made when SelectedDevice is first assigned.
        /// </summary>
        public SampleRatesConfigTabViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
        }

        #region Properties

        public override DeviceModel SelectedDevice
        {
            get
            {
                return base.SelectedDevice;
            }
            set
            {
                // The old device is read before the base setter replaces it, so its handlers can
                // be detached first.
                DeviceModel previousDevice = base.SelectedDevice;
                if (previousDevice != null)
                {
                    RemoveDeviceSubscriptions(previousDevice);

                    // Only currently active channels were subscribed, so only those are
                    // unsubscribed.
                    foreach (var c in previousDevice.ActiveChannels)
                    {
                        RemoveChannelSubscriptions(c);
                    }
                }

                base.SelectedDevice = value;
                if (value != null)
                {
                    AddDeviceSubscriptions(value);

                    foreach (ChannelModel c in value.ActiveChannels)
                    {
                        AddChannelSubscriptions(c);
                    }

                    // The supported flags must be set before UpdateAvailableSubsystems runs,
                    // because it reads CompositeInputSupported, AnalogInputSupported and
                    // CounterInputSupported. When value is null they keep the previous device's
                    // values.
                    CompositeInputSupported = value.ChannelGroups.Composite != null;
                    AnalogInputSupported = value.ChannelGroups.Analog != null;
                    DigitalInputSupported = value.ChannelGroups.Digital != null;
                    CounterInputSupported = value.ChannelGroups.Counter != null;
                }
                
                // Runs for a null device too, but then it only leaves every Show flag as it was.
                UpdateAvailableSubsystems();
            }
        }

        private void AddDeviceSubscriptions(DeviceModel device)
        {
            // The weak event managers let the device outlive this tab without the handler keeping
            // the tab alive; each AddHandler here is paired with a RemoveHandler in
            // RemoveDeviceSubscriptions.
            CollectionChangedEventManager.AddHandler(device.ActiveChannels, OnActiveChannelsChanged);
            CompositeChannelGroupViewModel compositeDevice = device.ChannelGroups.Composite;
            if (compositeDevice != null)
            {
                // Only PacerType changes are observed, since the pacer type is the input
                // UpdateAvailableSubsystems switches on.
                PropertyChangedEventManager.AddHandler(compositeDevice, OnSelectedPacerTypeChanged, "PacerType");
            }
        }
        
        /// <summary>
        /// Fires when the composite group's pacer type changes, including changes written by this
        /// class itself.
        /// </summary>
        private void OnSelectedPacerTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAvailableSubsystems();
        }

        private void RemoveDeviceSubscriptions(DeviceModel device)
        {
            // Must mirror AddDeviceSubscriptions exactly, with the same source, handler and
            // property name, or the old device keeps calling into this tab.
            CollectionChangedEventManager.RemoveHandler(device.ActiveChannels, OnActiveChannelsChanged);
            CompositeChannelGroupViewModel compositeDevice = device.ChannelGroups.Composite;
            if (compositeDevice != null)
            {
                PropertyChangedEventManager.RemoveHandler(compositeDevice, OnSelectedPacerTypeChanged, "PacerType");
            }
        }

        private void AddChannelSubscriptions(ChannelModel channel)
        {
            // Only digital ports need per-bit subscriptions, because a port stays in
            // ActiveChannels while its bits are toggled or change direction, which the collection
            // event would not report.
            if (channel is DigitalPortModel)
            {
                var port = (DigitalPortModel)channel;
                foreach (DigitalChannelModel dChannel in port.Channels)
                {
                    PropertyChangedEventManager.AddHandler(dChannel, OnDigitalChannelIsActiveChanged, "IsActive");
                    PropertyChangedEventManager.AddHandler(dChannel, OnChannelDirectionChanged, "Direction");
                }
            }
        }
        
        /// <summary>
        /// Mirror of AddChannelSubscriptions; it must detach the same two properties per bit.
        /// </summary>
        private void RemoveChannelSubscriptions(ChannelModel channel)
        {
            if (channel is DigitalPortModel)
            {
                var port = (DigitalPortModel)channel;
                foreach (DigitalChannelModel dChannel in port.Channels)
                {
                    PropertyChangedEventManager.RemoveHandler(dChannel, OnDigitalChannelIsActiveChanged, "IsActive");
                    PropertyChangedEventManager.RemoveHandler(dChannel, OnChannelDirectionChanged, "Direction");
                }
            }
        }

        private void OnActiveChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A new channel gets its bit subscriptions before the subsystems are
                    // recomputed below.
                    AddChannelSubscriptions((ChannelModel) e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveChannelSubscriptions((ChannelModel) e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace attaches the incoming channel and detaches the outgoing one.
                    AddChannelSubscriptions((ChannelModel)e.NewItems[0]);
                    RemoveChannelSubscriptions((ChannelModel) e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        // On Reset there is no item list, so subscriptions are rebuilt by walking
                        // the device's Channels collection.
                        DeviceModel device = SelectedDevice;
                        if (device != null)
                        {
                            foreach (ChannelModel c in device.Channels)
                            {
                                AddChannelSubscriptions(c);
                            }
                        }
                        break;
                    }
            }

            // Runs after every collection action, including ones not listed in the switch.
            UpdateAvailableSubsystems();
        }

        private void OnDigitalChannelIsActiveChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAvailableSubsystems();
        }

        private void OnChannelDirectionChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAvailableSubsystems();
        }

        /// <summary>
        /// Recomputes every visibility flag from the active channels and, for composite-capable
        /// devices, the group's pacer type. Setting CompositeInputEnabled and
        /// HardwarePacedSubsystem here can re-enter this method through their setters and the
        /// PacerType subscription; it settles because each setter acts only when its value changes.
        /// </summary>
        private void UpdateAvailableSubsystems()
        {
            bool analogInputActive = false;
            bool digitalInputActive = false;
            bool counterInputActive = false;
            if (SelectedDevice != null)
            {
                analogInputActive = SelectedDevice.ActiveChannels.Any(channel => channel is AiChannelModel);
                counterInputActive = SelectedDevice.ActiveChannels.Any(channel => channel is CiChannelModel);

                // A digital input counts as active when any active port has an active bit set to
                // Input, or a lone digital channel is active as Input; output-only bits do not
                // count. The same test is repeated in the warning check and both must agree.
                digitalInputActive = SelectedDevice.ActiveChannels.Any(channel =>
                {
                    if (channel is DigitalPortModel)
                    {
                        return ((DigitalPortModel)channel).Channels.Any(
                            digChannel => (digChannel.IsActive) && (digChannel.Direction == IODirection.Input));
                    }
                    if (channel is DigitalChannelModel)
                    {
                        return (channel.IsActive && (channel.Direction == IODirection.Input));
                    }
                    return false;
                });

                if (CompositeInputSupported)
                {
                    CompositeChannelGroupViewModel compositeDevice = SelectedDevice.ChannelGroups.Composite;
                    // Example: PacerType is DigitalHardware, an analog channel is active and no
                    // digital input is: composite is off, the subsystem becomes Digital, the
                    // picker and analog rate entry show, the digital entry hides, and the warning
                    // check then turns the warning on.
                    switch (compositeDevice.PacerType)
                    {
                        case InputPacerType.AnalogHardware:
                            // CompositeInputEnabled is cleared before the subsystem is set, so
                            // SetHardwarePacedSubsystem is allowed to write the matching hardware
                            // pacer type, which equals the current one.
                            CompositeInputEnabled = false;
                            HardwarePacedSubsystem = HardwarePacedSubsystem.Analog;
                            break;
                        case InputPacerType.DigitalHardware:
                            CompositeInputEnabled = false;
                            HardwarePacedSubsystem = HardwarePacedSubsystem.Digital;
                            break;
                        case InputPacerType.CounterHardware:
                            CompositeInputEnabled = false;
                            HardwarePacedSubsystem = HardwarePacedSubsystem.Counter;
                            break;
                        case InputPacerType.Composite:
                            // Enabled is set first so the subsystem assignments below pass through
                            // SetHardwarePacedSubsystem without writing to the group, leaving
                            // PacerType as Composite.
                            CompositeInputEnabled = true;
                            // With composite pacing the subsystem defaults to Analog, else
                            // Counter, else Digital, according to what the device supports.
                            if (AnalogInputSupported)
                            {
                                HardwarePacedSubsystem = HardwarePacedSubsystem.Analog;
                            }
                            else if (CounterInputSupported)
                            {
                                HardwarePacedSubsystem = HardwarePacedSubsystem.Counter;
                            }
                            else
                            {
                                HardwarePacedSubsystem = HardwarePacedSubsystem.Digital;
                            }
                            break;
                        case InputPacerType.Software:
                            CompositeInputEnabled = false;
                            HardwarePacedSubsystem = HardwarePacedSubsystem.None;
                            break;
                    }

                    // In composite mode only the shared rate entry is shown; otherwise the picker
                    // and one entry per active input subsystem are shown.
                    ShowCompositeRateEntry = CompositeInputEnabled;
                    ShowHardwareClockedSubsystemSelection = !CompositeInputEnabled;
                    ShowAnalogRateEntry = analogInputActive && !CompositeInputEnabled;
                    ShowDigitalRateEntry = digitalInputActive && !CompositeInputEnabled;
                    ShowCounterRateEntry = counterInputActive && !CompositeInputEnabled;
                }
                else
                {
                    // Devices without a composite group show one rate entry per active input
                    // subsystem and never offer the picker.
                    CompositeInputEnabled = false;
                    ShowCompositeRateEntry = false;
                    ShowHardwareClockedSubsystemSelection = false;
                    ShowAnalogRateEntry = analogInputActive;
                    ShowDigitalRateEntry = digitalInputActive;
                    ShowCounterRateEntry = counterInputActive;
                    ShowInvalidHardwareClockedSubsystemWarning = false;
                }

                InputChannelsActive = analogInputActive || digitalInputActive || counterInputActive;

                // Runs last so it sees the final CompositeInputEnabled and HardwarePacedSubsystem
                // values.
                UpdateShowInvalidHardwareClockedSubsystemWarning();
            }
        }

        /// <summary>
        /// Warns when the chosen hardware-paced subsystem has no active input to supply its clock.
        /// Example: Counter is chosen and no CiChannelModel is active, so the warning is true; once
        /// a counter channel is activated it becomes false.
        /// </summary>
        private void UpdateShowInvalidHardwareClockedSubsystemWarning()
        {
            // Composite pacing and a missing device never warn.
            if (CompositeInputEnabled || SelectedDevice == null)
            {
                ShowInvalidHardwareClockedSubsystemWarning = false;
                return;
            }

            switch (HardwarePacedSubsystem)
            {
                case HardwarePacedSubsystem.Analog:
                    ShowInvalidHardwareClockedSubsystemWarning = !SelectedDevice.ActiveChannels.Any(channel => channel is AiChannelModel);
                    break;
                case HardwarePacedSubsystem.Digital:
                    ShowInvalidHardwareClockedSubsystemWarning = !SelectedDevice.ActiveChannels.Any(channel =>
                    {
                        if (channel is DigitalPortModel)
                        {
                            return ((DigitalPortModel)channel).Channels.Any(
                                digChannel => (digChannel.IsActive) && (digChannel.Direction == IODirection.Input));
                        }
                        if (channel is DigitalChannelModel)
                        {
                            return (channel.IsActive && (channel.Direction == IODirection.Input));
                        }
                        return false;
                    });
                    break;
                case HardwarePacedSubsystem.Counter:
                    ShowInvalidHardwareClockedSubsystemWarning = !SelectedDevice.ActiveChannels.Any(channel => channel is CiChannelModel);
                    break;
                // Software pacing needs no hardware clock, so it never warns.
                case HardwarePacedSubsystem.None:
                    ShowInvalidHardwareClockedSubsystemWarning = false;
                    break;
            }
        }

        public bool ShowHardwareClockedSubsystemSelection
        {
            get
            {
                return _showHardwareClockedSubsystemSelection;
            }
            // Private setters keep every Show flag derived: only UpdateAvailableSubsystems and the
            // warning check write them.
            private set
            {
                if (_showHardwareClockedSubsystemSelection != value)
                {
                    _showHardwareClockedSubsystemSelection = value;
                    OnPropertyChanged("ShowHardwareClockedSubsystemSelection");
                }
            }
        }

        /// <summary>
        /// Public so the picker can set it; a change is stored and announced before
        /// SetHardwarePacedSubsystem writes to the group, so a re-entering update sees the new
        /// value and stops instead of looping.
        /// </summary>
        public HardwarePacedSubsystem HardwarePacedSubsystem
        {
            get
            {
                return _hardwarePacedSubsystem;
            }
            set
            {
                if (_hardwarePacedSubsystem != value)
                {
                    _hardwarePacedSubsystem = value;
                    OnPropertyChanged("HardwarePacedSubsystem");

                    // Pushes the choice to the composite group's pacer type, which in turn
                    // triggers OnSelectedPacerTypeChanged.
                    SetHardwarePacedSubsystem(value);

                    UpdateShowInvalidHardwareClockedSubsystemWarning();
                }
            }
        }

        /// <summary>
        /// Maps a subsystem to its hardware pacer type, with None becoming Software. It writes
        /// nothing while composite pacing is on or the device has no composite group, which is what
        /// keeps Composite from being overwritten.
        /// </summary>
        private void SetHardwarePacedSubsystem(HardwarePacedSubsystem value)
        {
            if (SelectedDevice != null && !CompositeInputEnabled && SelectedDevice.ChannelGroups.Composite != null)
            {
                CompositeChannelGroupViewModel compositeDevice = SelectedDevice.ChannelGroups.Composite;
                switch (value)
                {
                    case HardwarePacedSubsystem.Analog:
                        compositeDevice.PacerType = InputPacerType.AnalogHardware;
                        break;
                    case HardwarePacedSubsystem.Digital:
                        compositeDevice.PacerType = InputPacerType.DigitalHardware;
                        break;
                    case HardwarePacedSubsystem.Counter:
                        compositeDevice.PacerType = InputPacerType.CounterHardware;
                        break;
                    case HardwarePacedSubsystem.None:
                        compositeDevice.PacerType = InputPacerType.Software;
                        break;
                }
            }
        }

        public bool CompositeInputSupported
        {
            get
            {
                return _compositeInputSupported;
            }
            // Set only from the SelectedDevice setter, from whether the device has a composite
            // group.
            private set
            {
                if (_compositeInputSupported != value)
                {
                    _compositeInputSupported = value;
                    OnPropertyChanged("CompositeInputSupported");
                }
            }
        }

        public bool CompositeInputEnabled
        {
            get
            {
                return _compositeInputEnabled;
            }
            // Turning it on sets the group's pacer type to Composite; turning it off restores the
            // hardware pacer from HardwarePacedSubsystem, so Counter gives CounterHardware and
            // None gives Software. Both paths then recompute all flags and the warning.
            set
            {
                if (_compositeInputEnabled != value)
                {
                    _compositeInputEnabled = value;
                    OnPropertyChanged("CompositeInputEnabled");

                    // Reads SelectedDevice without a null check, so it expects a device to be
                    // selected.
                    if (value)
                    {
                        CompositeChannelGroupViewModel compositeDevice = SelectedDevice.ChannelGroups.Composite;
                        if (compositeDevice != null)
                        {
                            compositeDevice.PacerType = InputPacerType.Composite;
                        }
                    }
                    else
                    {
                        SetHardwarePacedSubsystem(HardwarePacedSubsystem);
                    }

                    UpdateAvailableSubsystems();
                    UpdateShowInvalidHardwareClockedSubsystemWarning();
                }
            }
        }

        public bool ShowInvalidHardwareClockedSubsystemWarning
        {
            get
            {
                return _showInvalidHardwareClockedSubsystemWarning;
            }
            private set
            {
                if (_showInvalidHardwareClockedSubsystemWarning != value)
                {
                    _showInvalidHardwareClockedSubsystemWarning = value;
                    OnPropertyChanged("ShowInvalidHardwareClockedSubsystemWarning");
                }
            }
        }

        /// <summary>
        /// Public setters for the three supported flags only raise a change notification; nothing
        /// here recomputes the Show flags when they change.
        /// </summary>
        public bool AnalogInputSupported
        {
            get
            {
                return _analogInputSupported;
            }
            set
            {
                if (_analogInputSupported != value)
                {
                    _analogInputSupported = value;
                    OnPropertyChanged("AnalogInputSupported");
                }
            }
        }

        public bool DigitalInputSupported
        {
            get
            {
                return _digitalInputSupported;
            }
            set
            {
                if (_digitalInputSupported != value)
                {
                    _digitalInputSupported = value;
                    OnPropertyChanged("DigitalInputSupported");
                }
            }
        }

        public bool CounterInputSupported
        {
            get
            {
                return _counterInputSupported;
            }
            set
            {
                if (_counterInputSupported != value)
                {
                    _counterInputSupported = value;
                    OnPropertyChanged("CounterInputSupported");
                }
            }
        }

        public bool InputChannelsActive
        {
            get
            {
                return _inputChannelsActive;
            }
            private set
            {
                if (_inputChannelsActive != value)
                {
                    _inputChannelsActive = value;
                    // Uses the lambda overload of OnPropertyChanged instead of a string name,
                    // unlike the other properties.
                    OnPropertyChanged(() => InputChannelsActive);
                }
            }
        }

        /// <summary>
        /// True only in composite mode, where a single rate entry covers all input subsystems.
        /// </summary>
        public bool ShowCompositeRateEntry
        {
            get
            {
                return _showCompositeRateEntry;
            }
            private set
            {
                if (_showCompositeRateEntry != value)
                {
                    _showCompositeRateEntry = value;
                    OnPropertyChanged("ShowCompositeRateEntry");
                }
            }
        }

        /// <summary>
        /// Set together with ShowDigitalRateEntry and ShowCounterRateEntry: each is shown when its
        /// subsystem has an active input and composite pacing is off.
        /// </summary>
        public bool ShowAnalogRateEntry
        {
            get
            {
                return _showAnalogRateEntry;
            }
            private set
            {
                if (_showAnalogRateEntry != value)
                {
                    _showAnalogRateEntry = value;
                    OnPropertyChanged("ShowAnalogRateEntry");
                }
            }
        }

        public bool ShowDigitalRateEntry
        {
            get
            {
                return _showDigitalRateEntry;
            }
            private set
            {
                if (_showDigitalRateEntry != value)
                {
                    _showDigitalRateEntry = value;
                    OnPropertyChanged("ShowDigitalRateEntry");
                }
            }
        }

        public bool ShowCounterRateEntry
        {
            get
            {
                return _showCounterRateEntry;
            }
            private set
            {
                if (_showCounterRateEntry != value)
                {
                    _showCounterRateEntry = value;
                    OnPropertyChanged("ShowCounterRateEntry");
                }
            }
        }

        #endregion Properties
    }
}
