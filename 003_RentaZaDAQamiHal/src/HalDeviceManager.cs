using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelvaVik;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Hal.Exceptions;

namespace RentaZa.DAQami.Hal
{
    /// <summary>
    /// This is the preferred entry point into the library.
    /// </summary>
    public class HalDeviceManager : IGalsarenSerializable
    {
        private IPluginDeviceManager[] _deviceManagers;
        private Trigger _startTrigger;
        private Trigger _stopTrigger;
        private readonly IList<Trigger> _availableStartTriggers = new List<Trigger>();
        private readonly IList<Trigger> _availableStopTriggers = new List<Trigger>();

        private CancellationTokenSource _acqCancelSource;

        /// <summary>
        /// Occurs when the <see cref="AvailableStartTriggers"/> or <see cref="AvailableStopTriggers"/> property changes
        /// </summary>
        public event EventHandler<EventArgs> AvailableTriggersChanged = delegate { };

        /// <summary>
        /// Occurs when the <see cref="StartTrigger"/> property value changes
        /// </summary>
        public event EventHandler<EventArgs> StartTriggerChanged = delegate { };

        /// <summary>
        /// Occurs when the <see cref="StopTrigger"/> property value changes
        /// </summary>
        public event EventHandler<EventArgs> StopTriggerChanged = delegate { };

        /// <summary>
        /// Occurs when a <see cref="IHalDevice"/> is added to the configured device list
        /// </summary>
        public event EventHandler<DeviceConfigChangedEventArgs> DeviceConfigured = delegate { };

        /// <summary>
        /// Occurs when a <see cref="IHalDevice"/> is removed from the configured device list
        /// </summary>
        public event EventHandler<DeviceConfigChangedEventArgs> DeviceUnconfigured = delegate { };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceManagers">An array of <see cref="IPluginDeviceManager"/></param>
        internal HalDeviceManager(IPluginDeviceManager[] deviceManagers)
        {
            _deviceManagers = deviceManagers;
            Init();
        }

        #region IGalsarenSerializable Members

        /// <summary>
        /// Constructor called when deserializing object
        /// </summary>
        /// <param name="properties">Deserialized result</param>
        public HalDeviceManager(DeserializationResult properties)
        {
            _deviceManagers = properties.GetValue<IPluginDeviceManager[]>(SerializerKeys.PluginDeviceManagers);
            // The trigger setters run before Init, so _deviceManagers must already be assigned on
            // the line above; each setter calls GetConfiguredDevices to point a restored
            // DeviceTrigger at a configured device.
            StartTrigger = properties.GetValue<Trigger>(SerializerKeys.StartTrigger);
            StopTrigger = properties.GetValue<Trigger>(SerializerKeys.StopTrigger);
            // Init runs UpdateAvailableTriggers after the restored triggers are set, so a restored
            // trigger whose type is still supported is reused as the available instance rather
            // than replaced by a new one from TriggerFactory.
            Init();
        }

        /// <summary>
        /// Set up listeners for plugin device manager events
        /// </summary>
        private void Init()
        {
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                pdm.DeviceConfigured += OnPluginDeviceConfigured;
                pdm.DeviceUnconfigured += OnPluginDeviceUnconfigured;
            }
            UpdateAvailableTriggers();
        }

