/*
 * Wraps one data acquisition board for the hardware abstraction layer. Each ULDevice registers its
 * board number with UlApi, learns its capabilities, builds its channel groups and lists the start
 * and stop triggers those capabilities allow. There are three constructors: one for a live board,
 * which registers at once and probes expansion channel counts; one that takes ready-made caps
 * without registering; and one that reads serialized properties and may hold legacy triggers until
 * a parent HalDeviceManager finishes loading. Registration state lives in _addedToUL, and changing
 * BoardNum or DeviceInfo, or disposing, releases the board. The nested ChannelGroupCollection
 * holds the groups in a dictionary and also exposes a typed property for each one.
 */
using System.Linq;
using MelvaVik;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.Triggers;

namespace RentaZa.DAQami.Hal.UL
{
    [DebuggerDisplay("{DeviceInfo.Name} (Serial# {DeviceInfo.SerialNumber}, Board# {BoardNum})")]
    public class ULDevice : IHalDevice, IParentNodeDeserializationListener
    {
        /// <summary>
        /// GetSerializableProperties writes with these keys and the deserializing constructor reads
        /// with them, so a changed value stops saved files from loading. StartTrigger and
        /// StopTrigger are only read, and only for files older than 3.1.
        /// </summary>
        private static class SerializerKeys
        {
            public const string DeviceInfo = "DeviceInfo";
            public const string DeviceCaps = "DeviceCaps";
            public const string ChannelGroups = "ChannelGroups";
            public const string SelectedChannelMode = "SelectedChannelMode";
            public const string HasExpansion = "HasExpansion";
            public const string StartTrigger = "StartTrigger";
            public const string StopTrigger = "StopTrigger";
        }

        /// <summary>
        /// Used in two places: GetDeviceDescriptor takes it as the default port for non-remote
        /// manual network devices, and SetConnectionCode writes it as the BIENETCONFIGSTATE value.
        /// </summary>
        private const int BIDISCONNECT_PASSWORD = 54211;

        /// <summary>
        /// SetConnectionCode passes this to Thread.Sleep, so each ignored-code retry waits 100 ms.
        /// With its 25-attempt limit, that is at most about 2.5 s of sleeping.
        /// </summary>
        private const int UL_MAX_BOARDS = 100;
        /// <summary>
        /// Timeout in milliseconds for the single manual network probe in GetDeviceDescriptor.
        /// </summary>
        private const int NET_DISCOVERY_TIMEOUT_MS = 1000;
        /// <summary>
        /// Reported through DeserializerParentNodeTypes. ParentNodeDeserializationComplete acts on
        /// these two types and ignores any other.
        /// </summary>
        private static readonly IList<Type> _parentNodeTypes = new Type[]
        {
            typeof(ULDeviceManager),
            typeof(HalDeviceManager)
        };

        /// <summary>
        /// Starts with an empty delegate, so the SelectedChannelMode setter can raise the event
        /// without a null check when nothing is subscribed.
        /// </summary>
        public event EventHandler<SelectedChannelModeChangedEventArgs> SelectedChannelModeChanged = delegate { };

        #region Private fields
        /// <summary>
        /// -1 means no board is assigned, and AddToUL throws for any negative value. The
        /// deserializing constructor leaves this at -1.
        /// </summary>
        private int _boardNum = -1;
        private ULDeviceInfo _deviceInfo;
        private DeviceCaps _caps;
        private readonly ChannelGroupCollection _subsystems;
        /// <summary>
        /// Keeps its default enum value when the caps list no channel modes.
        /// </summary>
        private ChannelMode _selectedChannelMode;
        private bool _hasExpansion;
        /// <summary>
        /// Set true only at the very end of AddToUL. AddToUL and RemoveFromUL check it so that
        /// ReleaseDaqDevice is called only for a board that this object created.
        /// </summary>
        private bool _addedToUL;
        public IList<Type> DeserializerParentNodeTypes { get { return _parentNodeTypes; } }

        /// <summary>
        /// Read only from files older than 3.1. They are kept until the HalDeviceManager parent
        /// finishes deserializing and are then moved onto it.
        /// </summary>
        private Trigger _legacyStartTrigger;
        private Trigger _legacyStopTrigger;
        #endregion

        /// <summary>
        /// UpdateAvailableTriggers only ever adds to these lists. The properties return the lists
        /// themselves, so callers see later additions.
        /// </summary>
        protected readonly List<Type> _supportedStartTriggerTypes = new List<Type>();
        protected readonly List<Type> _supportedStopTriggerTypes = new List<Type>();
        /// <summary>
        /// Start empty, so the mode properties never return null before UpdateAvailableTriggers
        /// runs. Each update replaces the whole list.
        /// </summary>
        private IList<AnalogTriggerMode> _supportedAnalogStartTriggerModes = new AnalogTriggerMode[0];
        private IList<DigitalTriggerMode> _supportedDigitalStartTriggerModes = new DigitalTriggerMode[0];

