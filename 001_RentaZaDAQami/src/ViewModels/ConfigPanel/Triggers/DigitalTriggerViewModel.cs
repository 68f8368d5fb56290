/*
 * Wraps a digital trigger so the user can pick its mode, offering only the level and edge modes
 * that the attached device also lists among its digital start-trigger modes. Assigning a device
 * rebuilds that list and reconciles the selection with the trigger. On the first device, the
 * trigger's stored mode is kept if it is still offered; otherwise the first offered mode is used.
 * On later devices, the current selection is kept if it is still offered. Selection changes are
 * written back into the wrapped trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Triggers
{
    public class DigitalTriggerViewModel : DeviceTriggerViewModel
    {
        private IList<DigitalTriggerMode> _availableModes;
        private DigitalTriggerMode _selectedMode;
        /// <summary>
        /// False until the first non-null device is assigned. It decides whether the trigger's
        /// stored mode or the current selection wins when a device arrives.
        /// </summary>
        private bool _initialized;

        private DigitalTrigger _trigger;

        public DigitalTriggerViewModel(DigitalTrigger trigger, bool isStartTrigger)
            : base(trigger, isStartTrigger)
        {
            _trigger = trigger;
        }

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
                    if (value != null)
                    {
                        // Gate modes are filtered out by SupportsMode even when the device reports
                        // them.
                        AvailableModes = value.HalDevice.SupportedDigitalStartTriggerModes.Where(mode => SupportsMode(mode)).ToArray();
                        if (!_initialized)
                        {
                            if (AvailableModes.Contains(_trigger.SelectedMode)) { SelectedMode = _trigger.SelectedMode; }
                            else
                            {
                                // With no offered modes, FirstOrDefault yields the enum's default
                                // value.
                                SelectedMode = AvailableModes.FirstOrDefault();
                                // Written explicitly because the SelectedMode setter skips the
                                // write when the new value equals the current field.
                                _trigger.SelectedMode = SelectedMode;
                            }

                            _initialized = true;
                        }
                        else
                        {
                            if (AvailableModes.Contains(SelectedMode))
                            {
                                // The kept selection is pushed to the trigger again, and the
                                // fallback below is skipped.
                                _trigger.SelectedMode = SelectedMode;
                                return;
                            }
                            
                            SelectedMode = AvailableModes.FirstOrDefault();
                            _trigger.SelectedMode = SelectedMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for High, Low, PositiveEdge and NegativeEdge only; GateHigh, GateLow and
        /// any other value return false.
        /// </summary>
        public static bool SupportsMode(DigitalTriggerMode mode)
        {
            switch(mode)
            {
                case DigitalTriggerMode.High:
                case DigitalTriggerMode.Low:
                case DigitalTriggerMode.PositiveEdge:
                case DigitalTriggerMode.NegativeEdge:
                    return true;

                case DigitalTriggerMode.GateHigh:
                case DigitalTriggerMode.GateLow:
                default:
                    return false;
            }
        }

        public IList<DigitalTriggerMode> AvailableModes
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

        /// <summary>
        /// Equal values are ignored. A change raises the notification and then updates the trigger,
        /// but only while the base HalTrigger is a DigitalTrigger.
        /// </summary>
        public DigitalTriggerMode SelectedMode
        {
            get
            {
                return _selectedMode;
            }
            set
            {
                if (_selectedMode != value)
                {
                    _selectedMode = value;
                    OnPropertyChanged("SelectedMode");

                    if (HalTrigger is DigitalTrigger)
                    {
                        _trigger.SelectedMode = value;  
                    }
                }
            }
        }

        /// <summary>
        /// Sorts after the manual trigger, which returns 0.
        /// </summary>
        public override int SortingValue
        {
            get { return 1; }
        }

        public override Type TriggerType
        {
            get { return typeof(DigitalTrigger); }
        }

        public override string Name
        {
            get { return LocalizedTriggers.DigitalLine; }
        }
    }
}