        /// <summary>
        /// Serialize the object properties
        /// </summary>
        /// <returns>Dictionary containing property information to serialize</returns>
        public IDictionary<string, object> GetSerializableProperties()
        {
            // The keys must match those read by the deserializing constructor; the triggers are
            // saved by instance, not by type.
            return new Dictionary<string, object>
			{
			    {SerializerKeys.PluginDeviceManagers, _deviceManagers},
				{SerializerKeys.StartTrigger, StartTrigger},
				{SerializerKeys.StopTrigger, StopTrigger}
			};
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handle the device configured event from the plugin device managers
        /// </summary>
        /// <param name="sender">Invoking plugin device manager</param>
        /// <param name="e"><see cref="DeviceConfigChangedEventArgs"/></param>
        private void OnPluginDeviceConfigured(object sender, DeviceConfigChangedEventArgs e)
        {
            // A device a plug-in adds by itself (an old configuration file) brings its triggers too.
            UpdateAvailableTriggers();
            DeviceConfigured(this, e);
        }

        /// <summary>
        /// Handle the device unconfigured event from the plugin device managers
        /// </summary>
        /// <param name="sender">Invoking plugin device manager</param>
        /// <param name="e"><see cref="DeviceConfigChangedEventArgs"/></param>
        private void OnPluginDeviceUnconfigured(object sender, DeviceConfigChangedEventArgs e)
        {
            DeviceUnconfigured(this, e);
        }

        #endregion

        /// <summary>
        /// Get a list of available devices of given <see cref="InterfaceType"/>. Gathers devices from 
        /// all plugin device managers
        /// </summary>
        /// <param name="type">Desired interface type, ie <see cref="InterfaceType.USB"/></param>
        /// <returns>All currently available devices of the given <see cref="InterfaceType"/> </returns>
        public IList<IHalDeviceInfo> GetAvailableDevices(InterfaceType type)
        {
            List<IHalDeviceInfo> devList = new List<IHalDeviceInfo>();
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                // The list is built by concatenating each manager's devices in array order, with
                // no duplicates removed.
                IHalDeviceInfo[] pluginDevs = pdm.GetAvailableDevices(type);
                foreach (IHalDeviceInfo di in pluginDevs)
                {
                    devList.Add(di);
                }
            }

            return devList;
        }

        /// <summary>
        /// Get all <see cref="IHalDevice"/> the device managers have configured
        /// </summary>
        /// <returns>All configured devices</returns>
        public IList<IHalDevice> GetConfiguredDevices()
        {
            List<IHalDevice> configured = new List<IHalDevice>();
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                // The list is a fresh copy on each call, so later changes made by the managers do
                // not show up in a list taken earlier.
                configured.AddRange(pdm.ConfiguredDevices);
            }