        /// <summary>
        /// The order of steps matters. AddToUL runs first because expansion probing and dynamic
        /// DeviceCaps both query the board. _hasExpansion must be settled before the
        /// StaticDeviceCaps lookup because it is part of the key. Caps must exist before
        /// SupportedChannelModes is read, and before ChannelGroupCollection reads
        /// SelectedChannelMode. The groups must exist before UpdateAvailableTriggers checks them.
        /// </summary>
        public ULDevice(int boardNum, ULDeviceInfo deviceInfo, ULDeviceManager deviceManager, bool forceDynamicCaps)
        {
            _boardNum = boardNum;
            _deviceInfo = deviceInfo;
            ULDeviceManager = deviceManager;
            AddToUL();
            _hasExpansion = false;

            Tuple<uint, bool> expansionChannelCount;

            // Only product IDs listed in _expansionChannelCount are probed; all others keep
            // _hasExpansion false. For example, 208 maps to (64, false), so BIINUMCHANS is read
            // and expansion is true only when it reports exactly 64. For 306, which maps to (64,
            // true), the BIACHANS count is compared instead.
            if (_expansionChannelCount.TryGetValue(deviceInfo.ProductId, out expansionChannelCount))
            {
                uint channelNumberRequired = expansionChannelCount.Item1;
                bool useIso = expansionChannelCount.Item2;

                int channelNumberOnDevice;
                if (useIso)
                {
                    channelNumberOnDevice = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, _boardNum, 0, UlApi.ConfigItem.BIACHANS);
                }
                else
                {
                    channelNumberOnDevice = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, _boardNum, 0, UlApi.ConfigItem.BIINUMCHANS);
                }
                _hasExpansion = channelNumberOnDevice == channelNumberRequired;
            }

            // forceDynamicCaps skips the static table. Otherwise the static caps for (ProductId,
            // _hasExpansion) are used when present, and caps are queried from the board only when
            // no entry exists.
            if (forceDynamicCaps || !StaticDeviceCaps.TryGet(deviceInfo.ProductId, _hasExpansion, out _caps))
            {
                _caps = new DeviceCaps(BoardNum);
            }

            // If the caps list no modes, the selected mode stays at its default value.
            IList<ChannelMode> modes = SupportedChannelModes;
            if (modes.Count > 0)
            {
                _selectedChannelMode = modes[0];
            }

            _subsystems = new ChannelGroupCollection(this);

            // Runs after _subsystems is built, so the analog input channels exist to be updated.
            if (Caps.Ai.IsRangeConfiguredInInstaCal)
            {
                UpdateVoltageRangesToMatchInstaCal();
            }

