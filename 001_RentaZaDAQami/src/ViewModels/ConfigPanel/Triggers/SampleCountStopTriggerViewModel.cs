/*
 * Lets the user set how many samples a sample-count stop trigger waits for and which input
 * subsystem it counts on, writing both choices straight into the wrapped trigger. The subsystem
 * list is derived from the attached device's channels: analog input, digital input and counter
 * input, kept in order by a private comparer. The list is rebuilt when the device changes and
 * whenever the configured-device collection changes. If the current subsystem is no longer
 * offered, the first remaining one is chosen. Setup in the constructor is handed to a UI-thread
 * helper at Send priority, the dispatcher's highest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Triggers
{
    public class SampleCountStopTriggerViewModel : DeviceTriggerViewModel
    {
        private ChannelGroupType _subsystem;
        private ObservableCollection<ChannelGroupType> _availableSubsystems;
        private ReadOnlyObservableCollection<ChannelGroupType> _availableSubsystemsAsReadOnly;

        private SampleCountStopTrigger _trigger;
        /// <summary>
        /// Placeholder until the constructor copies the trigger's own count in.
        /// </summary>
        private int _sampleCount = 1000000;

        /// <summary>
        /// One comparer shared by all instances; it holds no state.
        /// </summary>
        private static readonly ChannelGroupTypeComparer _channelGroupTypeComparer = new ChannelGroupTypeComparer();

        public SampleCountStopTriggerViewModel(SampleCountStopTrigger trigger, bool isStartTrigger)
            : base(trigger, isStartTrigger)
        {
            _trigger = trigger;

            // Order matters here. The collection must exist before UpdateAvailableSubsystems edits
            // it. The trigger's values are loaded last, and the setters write them back only if
            // they differ from the current fields.
            Util.InvokeOnUIThread(() =>
            {
                _availableSubsystems = new ObservableCollection<ChannelGroupType>();
                _availableSubsystemsAsReadOnly = new ReadOnlyObservableCollection<ChannelGroupType>(_availableSubsystems);
                // CollectionChangedEventManager is WPF's weak event manager, so this subscription
                // does not keep the view model alive.
                CollectionChangedEventManager.AddHandler(App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);
                UpdateAvailableSubsystems();

                Subsystem = _trigger.Subsystem;
                SampleCount = _trigger.SampleCount;
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Every change rebuilds the list. Only a Remove action re-checks the selection; the other
        /// actions leave Subsystem as it is.
        /// </summary>
        private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateAvailableSubsystems();

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    if (!_availableSubsystems.Contains(Subsystem))
                    {
                        // If nothing is left, FirstOrDefault yields the enum's default value.
                        Subsystem = _availableSubsystems.FirstOrDefault();
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }
        }

        /// <summary>
        /// No range check is made; any changed value goes straight into the trigger.
        /// </summary>
        public int SampleCount
        {
            get
            {
                return _sampleCount;
            }
            set
            {
                if (_sampleCount != value)
                {
                    _sampleCount = value;
                    OnPropertyChanged(() => SampleCount);

                    _trigger.SampleCount = value;
                }
            }
        }

        /// <summary>
        /// Setting null leaves both the list and Subsystem unchanged, because
        /// UpdateAvailableSubsystems does nothing without a device.
        /// </summary>
        public override DeviceModel Device
        {
            get
            {
                return base.Device;
            }
            set
            {
                if (base.Device != value)
                {
                    base.Device = value;
                    UpdateAvailableSubsystems();

                    if(value != null)
                    {
                        if (!AvailableSubsystems.Contains(Subsystem))
                        {
                            Subsystem = AvailableSubsystems.FirstOrDefault();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits the shared collection in place rather than replacing it, so observers of the
        /// read-only wrapper see individual adds and removes. Example: a device with analog inputs,
        /// counters and output-only digital ports yields AnalogIn and CounterIn. A DigitalIn entry
        /// from an earlier device is removed.
        /// </summary>
        private void UpdateAvailableSubsystems()
        {
            var hasAnalog = false;
            var hasDigital = false;
            var hasCounter = false;
            var device = this.Device;
            if (device != null)
            {
                var channels = device.Channels;

                // analog
                if (!hasAnalog && channels.Any(channel => (channel is AiChannelModel))) { hasAnalog = true; }

                // digital (don't show digital if it only has digital out)
                if (!hasDigital && channels.Any(channel => channel is DigitalPortModel && ((DigitalPortModel)channel).Channels.Any(digChan => digChan.SupportedDirections.Contains(IODirection.Input)))) { hasDigital = true; }

                // counter
                if (!hasCounter && channels.Any(channel => (channel is CiChannelModel))) { hasCounter = true; }

                // The Contains check prevents duplicates, and AddSorted places the new entry by
                // the comparer's ranking.
                if (hasAnalog)
                {
                    if (!_availableSubsystems.Contains(ChannelGroupType.AnalogIn))
                    {
                        _availableSubsystems.AddSorted(ChannelGroupType.AnalogIn, _channelGroupTypeComparer);
                    }
                }
                else
                {
                    _availableSubsystems.Remove(ChannelGroupType.AnalogIn);
                }

                if (hasDigital)
                {
                    if (!_availableSubsystems.Contains(ChannelGroupType.DigitalIn))
                    {
                        _availableSubsystems.AddSorted(ChannelGroupType.DigitalIn, _channelGroupTypeComparer);
                    }
                }
                else
                {
                    _availableSubsystems.Remove(ChannelGroupType.DigitalIn);
                }

                if (hasCounter)
                {
                    if (!_availableSubsystems.Contains(ChannelGroupType.CounterIn))
                    {
                        _availableSubsystems.AddSorted(ChannelGroupType.CounterIn, _channelGroupTypeComparer);
                    }
                }
                else
                {
                    _availableSubsystems.Remove(ChannelGroupType.CounterIn);
                }
            }
        }

        /// <summary>
        /// Returns the read-only wrapper, so callers see live changes. Writes through IList throw
        /// NotSupportedException.
        /// </summary>
        public IList<ChannelGroupType> AvailableSubsystems
        {
            get
            {
                return _availableSubsystemsAsReadOnly;
            }
        }

        /// <summary>
        /// A changed value is mirrored into the trigger; equal values are ignored.
        /// </summary>
        public ChannelGroupType Subsystem
        {
            get
            {
                return _subsystem;
            }
            set
            {
                if (_subsystem != value)
                {
                    _subsystem = value;
                    OnPropertyChanged("Subsystem");

                    _trigger.Subsystem = value;
                }
            }
        }

        public override int SortingValue
        {
            get { return 1; }
        }

        public override Type TriggerType
        {
            get { return typeof(SampleCountStopTrigger); }
        }

        public override string Name
        {
            get { return LocalizedTriggers.SampleCount; }
        }

        /// <summary>
        /// Ranks AnalogIn 0, AnalogOut 1, DigitalIn 2, CounterIn 3 and anything else 5, returning
        /// the rank difference. Example: Compare(CounterIn, AnalogIn) = 3 - 0 = 3, so counters sort
        /// after analog. Unlisted types tie with each other.
        /// </summary>
        private class ChannelGroupTypeComparer : Comparer<ChannelGroupType>
        {
            public override int Compare(ChannelGroupType x, ChannelGroupType y)
            {
                return GetTypeValue(x) - GetTypeValue(y);
            }

            private int GetTypeValue(ChannelGroupType type)
            {
                switch(type)
                {
                    case ChannelGroupType.AnalogIn:  return 0;
                    case ChannelGroupType.AnalogOut:  return 1;
                    case ChannelGroupType.DigitalIn:  return 2;
                    case ChannelGroupType.CounterIn:  return 3;
                    default: return 5;
                }
            }
        }
    }
}
