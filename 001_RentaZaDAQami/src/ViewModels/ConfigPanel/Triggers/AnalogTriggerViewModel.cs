/*
 * Presents an analog trigger for editing. It holds a selected mode and two trigger levels, and
 * writes each change into the AnalogTrigger passed to the constructor. The allowed level range
 * comes from the device. Fixed-mode devices take a fixed range from the trigger. Other devices use
 * the widest span of their AI channels' supported ranges, which is recomputed whenever the device
 * reports that its AI channels were rebuilt. Setting MinLevel or MaxLevel pulls both levels back
 * inside the range. The first non-null Device loads the mode and levels from the trigger, and
 * later devices write the current values back into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using NationalInstruments.Controls;

using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelGroups;


namespace RentaZa.DAQami.ViewModels.ConfigPanel.Triggers
{
    public class AnalogTriggerViewModel
        : DeviceTriggerViewModel
    {
        #region Private Fields

        /// <summary>
        /// False until the first non-null Device is assigned. It decides whether the Device setter
        /// reads mode and levels from the trigger or writes them into it.
        /// </summary>
        private bool _initialized;
        
        private IList<AnalogTriggerMode> _availableModes;
        private AnalogTriggerMode _selectedMode;

        private double _maxLevel;
        private double _minLevel;
        private double _level2;
        private double _level1;

        /// <summary>
        /// The same trigger given to the base constructor, kept with its concrete type so fixed
        /// level limits, mode and levels can be read and written directly.
        /// </summary>
        private AnalogTrigger _trigger;

        #endregion
        
        #region Constructors...

        public AnalogTriggerViewModel(AnalogTrigger trigger, bool isStartTrigger)
            : base(trigger, isStartTrigger)
        {
            _trigger = trigger;
        }

        #endregion


        #region Public Properties...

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
                    // Only devices without a fixed trigger range were subscribed below, so only
                    // those need the handler removed.
                    if (base.Device != null && !base.Device.HalDevice.AnalogTriggerUsesFixedMode)
                    {
                        WeakEventManager<DeviceModel, EventArgs>.RemoveHandler(base.Device, "AiChannelsRebuildCompleted", OnAiChannelsRebuildCompleted);
                    }

                    base.Device = value;

                    if (value != null)
                    {
                        if (value.HalDevice.AnalogTriggerUsesFixedMode)
                        {
                            // Min is set before Max, and each setter clamps both levels as it
                            // goes.
                            MinLevel = _trigger.MinFixedLevel;
                            MaxLevel = _trigger.MaxFixedLevel;
                        }
                        else
                        {
                            // A weak subscription, so the device does not keep this view model
                            // alive. The range is also computed once now, so it is valid before
                            // any rebuild event arrives.
                            WeakEventManager<DeviceModel, EventArgs>.AddHandler(base.Device, "AiChannelsRebuildCompleted", OnAiChannelsRebuildCompleted);
                            UpdateChannelValues();
                        }

                        // Only the four start trigger modes (above, below, rising, falling) are
                        // offered, even if the device supports more.
                        AvailableModes = value.HalDevice.SupportedAnalogStartTriggerModes.Where(mode => SupportsMode(mode)).ToArray();

                        // On the first device the trigger's stored state is the source. If the
                        // stored mode is not offered by this device, the first offered mode is
                        // used and written back. With no offered modes, FirstOrDefault yields the
                        // enum's default value.
                        if (!_initialized)
                        {
                            if (AvailableModes.Contains(_trigger.SelectedMode))
                            {
                                SelectedMode = _trigger.SelectedMode;
                            }
                            else
                            {
                                SelectedMode = AvailableModes.FirstOrDefault();
                                // Written explicitly because the SelectedMode setter skips the
                                // trigger when the value does not change.
                                _trigger.SelectedMode = SelectedMode;
                            }

                            // Set after MinLevel and MaxLevel, so stored levels are clamped here
                            // into the range.
                            Level1 = Math.Max(MinLevel, Math.Min(MaxLevel, _trigger.Level1));
                            Level2 = Math.Max(MinLevel, Math.Min(MaxLevel, _trigger.Level2));

                            _initialized = true;
                        }
                        else
                        {
                            // On later device changes the view model keeps its own values and
                            // pushes them into the trigger. It falls back to the first offered
                            // mode when the new device lacks the current one.
                            if (AvailableModes.Contains(SelectedMode))
                            {
                                _trigger.SelectedMode = SelectedMode;
                            }
                            else
                            {
                                SelectedMode = AvailableModes.FirstOrDefault();
                                _trigger.SelectedMode = SelectedMode;
                            }

                            // The levels may already have been clamped by MinLevel or MaxLevel
                            // above. Writing them here keeps the trigger in step even when no
                            // level setter fired.
                            _trigger.Level1 = Level1;
                            _trigger.Level2 = Level2;
                        }
                    }
                }
            }
        }

        private void OnAiChannelsRebuildCompleted(object sender,EventArgs e)
        {
            UpdateChannelValues();
        }

        /// <summary>
        /// MinLevel becomes the lowest Min of any supported range on any AI channel, and MaxLevel
        /// the highest Max. Example: one channel with ranges -10..10 and -5..5 and another with
        /// -1..1 gives MinLevel -10 and MaxLevel 10.
        /// </summary>
        private void UpdateChannelValues()
        {
            if (Device != null)
            {
                var aiChannels = Device.Channels.Where(channel => channel is AiChannelModel);

                MinLevel = aiChannels.Min(channel => ((AiChannelModel)channel).SupportedRanges.Min(range => range.Min));
                MaxLevel = aiChannels.Max(channel => ((AiChannelModel)channel).SupportedRanges.Max(range => range.Max));
            }
        }

        /// <summary>
        /// Written to HalTrigger only when it is an AnalogTrigger. No range check happens here;
        /// clamping is done by MinLevel, MaxLevel and the Device setter.
        /// </summary>
        public double Level1
        {
            get
            {
                return _level1;
            }

            set
            {
                if (_level1 != value)
                {
                    _level1 = value;

                    OnPropertyChanged("Level1");

                    if (HalTrigger is AnalogTrigger)
                    {
                        ((AnalogTrigger)HalTrigger).Level1 = value;
                    }
                }
            }
        }

        public double Level2
        {
            get
            {
                return _level2;
            }

            set
            {
                if (_level2 != value)
                {
                    _level2 = value;

                    OnPropertyChanged("Level2");

                    _trigger.Level2 = value;
                }
            }
        }

        public double MinLevel
        {
            get
            {
                return _minLevel;
            }

            // Raises either level that is now below the minimum. Example: Level1 at -12 with a new
            // minimum of -10 becomes -10, while Level2 at 3 stays.
            private set
            {
                if (_minLevel != value)
                {
                    _minLevel = value;

                    OnPropertyChanged("MinLevel");

                    Level1 = Math.Max(Level1, value);
                    Level2 = Math.Max(Level2, value);
                }
            }
        }

        public double MaxLevel
        {
            get
            {
                return _maxLevel;
            }

            // Lowers either level that is now above the maximum. Example: Level2 at 15 with a new
            // maximum of 10 becomes 10.
            private set
            {
                if (_maxLevel != value)
                {
                    _maxLevel = value;

                    OnPropertyChanged("MaxLevel");

                    Level1 = Math.Min(Level1, value);
                    Level2 = Math.Min(Level2, value);
                }
            }
        }

        public IList<AnalogTriggerMode> AvailableModes
        {
            get
            {
                return _availableModes;
            }

            private set
            {
                if (_availableModes != value)
                {
                    _availableModes = value;

                    OnPropertyChanged("AvailableModes");
                }
            }
        }

        public AnalogTriggerMode SelectedMode
        {
            get
            {
                return _selectedMode; 
            }

            set
            {
                // The trigger is updated only on an actual change, and only if HalTrigger is an
                // AnalogTrigger.
                if(_selectedMode != value)
                {
                    _selectedMode = value;

                    OnPropertyChanged("SelectedMode");

                    if (HalTrigger is AnalogTrigger)
                    {
                        ((AnalogTrigger)HalTrigger).SelectedMode = value;
                    }
                }
            }
        } 

        /// <summary>
        /// Gate hysteresis modes and any value not listed return false, so they never appear in
        /// AvailableModes.
        /// </summary>
        public static bool SupportsMode(AnalogTriggerMode mode)
        {
            switch (mode)
            {
                case AnalogTriggerMode.TrigAbove:
                case AnalogTriggerMode.TrigBelow:
                case AnalogTriggerMode.TrigRising:
                case AnalogTriggerMode.TrigFalling:
                    return true;

                case AnalogTriggerMode.GatePosHys:
                case AnalogTriggerMode.GateNegHys:
                default:
                    return false;
            }
        }

        public override int SortingValue
        {
            get 
            {
                return 2;
            }
        }

        public override System.Type TriggerType
        {
            get 
            {
                return typeof(AnalogTrigger);
            }
        }

        public override string Name
        {
            get 
            {
                return LocalizedTriggers.Analog;
            }
        }

        #endregion
    }
}