            UpdateAvailableTriggers();
        }

        /// <summary>
        /// Queries every FirmwareType value for the given board number and returns only those with
        /// a non-blank version string. The result is returned and not stored.
        /// </summary>
        private IList<FirmwareVersionInfo> GetFirmwareVersionsFromDevice(int boardNum)
        {
            List<FirmwareVersionInfo> versionInfoItems = new List<FirmwareVersionInfo>();
            foreach (var firmwareType in (FirmwareType[])Enum.GetValues(typeof(FirmwareType)))
            {
                string version = UlApi.GetConfigString(UlApi.InfoType.BOARDINFO, boardNum, (int)firmwareType, UlApi.ConfigItem.BIDEVVERSION);
                if (!string.IsNullOrWhiteSpace(version))
                {
                    versionInfoItems.Add(new FirmwareVersionInfo(version, firmwareType));
                }
            }
            return versionInfoItems;
        }

        /// <summary>
        /// Runs the same query for BoardNum and replaces _deviceInfo.FirmwareVersions with the
        /// result. Blank versions are left out, so the list can be empty. AddToUL calls this last,
        /// after the board is created and reachable.
        /// </summary>
        private void UpdateFirmwareVersions()
        {
            IList<FirmwareVersionInfo> versionInfoItems = new List<FirmwareVersionInfo>();
            foreach (FirmwareType firmwareType in Enum.GetValues(typeof(FirmwareType)))
            {
                string version = UlApi.GetConfigString(UlApi.InfoType.BOARDINFO, BoardNum, (int)firmwareType, UlApi.ConfigItem.BIDEVVERSION);
                if (!string.IsNullOrWhiteSpace(version))
                {
                    versionInfoItems.Add(new FirmwareVersionInfo(version, firmwareType));
                }
            }
            
            _deviceInfo.FirmwareVersions = versionInfoItems;
        }

        /// <summary>
        /// Builds a device from supplied caps without touching hardware. The board number is set to
        /// 0, but AddToUL is not called, so _addedToUL stays false and no expansion probing
        /// happens. hasExpansion is taken as given.
        /// </summary>
        public ULDevice(ULDeviceInfo deviceInfo, DeviceCaps caps, ChannelMode selectedChannelMode, bool hasExpansion, ULDeviceManager deviceManager)
        {
            _boardNum = 0;
            _deviceInfo = deviceInfo;
            ULDeviceManager = deviceManager;

            _caps = caps;
            IList<ChannelMode> modes = SupportedChannelModes;
            // The requested mode is kept if it is supported or if the caps list no modes.
            // Otherwise the first supported mode wins. For example, with modes {A, B}, a request
            // for C gives A; with an empty list, C is kept.
            if (modes.Count() > 0 && !modes.Contains(selectedChannelMode))
            {
                _selectedChannelMode = modes[0];
            }
            else
            {
                _selectedChannelMode = selectedChannelMode;
            }
            _subsystems = new ChannelGroupCollection(this);

            _hasExpansion = hasExpansion;
            UpdateAvailableTriggers();
        }

        /// <summary>
        /// Does not set a board number, which stays -1, and does not register with UlApi.
        /// ULDeviceManager is filled in later by ParentNodeDeserializationComplete.
        /// </summary>
        public ULDevice(DeserializationResult properties)
        {
            _deviceInfo = properties.GetValue<ULDeviceInfo>(SerializerKeys.DeviceInfo);
            _hasExpansion = properties.GetValue<bool>(SerializerKeys.HasExpansion);

            // Mirrors GetSerializableProperties, which writes DeviceCaps only when the static
            // table has no entry. The static table wins over stored caps. Stored caps that are no
            // longer up to date throw DeviceCapsOutOfDateException, and the device is not built.
            if (!StaticDeviceCaps.TryGet(_deviceInfo.ProductId, _hasExpansion, out _caps))
            {
                _caps = properties.GetValue<DeviceCaps>(SerializerKeys.DeviceCaps);
                if (!Caps.IsUpToDate)
                {
                    throw new DeviceCapsOutOfDateException();
                }
            }

            // A saved mode that the current caps no longer list is replaced by the first supported
            // mode.
            _selectedChannelMode = properties.GetValue<ChannelMode>(SerializerKeys.SelectedChannelMode);
            IList<ChannelMode> modes = SupportedChannelModes;
            if (modes.Count() > 0 && !modes.Contains(_selectedChannelMode))
            {
                _selectedChannelMode = modes[0];
            }

            // Saved groups are copied in, and AddMissingChannelGroups builds a fresh group for any
            // type missing from the file.
            _subsystems = new ChannelGroupCollection(properties.GetValue<IDictionary<ChannelGroupType, HalChannelGroup>>(SerializerKeys.ChannelGroups), this);
            // Runs before UpdateAvailableTriggers and only changes the composite input pacer type.
            // Newer files keep the pacer type they saved.
            if (properties.FileVersion < 4.1)
            {
                if (DeviceInfo.ProductId == 302 || DeviceInfo.ProductId == 295)
                {
                    // Fixup legacy devices if the file version is older
                    _subsystems.CompositeIn.PacerType = InputPacerType.DigitalHardware;
                }
            }
            UpdateAvailableTriggers();

            if (properties.FileVersion < 3.1)
            {
                //Serialization fix-up for legacy file version. 
                // Triggers were moved out of the device and into the device manager in version 3.1.
                _legacyStartTrigger = properties.GetValue<Trigger>(SerializerKeys.StartTrigger);
                // These fields stay set until a HalDeviceManager parent calls
                // ParentNodeDeserializationComplete.
                _legacyStopTrigger = properties.GetValue<Trigger>(SerializerKeys.StopTrigger);
            }
        }

        /// <summary>
        /// Called when each parent node finishes deserializing. A ULDeviceManager parent restores
        /// the back-reference, which is never serialized. A HalDeviceManager parent receives any
        /// pending legacy triggers. The fields are then cleared, so a repeated call cannot
        /// overwrite triggers that were set on the manager afterwards.
        /// </summary>
        public void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            if (obj is ULDeviceManager)
            {
                ULDeviceManager = (ULDeviceManager)obj;
            }
            else if (obj is HalDeviceManager)
            {
                HalDeviceManager deviceManager = (HalDeviceManager)obj;
                //Serialization fix-up for legacy file version. 
                // Triggers were moved out of the device and into the device manager in version 3.1.
                if (_legacyStartTrigger != null)
                {
                    deviceManager.StartTrigger = _legacyStartTrigger;
                    _legacyStartTrigger = null;
                }
                if (_legacyStopTrigger != null)
                {
                    deviceManager.StopTrigger = _legacyStopTrigger;
                    _legacyStopTrigger = null;
                }
            }
        }

        /// <summary>
        /// Builds the key/value map that the deserializing constructor reads back. BoardNum,
        /// Descriptor and the trigger lists are not written, so they are rebuilt or reassigned
        /// after loading.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            Dictionary<string, object> props = new Dictionary<string, object>();
            props.Add(SerializerKeys.DeviceInfo, _deviceInfo);

            // Caps are stored only when no static entry exists for (ProductId, HasExpansion),
            // because loading tries the static table first.
            if (!StaticDeviceCaps.ContainsCaps(_deviceInfo.ProductId, HasExpansion))
            {
                props.Add(SerializerKeys.DeviceCaps, Caps);
            }

            // Writes the raw inner dictionary; the deserializing constructor wraps it in a new
            // ChannelGroupCollection.
            props.Add(SerializerKeys.ChannelGroups, Subsystems.InternalCollection);
            props.Add(SerializerKeys.SelectedChannelMode, SelectedChannelMode);
            props.Add(SerializerKeys.HasExpansion, HasExpansion);

            return props;
        }

        #region Public properties

        /// <summary>
        /// Releases the board if it is still registered. Dispose(bool) ignores its flag and calls
        /// RemoveFromUL either way. A later finalizer run after Dispose does nothing, because
        /// _addedToUL is false by then.
        /// </summary>
        ~ULDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            RemoveFromUL();
        }

        /// <summary>
        /// ManualTrigger for both start and stop, and SampleCountStopTrigger for stop, are always
        /// made present. Analog or digital start triggers are added only when the chosen
        /// subsystem's trigger types convert to at least one mode. Types are never removed, so
        /// calling this again adds no duplicates but also keeps types that no longer apply.
        /// </summary>
        private void UpdateAvailableTriggers()
        {
            if (!_supportedStopTriggerTypes.Any(triggerType => triggerType == typeof(ManualTrigger)))
            {
                _supportedStopTriggerTypes.Add(typeof(ManualTrigger));
            }
            if (!_supportedStopTriggerTypes.Any(triggerType => triggerType == typeof(SampleCountStopTrigger)))
            {
                _supportedStopTriggerTypes.Add(typeof(SampleCountStopTrigger));
            }

            if (!_supportedStartTriggerTypes.Any(triggerType => triggerType == typeof(ManualTrigger)))
            {
                _supportedStartTriggerTypes.Add(typeof(ManualTrigger));
            }

            // The source is the first of AI, CI and DI whose group is non-null and whose caps
            // support pacing. For example, if AI pacing is unsupported but CI pacing is supported,
            // CI's trigger types are used. If none qualifies, the list is empty and only the
            // manual start trigger is offered.
            IList<UlApi.TriggerTypes> triggerTypes;
            if (_subsystems.AnalogIn != null && Caps.Ai.IsPacerSupported)
            {
                triggerTypes = Caps.Ai.SupportedTriggerTypes;
            }
            else if (_subsystems.CounterIn != null && Caps.Ci.IsPacerSupported)
            {
                triggerTypes = Caps.Ci.SupportedTriggerTypes;
            }
            else if (_subsystems.Digital != null && Caps.Di.IsPacerSupported)
            {
                triggerTypes = Caps.Di.SupportedTriggerTypes;
            }
            else
            {
                triggerTypes = new UlApi.TriggerTypes[0];
            }

            _supportedAnalogStartTriggerModes = GetAnalogTriggerModes(triggerTypes);
            if (_supportedAnalogStartTriggerModes.Count > 0)
            {
                if (!_supportedStartTriggerTypes.Any(triggerType => triggerType == typeof(AnalogTrigger)))
                {
                    _supportedStartTriggerTypes.Add(typeof(AnalogTrigger));
                }
            }

            _supportedDigitalStartTriggerModes = GetDigitalTriggerModes(triggerTypes);
            if (_supportedDigitalStartTriggerModes.Count > 0)
            {
                if (!_supportedStartTriggerTypes.Any(triggerType => triggerType == typeof(DigitalTrigger)))
                {
                    _supportedStartTriggerTypes.Add(typeof(DigitalTrigger));
                }
            }
        }

        public bool HasExpansion
        {
            get { return _hasExpansion; }
        }

        /// <summary>
        /// Unlike the debugger display, this text leaves out the board number. Without device info
        /// it falls back to object's default, which is the type name.
        /// </summary>
        public override string ToString()
        {
            if (_deviceInfo != null)
            {
                return _deviceInfo.Name + " (Serial# " + _deviceInfo.SerialNumber + ")";
            }
            return base.ToString();
        }

        public IList<Type> SupportedStartTriggerTypes
        {
            get { return _supportedStartTriggerTypes; }
        }

        public IList<AnalogTriggerMode> SupportedAnalogStartTriggerModes
        {
            get { return _supportedAnalogStartTriggerModes; }
        }

        public IList<DigitalTriggerMode> SupportedDigitalStartTriggerModes
        {
            get { return _supportedDigitalStartTriggerModes; }
        }

        public IList<Type> SupportedStopTriggerTypes
        {
            get { return _supportedStopTriggerTypes; }
        }

        /// <summary>
        /// Converts each UL trigger type and drops those that ULTypeConverter maps to null. Input
        /// order is kept, and a duplicate is kept if two types convert to the same mode. The result
        /// is a fixed-size array, so callers cannot add to it.
        /// </summary>
        private static IList<DigitalTriggerMode> GetDigitalTriggerModes(IList<UlApi.TriggerTypes> triggerTypes)
        {
            var modes = new List<DigitalTriggerMode>();
            foreach (var triggerType in triggerTypes)
            {
                DigitalTriggerMode? mode = ULTypeConverter.ConvertToDigitalTriggerMode(triggerType);
                if (mode.HasValue)
                {
                    modes.Add(mode.Value);
                }
            }
            return modes.ToArray();
        }

        /// <summary>
        /// Works the same way as GetDigitalTriggerModes, but for analog trigger modes.
        /// </summary>
        private static IList<AnalogTriggerMode> GetAnalogTriggerModes(IList<UlApi.TriggerTypes> triggerTypes)
        {
            var modes = new List<AnalogTriggerMode>();
            foreach (var triggerType in triggerTypes)
            {
                AnalogTriggerMode? mode = ULTypeConverter.ConvertToAnalogTriggerMode(triggerType);
                if (mode.HasValue)
                {
                    modes.Add(mode.Value);
                }
            }
            return modes.ToArray();
        }

        public DeviceCaps Caps
        {
            get { return _caps; }
        }

        public ULDeviceInfo ULDeviceInfo
        {
            get { return _deviceInfo; }
        }

        /// <summary>
        /// Boards whose temperature and voltage channels are shared, or that lack separate AI and
        /// TI ranges, always give false. Product 0xE1 reads the channel's BICURRENTGAIN and treats
        /// 10 to 14 inclusive as temperature, so gain 12 gives true and 15 gives false. Other
        /// products read BITEMPSENSORTYPE: RTD, thermistor, thermocouple and semiconductor give
        /// true, and anything else gives false.
        /// </summary>
        private bool GetIsULConfiguredTemperatureChannelFromDevice(int chNum)
        {
            if(Caps.Ai.TemperatureAndVoltageChannelsShared)
            {
                return false;
            }
            else if(Caps.Ai.SupportsAiAndTiRanges)
            {
                if(Caps.ProductId == 0xE1)
                {
                    int gain = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, BoardNum, chNum, UlApi.ConfigItem.BICURRENTGAIN);

                    if((gain >= 10) && (gain <= 14))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    var currentRange = UlApi.GetConfigEnum<UlApi.TempSensorType>(UlApi.InfoType.BOARDINFO, BoardNum, chNum, UlApi.ConfigItem.BITEMPSENSORTYPE);
                    switch (currentRange)
                    {
                        case UlApi.TempSensorType.RTD:
                        case UlApi.TempSensorType.THERMISTOR:
                        case UlApi.TempSensorType.THERMOCOUPLE:
                        case UlApi.TempSensorType.SEMICONDUCTOR:
                            return true;
                        case UlApi.TempSensorType.DISABLED:
                        case UlApi.TempSensorType.VOLTAGE:
                            return false;
                        default:
                            return false;
                    }
                }                
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null device gives false; otherwise the result depends only on the device infos.
        /// </summary>
        public bool IsSamePhysicalDevice(IHalDevice device)
        {
            if (device == null)
            {
                return false;
            }
            return IsSamePhysicalDevice(device.DeviceInfo);
        }

        /// <summary>
        /// Matches on interface type, product ID and unique ID. Serial number and board number are
        /// ignored. Any info that is not a ULDeviceInfo, including null, gives false.
        /// </summary>
        public bool IsSamePhysicalDevice(IHalDeviceInfo deviceInfo)
        {
            if (deviceInfo is ULDeviceInfo)
            {
            ULDeviceInfo daqDeviceInfo = (ULDeviceInfo)deviceInfo;
                return (daqDeviceInfo.InterfaceType == _deviceInfo.InterfaceType &&
                        daqDeviceInfo.ProductId == _deviceInfo.ProductId &&
                        daqDeviceInfo.UniqueId == _deviceInfo.UniqueId);
            }
            return false;
        }

        /// <summary>
        /// Gives typed access to the groups. ChannelGroups returns the same object, seen as a plain
        /// dictionary.
        /// </summary>
        internal ChannelGroupCollection Subsystems
        {
            get { return _subsystems; }
        }

        public IDictionary<ChannelGroupType, HalChannelGroup> ChannelGroups
        {
            get { return _subsystems; }
        }

        /// <summary>
        /// Reads through Caps, so it works only once _caps is set. Each constructor reads it after
        /// assigning caps.
        /// </summary>
        public IList<ChannelMode> SupportedChannelModes
        {
            get { return Caps.Ai.SupportedChannelModes; }
        }

        /// <summary>
        /// Assigning the same reference does nothing. A value that is not a ULDeviceInfo, including
        /// null, throws InvalidOperationException. Before the swap, the registration made under the
        /// old info is released, so AddToUL must run again. Caps and channels are not rebuilt.
        /// </summary>
        public IHalDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set
            {
                if (_deviceInfo != value)
                {
                    ULDeviceInfo deviceInfo = value as ULDeviceInfo;
                    if (deviceInfo == null)
                    {
                        throw new InvalidOperationException("Unexpected DeviceInfo type");
                    }
                    RemoveFromUL();
                    _deviceInfo = deviceInfo;
                }
            }
        }

        /// <summary>
        /// RemoveFromUL runs before the new value is stored, because ReleaseDaqDevice uses
        /// _boardNum. Swapping the two steps would release the new number and leave the old board
        /// registered.
        /// </summary>
        public int BoardNum
        {
            get { return _boardNum; }
            set
            {
                if (_boardNum != value)
                {
                    RemoveFromUL();
                    _boardNum = value;
                }
            }
        }

        public UlApi.DaqDeviceDescriptor Descriptor { get; set; }

        /// <summary>
        /// Does not check the value against SupportedChannelModes. Existing AI channels are first
        /// deactivated and then replaced with channels built for the new mode. The event is raised
        /// after the swap, and it is raised even when there is no AI group.
        /// </summary>
        public ChannelMode SelectedChannelMode
        {
            get { return _selectedChannelMode; }
            set
            {
                if (_selectedChannelMode != value)
                {
                    _selectedChannelMode = value;
                    if (_subsystems.AnalogIn != null)
                    {
                        foreach (var ch in _subsystems.AnalogIn)
                        {
                            ch.IsActive = false;
                        }
                        _subsystems.AnalogIn.ResetChannels(ChannelGroupFactory.GetAiChannels(value, this));
                    }
                    SelectedChannelModeChanged(this, new SelectedChannelModeChangedEventArgs(value));
                }
            }
        }
        #endregion Public properties

        #region Internal methods
        /// <summary>
        /// Negative board numbers throw InvalidOperationException. An existing registration is
        /// released first, so calling this twice re-creates the board. A creation failure becomes
        /// DeviceNotDetectedException. If the connection code or serial number step fails after
        /// creation, the board is released before the exception leaves.
        /// </summary>
        internal void AddToUL()
        {
            if (_boardNum < 0)
            {
                throw new InvalidOperationException("Invalid BoardNum");
            }

            if (_addedToUL)
            {
                UlApi.ReleaseDaqDevice(_boardNum);
                _addedToUL = false;
            }

            try
            {
                // GetDeviceDescriptor runs before creation. It may probe the network or the device
                // inventory, and it may update the product and unique IDs in _deviceInfo.
                UlApi.CreateDaqDevice(_boardNum, GetDeviceDescriptor());
            }
            catch (ULException)
            {
                throw new DeviceNotDetectedException(_boardNum);
            }

            // Network devices get their connection code here. Any exception from that step
            // releases the board and is rethrown unchanged.
            if (_deviceInfo is ULNetworkDeviceInfo)
            {
                try
                {
                    SetConnectionCode();
                }
                catch (Exception)
                {
                    UlApi.ReleaseDaqDevice(_boardNum);
                    throw;
                }
            }

            // For real boards, the serial number read from the board overwrites the stored one.
            // Simulated boards keep theirs and get demo sources on channels 5 to 7 instead.
            if (!(_deviceInfo is ULSimulatedDeviceInfo))
            {
                string serialNumber;
                try
                {
                    serialNumber = UlApi.GetConfigString(UlApi.InfoType.BOARDINFO, _boardNum, 0, UlApi.ConfigItem.BISERIALNUM);
                }
                catch (ULException)
                {
                    UlApi.ReleaseDaqDevice(_boardNum);
                    throw new DeviceNotDetectedException(_boardNum);
                }
                _deviceInfo.SerialNumber = serialNumber;
            }

            if (_deviceInfo is ULSimulatedDeviceInfo)
            {
                UlApi.SetConfigEnum<UlApi.DemoSourceType>(UlApi.InfoType.BOARDINFO, _boardNum, 5, UlApi.ConfigItem.BIDEMOSOURCE, UlApi.DemoSourceType.Sine);
                UlApi.SetConfigEnum<UlApi.DemoSourceType>(UlApi.InfoType.BOARDINFO, _boardNum, 6, UlApi.ConfigItem.BIDEMOSOURCE, UlApi.DemoSourceType.Square);
                UlApi.SetConfigEnum<UlApi.DemoSourceType>(UlApi.InfoType.BOARDINFO, _boardNum, 7, UlApi.ConfigItem.BIDEMOSOURCE, UlApi.DemoSourceType.Sawtooth);
            }

            // Runs only after every earlier step has succeeded, right before the device is marked
            // as added.
            UpdateFirmwareVersions();
            _addedToUL = true;
        }

        /// <summary>
        /// Writes the connection code and the config state, then probes the board with FlashLED up
        /// to 25 times. A success counts as connected. CONNECTIONCODEIGNORED sleeps and retries.
        /// Any other ULException or other exception propagates at once. If all 25 attempts are
        /// ignored, it throws ULException with INVALIDCONNECTIONCODE. For example, success on the
        /// third try means two 100 ms sleeps.
        /// </summary>
        private void SetConnectionCode()
        {
            if (!(_deviceInfo is ULNetworkDeviceInfo))
            {
                throw new InvalidOperationException("SetConnectionCode() can only be called for Network devices");
            }

            var netDeviceInfo = (ULNetworkDeviceInfo)_deviceInfo;
            int connectionCode = netDeviceInfo.ConnectionCode;
            UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, _boardNum, 0, UlApi.ConfigItem.BINETCONNECTCODE, connectionCode);
            UlApi.SetConfigInt(UlApi.InfoType.BOARDINFO, _boardNum, 0, UlApi.ConfigItem.BIENETCONFIGSTATE, BIDISCONNECT_PASSWORD);

            bool connected = false;
            // connected is set true before each try, so only the CONNECTIONCODEIGNORED branch
            // keeps the loop going.
            for (int i = 0; i < 25 && connected == false; i++)
            {
                connected = true;
                try
                {
                    UlApi.FlashLED(_boardNum);
                }
                catch (ULException catchException)
                {
                    if (catchException.ULErrorCode == ULErrorCode.CONNECTIONCODEIGNORED)
                    {
                        connected = false;
                        // If the device is still configured to be the wrong identity, 
                        // wait briefly to allow the device to potentially change identification
                        System.Threading.Thread.Sleep(UL_MAX_BOARDS);
                    }
                    else if (catchException.ULErrorCode == ULErrorCode.INVALIDCONNECTIONCODE)
                    {
                        throw;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            if (!connected)
            {
                throw new ULException(_boardNum, ULErrorCode.INVALIDCONNECTIONCODE);
            }
        }

        /// <summary>
        /// Calling this more than once is harmless: it releases the board only while _addedToUL is
        /// true and then clears the flag.
        /// </summary>
        internal void RemoveFromUL()
        {
            if (_addedToUL)
            {
                UlApi.ReleaseDaqDevice(_boardNum);
                _addedToUL = false;
            }
        }
        #endregion Internal methods

        /// <summary>
        /// Simulated devices get a descriptor built directly from their info, with product ID 45
        /// and no lookup. Manual network devices are probed once at host and port. All others,
        /// including network devices found another way, are searched for in the inventory for their
        /// interface type. When nothing matches, it throws DeviceNotDetectedException.
        /// </summary>
        private UlApi.DaqDeviceDescriptor GetDeviceDescriptor()
        {
            var deviceInfo = _deviceInfo;
            if (deviceInfo is ULSimulatedDeviceInfo)
            {
                var simDeviceInfo = (ULSimulatedDeviceInfo)deviceInfo;
                return new UlApi.DaqDeviceDescriptor()
                {
                    ProductId = 45,
                    UniqueId = simDeviceInfo.UniqueId,
                    NUID = simDeviceInfo.NUID
                };
            }
            else if (deviceInfo is ULNetworkDeviceInfo)
            {
                var netInfo = (ULNetworkDeviceInfo)deviceInfo;
                if (netInfo.DetectionType == EnetDeviceDetectionType.Manual)
                {
                    // Remote devices use their stored port; local ones use BIDISCONNECT_PASSWORD
                    // as the port.
                    int port = netInfo.IsRemote ? netInfo.Port : BIDISCONNECT_PASSWORD;
                    var manualSearch = UlApi.GetNetDeviceDescriptor(netInfo.Host, port, NET_DISCOVERY_TIMEOUT_MS);
                    // A product ID of 0 means it is not yet known, so the probed IDs are adopted.
                    // With a known ID, a product mismatch throws, and the unique ID is checked
                    // only when a non-empty one is stored. For example, a stored product P with an
                    // empty unique ID accepts any device reporting P and stores its unique ID.
                    if (netInfo.ProductId != 0)
                    {
                        // If we were given a Product Id then we need to verify that the device we probed has the same Product ID and Unique ID
                        if (deviceInfo.ProductId != manualSearch.ProductId)
                        {
                            throw new DeviceNotDetectedException(_boardNum);
                        }
                        if (!string.IsNullOrEmpty(netInfo.UniqueId) && netInfo.UniqueId != manualSearch.UniqueId)
                        {
                            throw new DeviceNotDetectedException(_boardNum);
                        }
                        netInfo.UniqueId = manualSearch.UniqueId;
                    }
                    else
                    {
                        // Don't have a product ID yet, so update the device info product ID and unique ID
                        netInfo.ProductId = manualSearch.ProductId;
                        netInfo.UniqueId = manualSearch.UniqueId;
                    }
                    return manualSearch;
                }
            }

            // Takes the first inventory entry that the stored info counts as the same physical
            // device.
            var devices = UlApi.GetDaqDeviceInventory(ULTypeConverter.ConvertToUlDaqDeviceInterface(deviceInfo.InterfaceType));
            {
                var matchedDevice = devices.FirstOrDefault(item =>
                {
                    return (deviceInfo.IsSamePhysicalDevice(item));
                });

                if (matchedDevice == null)
                {
                    throw new DeviceNotDetectedException(_boardNum);
                }
                // Copies the matched product ID and clears UseProductName, so this adoption
                // happens only once for a given info.
                if (deviceInfo.UseProductName)
                {
                    deviceInfo.ProductId = matchedDevice.ProductId;
                    deviceInfo.UseProductName = false;
                }
                return matchedDevice;
            }

        }

        /// <summary>
        /// Wraps a dictionary keyed by group type and adds a typed property for each of the seven
        /// groups. After construction every key is present. The typed properties are assigned only
        /// during construction, so later changes through the indexer, Add, Remove or Clear do not
        /// update them.
        /// </summary>
        public class ChannelGroupCollection : IDictionary<ChannelGroupType, HalChannelGroup>
        {
            private IDictionary<ChannelGroupType, HalChannelGroup> _channelGroups;

            public ChannelGroupCollection(ULDevice device)
            {
                _channelGroups = new Dictionary<ChannelGroupType, HalChannelGroup>();
                AddMissingChannelGroups(device);
            }

            /// <summary>
            /// Copies values into a new dictionary, so the caller's dictionary is not changed. A
            /// stored group of an unexpected type makes the casts in AddMissingChannelGroups throw.
            /// </summary>
            public ChannelGroupCollection(IDictionary<ChannelGroupType, HalChannelGroup> values, ULDevice device)
            {
                _channelGroups = new Dictionary<ChannelGroupType, HalChannelGroup>(values);
                AddMissingChannelGroups(device);
            }

            public ULAiChannelGroup AnalogIn { get; private set; }

            public ULAoChannelGroup AnalogOut { get; private set; }

            public ULDigitalChannelGroup Digital { get; private set; }

            public ULCiChannelGroup CounterIn { get; private set; }

            public ULCoChannelGroup CounterOut { get; private set; }

            public CompositeInChannelGroup CompositeIn { get; private set; }

            public CompositeOutChannelGroup CompositeOut { get; private set; }

            /// <summary>
            /// The order of steps matters. CompositeIn is built from AnalogIn, Digital and
            /// CounterIn, and CompositeOut from AnalogOut and Digital, so those must be resolved
            /// first. Groups loaded from a file are reused, and only missing ones are built. The
            /// digital group is stored under the DigitalIn key only.
            /// </summary>
            private void AddMissingChannelGroups(ULDevice device)
            {
                if (!_channelGroups.ContainsKey(ChannelGroupType.AnalogIn))
                {
                    // Uses device.SelectedChannelMode, which each ULDevice constructor sets before
                    // creating this collection.
                    AnalogIn = ChannelGroupFactory.BuildAiChannelGroup(device.SelectedChannelMode, device);
                    _channelGroups.Add(ChannelGroupType.AnalogIn, AnalogIn);
                }
                else
                {
                    AnalogIn = (ULAiChannelGroup)_channelGroups[ChannelGroupType.AnalogIn];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.DigitalIn))
                {
                    Digital = ChannelGroupFactory.BuildDigitalChannelGroup(device);
                    _channelGroups.Add(ChannelGroupType.DigitalIn, Digital);
                }
                else
                {
                    Digital = (ULDigitalChannelGroup)_channelGroups[ChannelGroupType.DigitalIn];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.CounterIn))
                {
                    CounterIn = ChannelGroupFactory.BuildCiChannelGroup(device);
                    _channelGroups.Add(ChannelGroupType.CounterIn, CounterIn);
                }
                else
                {
                    CounterIn = (ULCiChannelGroup)_channelGroups[ChannelGroupType.CounterIn];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.CompositeIn))
                {
                    CompositeIn = ChannelGroupFactory.BuildCompositeInChannelGroup(AnalogIn, Digital, CounterIn, device);
                    _channelGroups.Add(ChannelGroupType.CompositeIn, CompositeIn);
                }
                else
                {
                    CompositeIn = (CompositeInChannelGroup)_channelGroups[ChannelGroupType.CompositeIn];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.AnalogOut))
                {
                    AnalogOut = ChannelGroupFactory.BuildAoChannelGroup(device);
                    _channelGroups.Add(ChannelGroupType.AnalogOut, AnalogOut);
                }
                else
                {
                    AnalogOut = (ULAoChannelGroup)_channelGroups[ChannelGroupType.AnalogOut];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.CompositeOut))
                {
                    CompositeOut = ChannelGroupFactory.BuildCompositeOutChannelGroup(AnalogOut, Digital, device);
                    _channelGroups.Add(ChannelGroupType.CompositeOut, CompositeOut);
                }
                else
                {
                    CompositeOut = (CompositeOutChannelGroup)_channelGroups[ChannelGroupType.CompositeOut];
                }

                if (!_channelGroups.ContainsKey(ChannelGroupType.CounterOut))
                {
                    CounterOut = ChannelGroupFactory.BuildCoChannelGroup(device);
                    _channelGroups.Add(ChannelGroupType.CounterOut, CounterOut);
                }
                else
                {
                    CounterOut = (ULCoChannelGroup)_channelGroups[ChannelGroupType.CounterOut];
                }
            }

            /// <summary>
            /// The raw dictionary, written out by GetSerializableProperties.
            /// </summary>
            internal IDictionary<ChannelGroupType, HalChannelGroup> InternalCollection { get { return _channelGroups; } }

            #region IDictionary<ChannelGroupType, ChannelGroup> Members

            /// <summary>
            /// Setting through the indexer replaces the entry but leaves the matching typed
            /// property pointing at the old group.
            /// </summary>
            public HalChannelGroup this[ChannelGroupType key]
            {
                get { return _channelGroups[key]; }
                set { _channelGroups[key] = value; }
            }

            public int Count
            {
                get { return _channelGroups.Count; }
            }

            public bool IsReadOnly
            {
                get { return _channelGroups.IsReadOnly; }
            }

            public ICollection<ChannelGroupType> Keys
            {
                get { return _channelGroups.Keys; }
            }

            public ICollection<HalChannelGroup> Values
            {
                get { return _channelGroups.Values; }
            }

            public void Add(KeyValuePair<ChannelGroupType, HalChannelGroup> item)
            {
                _channelGroups.Add(item);
            }

            public void Add(ChannelGroupType key, HalChannelGroup value)
            {
                _channelGroups.Add(key, value);
            }

            public void Clear()
            {
                _channelGroups.Clear();
            }

            public bool Contains(KeyValuePair<ChannelGroupType, HalChannelGroup> item)
            {
                return _channelGroups.Contains(item);
            }

            public bool ContainsKey(ChannelGroupType key)
            {
                return _channelGroups.ContainsKey(key);
            }

            public void CopyTo(KeyValuePair<ChannelGroupType, HalChannelGroup>[] array, int arrayIndex)
            {
                _channelGroups.CopyTo(array, arrayIndex);
            }

            public IEnumerator<KeyValuePair<ChannelGroupType, HalChannelGroup>> GetEnumerator()
            {
                return _channelGroups.GetEnumerator();
            }

            public bool Remove(KeyValuePair<ChannelGroupType, HalChannelGroup> item)
            {
                return _channelGroups.Remove(item);
            }

            public bool Remove(ChannelGroupType key)
            {
                return _channelGroups.Remove(key);
            }

            public bool TryGetValue(ChannelGroupType key, out HalChannelGroup value)
            {
                return _channelGroups.TryGetValue(key, out value);
            }

            #endregion IDictionary<ChannelGroupType, ChannelGroup> Members

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _channelGroups.GetEnumerator();
            }

            #endregion IEnumerable Members
        }


        /// <summary>
        /// True when Caps.Ai lacks per-channel trigger support.
        /// </summary>
        public bool AnalogTriggerUsesFixedMode { get { return !Caps.Ai.SupportsChannelTrigger; } }

        /// <summary>
        /// Assigned by the live-board and caps constructors, and by
        /// ParentNodeDeserializationComplete after loading; it is not serialized.
        /// </summary>
        private ULDeviceManager ULDeviceManager
        {
            get;
            set;
        }

        /// <summary>
        /// Only ULVoltageInputChannel members of the AI group are updated; other channel types are
        /// skipped. The live-board constructor calls this when Caps.Ai.IsRangeConfiguredInInstaCal
        /// is set.
        /// </summary>
        public void UpdateVoltageRangesToMatchInstaCal()
        {
            if (Subsystems.AnalogIn != null)
            {
                foreach (var channel in Subsystems.AnalogIn)
                {
                    if (channel is ULVoltageInputChannel)
                    {
                        ((ULVoltageInputChannel)channel).UpdateRangeToMatchInstaCal(this);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a product ID to a required channel count and a flag. When the flag is true, the
        /// constructor reads BIACHANS instead of BIINUMCHANS, and it reports expansion only when
        /// the count read equals the stored value.
        /// </summary>
        private static readonly IDictionary<uint, Tuple<uint, bool>> _expansionChannelCount = new Dictionary<uint, Tuple<uint, bool>>()
        {
            /* PID, Min Channel Count */
            { 208, Tuple.Create<uint, bool>(64, false) },
            { 209, Tuple.Create<uint, bool>(64, false) },
            { 306, Tuple.Create<uint, bool>(64, true) },
            { 305, Tuple.Create<uint, bool>(64, true) },
        };
    }
}