            return configured;
        }

        /// <summary>
        /// This method updates the list of available start and stop triggers returned by this device manager.
        /// This method is called whenever a device is configured or unconfigured. Based on the devices
        /// current configured the triggers should be regenerated because some devices require support
        /// on multiple configured devices for some triggers.
        /// </summary>
        private void UpdateAvailableTriggers()
        {
            //Get list of configured devices
            IList<IHalDevice> configuredDevices = GetConfiguredDevices();

            //Remove any triggers no longer supported by configured devices
            foreach (var trig in _availableStartTriggers.Where(trig => !configuredDevices.Any(device => device.SupportedStartTriggerTypes.Contains(trig.GetType()))).ToList())
            {
                _availableStartTriggers.Remove(trig);
            }
            // A trigger survives only if at least one configured device still lists its exact
            // runtime type; with no configured devices, every trigger is removed.
            foreach (var trig in _availableStopTriggers.Where(trig => !configuredDevices.Any(device => device.SupportedStopTriggerTypes.Contains(trig.GetType()))).ToList())
            {
                _availableStopTriggers.Remove(trig);
            }

            //Add any newly supported or restore trigger types previously removed by lost trigger support
            foreach (IHalDevice device in configuredDevices)
            {
                foreach (Type startTrigType in device.SupportedStartTriggerTypes)
                {
                    if (!_availableStartTriggers.Any(trigger => trigger.GetType() == startTrigType))
                    {
                        Trigger trigger;
                        // Reusing the current StartTrigger instance keeps its settings and lets
                        // the Contains check below find it, so the selection is not reset to
                        // manual.
                        if (StartTrigger != null && startTrigType == StartTrigger.GetType())
                        {
                            trigger = StartTrigger;
                        }
                        else
                        {
                            trigger = TriggerFactory.GetTrigger(startTrigType, device);
                        }
                        _availableStartTriggers.Add(trigger);
                    }
                }
                foreach (Type stopTrigType in device.SupportedStopTriggerTypes)
                {
                    if (!_availableStopTriggers.Any(trigger => trigger.GetType() == stopTrigType))
                    {
                        Trigger trigger;
                        // The same reuse rule applies to the stop trigger, so its selection
                        // survives when the available stop triggers are rebuilt.
                        if (StopTrigger != null && stopTrigType == StopTrigger.GetType())
                        {
                            trigger = StopTrigger;
                        }
                        else
                        {
                            trigger = TriggerFactory.GetTrigger(stopTrigType, device);
                        }
                        _availableStopTriggers.Add(trigger);
                    }
                }
            }

            //Update StartTrigger and StopTrigger properties if their current value is not still valid
            if (StartTrigger == null || !AvailableStartTriggers.Contains(StartTrigger))
            {
                // The result can be null if no available start trigger is a ManualTrigger, for
                // example when no devices are configured.
                StartTrigger = AvailableStartTriggers.FirstOrDefault(trigger => trigger is ManualTrigger);
            }
            if (StopTrigger == null || !AvailableStopTriggers.Contains(StopTrigger))
            {
                StopTrigger = AvailableStopTriggers.FirstOrDefault(trigger => trigger is ManualTrigger);
            }

            // This is raised on every call, even when neither list changed.
            AvailableTriggersChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A list of available starg triggers based on what the configured
        /// devices can support
        /// </summary>
        public IList<Trigger> AvailableStartTriggers
        {
            get
            {
                return _availableStartTriggers;
            }
        }

        /// <summary>
        /// The currently set start trigger for data acquisition
        /// </summary>
        public Trigger StartTrigger
        {
            get { return _startTrigger; }
            set
            {
                // Assigning the same instance again raises no event and skips the device check
                // below.
                if (!ReferenceEquals(_startTrigger, value))
                {
                    _startTrigger = value;
                    // The changed event fires before the DeviceTrigger's device is adjusted, so
                    // handlers can still see the old device.
                    StartTriggerChanged(this, EventArgs.Empty);
                    //When setting a device trigger type make sure a supported device is set
                    if (value is DeviceTrigger)
                    {
                        DeviceTrigger deviceTrig = (DeviceTrigger)value;
                        IList<IHalDevice> configuredDevices = GetConfiguredDevices();
                        if (!configuredDevices.Contains(deviceTrig.Device))
                        {
                            // When no configured device supports this trigger type, Device becomes
                            // null.
                            deviceTrig.Device = configuredDevices.FirstOrDefault(device => device.SupportedStartTriggerTypes.Contains(deviceTrig.GetType()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The currently set stop trigger for data acquisition
        /// </summary>
        public Trigger StopTrigger
        {
            get { return _stopTrigger; }
            set
            {
                if (!ReferenceEquals(_stopTrigger, value))
                {
                    _stopTrigger = value;
                    StopTriggerChanged(this, EventArgs.Empty);
                    //When setting a device trigger type make sure a supported device is set
                    if (value is DeviceTrigger)
                    {
                        DeviceTrigger deviceTrig = (DeviceTrigger)value;
                        IList<IHalDevice> configuredDevices = GetConfiguredDevices();
                        if (!configuredDevices.Contains(deviceTrig.Device))
                        {
                            // When no configured device supports this trigger type, Device becomes
                            // null.
                            deviceTrig.Device = configuredDevices.FirstOrDefault(device => device.SupportedStopTriggerTypes.Contains(deviceTrig.GetType()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A list of available stop triggers based on what the configured
        /// devices can support
        /// </summary>
        public IList<Trigger> AvailableStopTriggers
        {
            get
            {
                return _availableStopTriggers;
            }
        }

        /// <summary>
        /// Prepare all devices for an upcoming Acq
        /// </summary>
        /// <param name="progress">Dispatch progress information from the operation</param>
        /// <param name="acqCancelSource">Cancellation source handling the token</param>
        async public Task PrepAcq(IProgress<ScanProgress> progress, CancellationTokenSource acqCancelSource)
        {
            // The source is kept so StartAcq cancels through the same token; StartAcq therefore
            // relies on PrepAcq having run first.
            _acqCancelSource = acqCancelSource;
            IList<IHalDevice> configuredDevices = GetConfiguredDevices();
            // This check throws before any plugin manager is asked to prepare.
            if (configuredDevices.Count() < 1)
            {
                throw new NoConfiguredDevicesException();
            }
            List<Task> prepTasks = new List<Task>();
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                // Every plugin manager is called, including one with no configured devices, and
                // each receives the same triggers and cancel source.
                Task prepTask = pdm.PrepAcq(progress, _acqCancelSource, StartTrigger, StopTrigger);
                prepTasks.Add(prepTask);
            }
            // If one task fails, the shared source is cancelled so the other managers stop too.
            await TaskUtils.WhenAllCancelOnException(prepTasks, _acqCancelSource);
        }

        /// <summary>
        /// Start all acquisitions previously prepped with <see cref="PrepAcq(IProgress{ScanProgress}, CancellationTokenSource)"/>
        /// </summary>
        async public Task StartAcq()
        {
            IList<IHalDevice> configuredDevices = GetConfiguredDevices();
            if (configuredDevices.Count() < 1)
            {
                throw new NoConfiguredDevicesException();
            }
            List<Task> acqTasks = new List<Task>();
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                Task acqTask = pdm.StartAcq();
                acqTasks.Add(acqTask);
            }
            // This uses the source stored by the last PrepAcq call.
            await TaskUtils.WhenAllCancelOnException(acqTasks, _acqCancelSource);
        }

        /// <summary>
        /// Checks if the given device info is already present by
        /// checking if the list of configured devices contains a device
        /// with the same physical device info.
        /// </summary>
        /// <param name="configuredDevices">List of currently configured devices to see if the given info, info, is already configured</param>
        /// <param name="info">Device info representing the physical device being configured</param>
        /// <param name="result">Out parameter to return the found device if already configured</param>
        /// <returns>True if device found, else false</returns>
        private bool TryGetConfiguredDevice(IList<IHalDevice> configuredDevices, IHalDeviceInfo info, out IHalDevice result)
        {
            // This returns the first device that matches by physical identity, not by reference.
            foreach (IHalDevice device in configuredDevices)
            {
                if (device.IsSamePhysicalDevice(info))
                {
                    result = device;
                    return true;
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Configure the device represented by the given info for specified board number.
        /// Delegates to appropriate plugin device manager based on the given info type.
        /// </summary>
        /// <param name="boardNum">Desired board number for the device</param>
        /// <param name="deviceInfo">Device information class with device settings</param>
        /// <returns><see cref="IHalDevice"/> representing configured device</returns>
        /// <exception cref="InvalidOperationException">If the device type is unsupported.</exception>
        public IHalDevice ConfigureDevice(int boardNum, IHalDeviceInfo deviceInfo)
        {
            IHalDevice configured;

            //Make sure we don't already have a compatable device configured.
            //This can happen if there are especially stubborn lost devices
            //left in the system over years of different versions and or build 
            //configuration scheme changes and so on. This logic was added 
            //to correct an issue where a board number would be allocated to
            //a device but then not be used. 
            IList<IHalDevice> configuredDevices = GetConfiguredDevices();
            // A device that is already configured is returned as it is; boardNum is ignored and
            // the triggers are not updated.
            if (TryGetConfiguredDevice(configuredDevices, deviceInfo, out configured))
            {
                return configured;
            }

            // Only the first manager in array order that supports the info configures it, so the
            // order of _deviceManagers decides ownership.
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                if (pdm.SupportsDevice(deviceInfo))
                {
                    configured = pdm.ConfigureDevice(boardNum, deviceInfo);
                    break;
                }
            }
            // configured is still null here, left by the failed lookup, when no manager supports
            // the info.
            if (configured == null)
                throw new InvalidOperationException("Unsupported device type");

            UpdateAvailableTriggers();

            //If there were no configured devices until now we should set the trigger types to 
            //Manual to ensure the user has a reasonable set of safe triggers available for start and stop
            if (configuredDevices.Count == 0)
            {
                StartTrigger = AvailableStartTriggers.First(trigger => trigger is ManualTrigger);
                StopTrigger = AvailableStopTriggers.First(trigger => trigger is ManualTrigger);
            }

            return configured;
        }

        /// <summary>
        /// Poorly named method that <b>removes</b> a configured device.<br />
        /// Removes the given <see cref="IHalDevice"/> from its associated <see cref="IPluginDeviceManager"/>
        /// configured device list.
        /// Use this method to remove devices from the library.
        /// </summary>
        /// <param name="device">Device to be removed from associated <see cref="IPluginDeviceManager"/> configured device list</param>
        public void UnconfigureDevice(IHalDevice device)
        {
            foreach (IPluginDeviceManager pdm in _deviceManagers)
            {
                // Every manager is asked to remove the device; the manager that does not hold it
                // is expected to ignore the request.
                pdm.UnconfigureDevice(device);
            }

            // Triggers are rebuilt first; a trigger whose type lost all support has already been
            // replaced here, and the code below handles a surviving DeviceTrigger still bound to
            // the removed device.
            UpdateAvailableTriggers();

            //If the triggers are referring to the device we just removed
            //see if we can keep the trigger by choosing one of the other remaining
            //configured devices that also supports the selected trigger. If another
            //supported device can't be chosen then set the trigger back to the default
            //and let the user work it out
            if (StartTrigger is DeviceTrigger)
            {
                DeviceTrigger deviceTrigger = (DeviceTrigger)StartTrigger;
                if (deviceTrigger.Device.IsSamePhysicalDevice(device))
                {
                    IList<IHalDevice> configuredDevices = GetConfiguredDevices();
                    // The first remaining device that supports the same trigger type takes over,
                    // keeping the user's trigger instance and its settings.
                    IHalDevice newDeviceForTrigger = configuredDevices.FirstOrDefault(deviceToCheck => deviceToCheck.SupportedStartTriggerTypes.Contains(deviceTrigger.GetType()));
                    if (newDeviceForTrigger != null)
                    {
                        deviceTrigger.Device = newDeviceForTrigger;
                    }
                    else
                    {
                        //No other devices support the current start trigger type so
                        //fall back to the first available start trigger
                        StartTrigger = AvailableStartTriggers.FirstOrDefault();
                    }
                }
            }
            if (StopTrigger is DeviceTrigger)
            {
                DeviceTrigger deviceTrigger = (DeviceTrigger)StopTrigger;
                if (deviceTrigger.Device.IsSamePhysicalDevice(device))
                {
                    IList<IHalDevice> configuredDevices = GetConfiguredDevices();
                    IHalDevice newDeviceForTigger = configuredDevices.FirstOrDefault(deviceToCheck => deviceToCheck.SupportedStopTriggerTypes.Contains(deviceTrigger.GetType()));
                    if (newDeviceForTigger != null)
                    {
                        deviceTrigger.Device = newDeviceForTigger;
                    }
                    else
                    {
                        //No other devices support the current stop trigger type so
                        //fall back to the first available stop trigger
                        StopTrigger = AvailableStopTriggers.FirstOrDefault();
                    }
                }
            }
        }

        private static class SerializerKeys
        {
            /// <summary>
            /// These strings are stored with saved state, so changing them stops earlier saves from
            /// loading.
            /// </summary>
            public const string PluginDeviceManagers = "PluginDeviceManagers";
            public const string StartTrigger = "StartTrigger";
            public const string StopTrigger = "StopTrigger";
        }
    }
}
