/*
 * Wraps one hardware device as a bindable view model that owns its channel models, filtered views
 * of them, firmware version entries, the channel mode choice and the device name. Both
 * constructors first set _halDevice and _hal, then call Init to create the collections, then fill
 * the channels. The first constructor builds them from the hardware channel groups. The second
 * uses saved channel models plus new models for any hardware channels not yet covered. Channel
 * colours come from a running index into a swatch list, which is saved and restored with the
 * device. Every change to _channels is passed through Util.InvokeOnUIThread.
 */
#region Using Declarations

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelvaVik;
using Microsoft.Practices.Prism;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.ObservableCollection;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelGroups;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Resources;

#endregion

namespace RentaZa.DAQami.ViewModels.DeviceModels
{
    /// <summary>
    /// The debugger shows each instance by its device name and serial number instead of the type
    /// name.
    /// </summary>
    [DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public class DeviceModel : ViewModel, IGalsarenSerializable
    {
        #region Implementation of IGalsarenSerializable

        /// <summary>
        /// These strings are the keys under which GetSerializableProperties writes the device state
        /// and the deserializing constructor reads it back, so changing one breaks loading of data
        /// saved with the old key.
        /// </summary>
        private static class SerializerKeys
        {
            public const string InputChannels_LEGACY = "InputChannels";     // Renamed to Channels in version 3
            public const string Channels = "Channels";                      // Previously known as InputChannels
            public const string HalDevice = "HalDevice";
            public const string Hal = "Hal";
            public const string NextColorIndex = "NextColorIndex";
        }

        /// <summary>
        /// Channels.ToArray() stores a snapshot of the current channel list rather than the live
        /// read-only view. _nextColorIndex is stored so that restored devices keep handing out
        /// colours where they left off.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
            {
                { SerializerKeys.Channels, Channels.ToArray() },
                { SerializerKeys.HalDevice, _halDevice },
                { SerializerKeys.Hal, _hal },
                { SerializerKeys.NextColorIndex, _nextColorIndex }
            };
        }

        #endregion
        #region Explicit Constructors

        /// <summary>
        /// The order matters here: Init reads _halDevice, and BuildChannelsCollection fills the
        /// _channels collection that Init creates.
        /// </summary>
        public DeviceModel(ULDevice halDevice, HalBase hal)
        {
            Debug.Assert(halDevice != null && hal != null, "Input Parameter null or empty");
            _halDevice = halDevice;
            _hal = hal;
            _type = halDevice.DeviceInfo.DeviceType;
            _connection = halDevice.DeviceInfo.InterfaceType;
            Init();
            BuildChannelsCollection();
        }

        /// <summary>
        /// Restores a device from saved properties. _halDevice and _hal are read before Init
        /// because Init dereferences _halDevice for firmware versions, channel modes and channel
        /// groups.
        /// </summary>
        public DeviceModel(DeserializationResult properties)
        {
            _halDevice = properties.GetValue<ULDevice>(SerializerKeys.HalDevice);
            _hal = properties.GetValue<HalBase>(SerializerKeys.Hal);
            _type = _halDevice.DeviceInfo.DeviceType;
            _connection = _halDevice.DeviceInfo.InterfaceType;

            Init();

            // Needed for conversion of .ced data from prior versions.
            List<ChannelModel> channels;
            // Data saved with a file version below 3 stores the channel list under the legacy
            // "InputChannels" key. Data from version 3 or later stores it under "Channels".
            if (properties.FileVersion < 3)
                channels = properties.GetValue<List<ChannelModel>>(SerializerKeys.InputChannels_LEGACY);
            else
                channels = properties.GetValue<List<ChannelModel>>(SerializerKeys.Channels);


            // When no saved colour index exists, the channel count is used. For example, 5
            // restored channels make the next new channel take swatch 5. This must be set before
            // AddMissingChannelModels, which draws colours through GetNextChannelColor.
            _nextColorIndex = properties.TryGetValue<int>(SerializerKeys.NextColorIndex, channels.Count);

            // Adds models only for hardware channels whose HalChannel is not already referenced by
            // a restored model, then sorts the whole list.
            AddMissingChannelModels(channels);

            // The restored and added models are placed into the collection that Init created.
            Util.InvokeOnUIThread(() => _channels.AddRange(channels), DispatcherPriority.Send);

        }
        #endregion
        #region Init() and EventHandlers - subscribed during construction

        /// <summary>
        /// Creates the channel collection, its read-only wrapper and two filtered views, then the
        /// firmware version list, channel mode state and channel group view model. Finally it
        /// subscribes to acquisition state changes. Both constructors call this before any channel
        /// is added.
        /// </summary>
        private void Init()
        {
            Util.InvokeOnUIThread(() =>
            {
                // _channelsAsReadOnly wraps this exact instance, so the collection is later
                // cleared and refilled rather than replaced.
                _channels = new ObservableCollection<ChannelModel>();
                _channelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_channels);

                // create the channel filters
                _activeChannels = new ObservableCollectionPropertyFilter<ChannelModel>(_channels, "IsActive", cm => cm.IsActive);
                // ActiveChannels is kept in the same order as the full channel list by using the
                // shared channel model comparer.
                _activeChannels.SortingComparer = _channelModelComparer;
                // Only AiChannelModel entries can appear in this view, and only while their
                // OpenTcDetected is true. Other channel models are always excluded.
                _channelsWithOpenTc = new ObservableCollectionPropertyFilter<ChannelModel>(_channels, "OpenTcDetected", (cm => cm is AiChannelModel && ((AiChannelModel)cm).OpenTcDetected));

            }, DispatcherPriority.Send);

            // The version entries are built off the UI thread, and only the collection
            // construction below is passed to the UI thread.
            var versionInfo = BuildFirmwareVersionListFromHalDevice();

            Util.InvokeOnUIThread(() =>
            {
                _firmwareVersions = new ObservableCollection<FirmwareVersionInfoViewModel>(versionInfo);
                _firmwareVersionsReadOnly = new ReadOnlyObservableCollection<FirmwareVersionInfoViewModel>(_firmwareVersions);
            }, DispatcherPriority.Send);

            // These come from the hardware object at construction. The selected mode is written to
            // the field directly so the confirming setter and its message box are not triggered.
            SupportedChannelModes = _halDevice.SupportedChannelModes;
            _selectedChannelMode = _halDevice.SelectedChannelMode;

            ChannelGroups = new ChannelGroupCollectionViewModel(_halDevice.ChannelGroups, this);

            // WeakEventManager holds the handler weakly, so the service's subscription does not
            // keep this model alive.
            WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);
        }

        /// <summary>
        /// Wraps each firmware version entry from the device info in a view model. A null list from
        /// the device gives an empty result instead of an exception.
        /// </summary>
        private IEnumerable<FirmwareVersionInfoViewModel> BuildFirmwareVersionListFromHalDevice()
        {
            List<FirmwareVersionInfoViewModel> versionInfo = new List<FirmwareVersionInfoViewModel>();

            // Retrieve firmware version info from device.
            IList<FirmwareVersionInfo> firmwareVersionInfoList = _halDevice.DeviceInfo.FirmwareVersions;
            if (firmwareVersionInfoList != null)
            {
                foreach (FirmwareVersionInfo firmwareVersionInfo in firmwareVersionInfoList)
                {
                    versionInfo.Add(new FirmwareVersionInfoViewModel(firmwareVersionInfo));
                }
            }

            return versionInfo;
        }

        /// <summary>
        /// Both comparers are stateless and shared by every instance.
        /// </summary>
        private static readonly ChannelGroupComparer _channelGroupComparer = new ChannelGroupComparer();
        private static readonly ChannelModelComparer _channelModelComparer = new ChannelModelComparer();
        #endregion
        #region Channels Collection - includes build and rebuild

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check. It is raised at
        /// the end of every RebuildAnalogInputChannelsCollection call, including the branch that
        /// only clears the list.
        /// </summary>
        public event EventHandler<EventArgs> AiChannelsRebuildCompleted = (param0, param1) => { };

        // Channels available through data binding.
        public ReadOnlyObservableCollection<ChannelModel> Channels
        {
            // Consumers get a read-only view. Adding or removing channels goes through the private
            // _channels collection.
            get { return _channelsAsReadOnly; }
        }

        /// <summary>
        /// Builds the collection of <see cref="ChannelModel"/>  instances 
        /// initially during construction and after any change of Resolution.
        /// Updates _halDevice as needed.
        /// </summary>
        private void BuildChannelsCollection()
        {
            // In this branch every existing model is disposed and the list is left empty.
            if (_halDevice == null)                     // This can occur when restoring from a layout
            {
                Util.InvokeOnUIThread(() =>
                {
                    foreach (ChannelModel c in Channels)
                        c.Dispose();

                    _channels.Clear();
                }, DispatcherPriority.Send);
            }
            else
            {
                // A full rebuild restarts colours from the first swatch, because the new list
                // starts empty and every hardware channel gets a fresh model.
                List<ChannelModel> allChannels = new List<ChannelModel>();
                _nextColorIndex = 0;
                AddMissingChannelModels(allChannels);
                Util.InvokeOnUIThread(() =>
                {
                        // Old models are disposed before the collection is cleared, so nothing
                        // bound to the list keeps a live disposed-to-be model after the swap.
                        foreach (ChannelModel c in _channels)
                            c.Dispose();

                        _channels.Clear();
                        _channels.AddRange(allChannels);
                }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Resets the existing AI channels with updated channel configurations.
        /// We're not always resetting all AI channels because Differential PIO configurations
        /// could cause some AI channels to be DI or DO channels.
        /// </summary>
        private void RebuildAnalogInputChannelsCollection()
        {

            // Without a hardware device, or without an AnalogIn group, all channel models of every
            // kind are disposed and removed, not just the AiChannelModel ones.
            if (_halDevice == null || _halDevice.ChannelGroups[ChannelGroupType.AnalogIn] == null)
            {
                Util.InvokeOnUIThread(() =>
                {
                    foreach (ChannelModel c in Channels)
                        c.Dispose();

                    _channels.Clear();
                }, DispatcherPriority.Send);
            }
            else
            {
                // Get all of the existing AI channels to remove, by storing them in a list.
                List<ChannelModel> removedChannels = null;
                // The loop below reads removedChannels, so it relies on this call having filled
                // the list. Only AiChannelModel entries are captured, and digital, counter and
                // output models stay in place.
                Util.InvokeOnUIThread(() => {removedChannels = new List<ChannelModel>(this._channels.Where(channel => channel is AiChannelModel));}, DispatcherPriority.Send);

                // Add all of the new AI channels to a list so we can add them back...
                List<ChannelModel> addedChannels = new List<ChannelModel>();
                var aiGroup = _halDevice.ChannelGroups[ChannelGroupType.AnalogIn];
                foreach (IHalChannel channel in aiGroup)
                {
                    // A rebuilt channel keeps the colour of the old model with the same channel
                    // number. For example, if channel 3 was red it stays red, while a channel
                    // number that did not exist before takes the next swatch.
                    ChannelModel previousChannel = removedChannels.FirstOrDefault(removedChannel => channel.ChannelNumber == removedChannel.ChannelNumber);

                    AiChannelModel newChannel;
                    if (previousChannel != null)
                        newChannel = new AiChannelModel(this, (IHalInputChannel)channel, (ULChannelGroup)aiGroup, previousChannel.Color);
                    else
                        newChannel = new AiChannelModel(this, (IHalInputChannel)channel, (ULChannelGroup)aiGroup, GetNextChannelColor());

                    addedChannels.Add(newChannel);
                }

                // Update the UI and adhere to the thread affinity.
                Util.InvokeOnUIThread(() =>
                {
                    // Removes all of the existing AI Channels
                    foreach (ChannelModel aiChannel in removedChannels)
                    {
                        // Each old model is disposed before it leaves the collection.
                        aiChannel.Dispose();
                        _channels.Remove(aiChannel);
                    }

                    // Adds all of the new AI Channels in the sorted order
                    foreach (ChannelModel aiChannel in addedChannels)
                    {
                        // AddSorted places each new model by the channel model comparer, so the AI
                        // channels return to their sorted place among the models that were kept.
                        _channels.AddSorted(aiChannel, _channelModelComparer);
                    }

                }, DispatcherPriority.Send);
            }

            //Fire the event
            AiChannelsRebuildCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// This is a live view over _channels that holds only models whose IsActive is true,
        /// ordered by the channel model comparer.
        /// </summary>
        public ReadOnlyObservableCollection<ChannelModel> ActiveChannels
        {
            get { return _activeChannels.FilteredCollection; }
        }


        /// <summary>
        /// Takes the swatch at _nextColorIndex and advances the index, wrapping to 0 when it
        /// reaches the swatch count. With 12 swatches, an index of 12 resets to 0, returns swatch 0
        /// and leaves the index at 1.
        /// </summary>
        private SolidColorBrush GetNextChannelColor()
        {
            SolidColorBrush nextChannelColor = null;

            Util.InvokeOnUIThread(() =>
            {
                if (_nextColorIndex >= ColorSwatches.AllSwatches.Count())
                {
                    _nextColorIndex = 0;
                }

                nextChannelColor = ColorSwatches.AllSwatches[_nextColorIndex++];
            }, DispatcherPriority.Send);

            return nextChannelColor;
        }

        /// <summary>
        /// This filter is created in Init and backs the ChannelsWithOpenTc property.
        /// </summary>
        private ObservableCollectionPropertyFilter<ChannelModel, ObservableCollection<ChannelModel>> _channelsWithOpenTc;

        public ReadOnlyObservableCollection<ChannelModel> ChannelsWithOpenTc
        {
            get { return _channelsWithOpenTc.FilteredCollection; }
        }


        /// <summary>
        /// This method checks the channel group for each device and adds missing channel 
        /// models to the supplied channel model list.
        /// </summary>
        /// <param name="channels"></param>
        private void AddMissingChannelModels(List<ChannelModel> channels)
        {
            // The groups are ordered by GroupType first, so channel models are created, and given
            // colours, in a stable group order.
            List<HalChannelGroup> sortedGroups = new List<HalChannelGroup>(_halDevice.ChannelGroups.Values);
            sortedGroups.Sort(_channelGroupComparer);

            foreach (var group in sortedGroups)
            {
                if (group is ULDigitalChannelGroup)
                {

                    ULDigitalChannelGroup dioGroup = (ULDigitalChannelGroup)group;
                    foreach (IDigitalPort port in dioGroup.Ports)
                    {
                        // Digital groups are modelled per port rather than per channel.
                        if (!ContainsChannel(channels, port))
                        {
                            // The port model receives GetNextChannelColor itself as a delegate
                            // rather than a colour, so it can draw colours from the device's
                            // shared index when it needs them.
                            DigitalPortModel newChannel = new DigitalPortModel(this, (ULDigitalPort)port, dioGroup, GetNextChannelColor);
                            channels.Add(newChannel);
                        }
                    }
                }
                else if (group is ULAiChannelGroup)
                {
                    foreach (IHalChannel channel in group)
                    {
                        if (!ContainsChannel(channels, channel))
                        {
                            AiChannelModel newChannel = new AiChannelModel(this, (IHalInputChannel)channel, (ULChannelGroup)group, GetNextChannelColor());
                            channels.Add(newChannel);
                        }
                    }
                }
                else if (group is ULCiChannelGroup)
                {
                    foreach (IHalChannel channel in group)
                    {
                        // Channels that the device caps mark as dedicated encoder channels never
                        // get their own CiChannelModel, whether or not one exists already.
                        if (!_halDevice.Caps.Ci.IsDedicatedEncoderChannel(channel.ChannelNumber))     // don't add dedicated encoders, because they'll be associated with counters
                        {
                            if (!ContainsChannel(channels, channel))
                            {
                                CiChannelModel newChannel = new CiChannelModel(this, (ULCiChannel)channel, (ULCiChannelGroup)group, GetNextChannelColor());
                                channels.Add(newChannel);

                            }
                        }
                    }
                }
                else if (group is ULAoChannelGroup)
                {
                    foreach (IHalChannel channel in group)
                    {
                        if (!ContainsChannel(channels, channel))
                        {
                            AoChannelModel newChannel = new AoChannelModel(this, (IHalOutputChannel)channel, (ULChannelGroup)group, GetNextChannelColor());
                            channels.Add(newChannel);
                        }
                    }
                }
                else if (group is ULCoChannelGroup)
                {
                    foreach (IHalChannel channel in group)
                    {
                        if (!ContainsChannel(channels, channel))
                        {
                            CoChannelModel newChannel = new CoChannelModel(this, (IHalOutputChannel)channel, (ULChannelGroup)group, GetNextChannelColor());
                            channels.Add(newChannel);

                        }
                    }
                }
            }

            // After the groups are walked, the whole list, including models passed in from saved
            // data, is ordered by the channel model comparer.
            channels.Sort(_channelModelComparer);
        }

        /// <summary>
        /// Matches by the == operator on the HalChannel each model holds, not by channel number. A
        /// model tied to a different hardware channel object with the same number does not count as
        /// a match.
        /// </summary>
        private static bool ContainsChannel(IList<ChannelModel> existingChannels, IHalChannel channel)
        {
            return existingChannels.Any(cm => cm.HalChannel == channel);
        }

        private class ChannelGroupComparer : IComparer<HalChannelGroup>
        {
            #region IComparer<HalChannelGroup> Members

            /// <summary>
            /// Groups are ordered by the natural order of their GroupType values. When either
            /// argument is null, the result is -1 regardless of argument order.
            /// </summary>
            public int Compare(HalChannelGroup x, HalChannelGroup y)
            {
                if (x == null || y == null) return -1;
                return x.GroupType.CompareTo(y.GroupType);
            }
            #endregion
        }
        #endregion
        #region Revert to InstaCal Settings

        /// <summary>
        /// The hardware device updates its voltage ranges first. Then each AiChannelModel refreshes
        /// its supported ranges from it, and the other channel kinds are left unchanged.
        /// </summary>
        public void UpdateRangesToMatchInstaCal()
        {
            _halDevice.UpdateVoltageRangesToMatchInstaCal();

            foreach (ChannelModel c in Channels)
            {
                if (c is AiChannelModel)
                    ((AiChannelModel)c).UpdateSupportedRangesToMatchHal();
            }
        }
        #endregion
        #region Dispose() and OnAcquisitionStateChanged() EventHandler

        /// <summary>
        /// The base class is disposed first. The _disposed flag makes a second call skip the
        /// channel teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                Util.InvokeOnUIThread<ChannelModel[]>(() => Channels.ToArray(), DispatcherPriority.Send);

                // Each channel is made inactive before it is disposed, so it leaves ActiveChannels
                // while still in a usable state.
                foreach (ChannelModel c in Channels)
                {
                    c.IsActive = false;
                    c.Dispose();
                }

                Util.InvokeOnUIThread(() => { _channels.Clear(); }, DispatcherPriority.Send);

                // With the colour index at 0, a later build starts again from the first swatch.
                _nextColorIndex = 0;
                _disposed = true;
            }
        }

        /// <summary>
        /// The remove-device button is enabled only while the acquisition state is Idle and
        /// disabled for every other state.
        /// </summary>
        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            if (args.NewState == ScanStatus.Idle)
                IsRemoveDeviceButtonEnabled = true;
            else
                IsRemoveDeviceButtonEnabled = false;
        }
        #endregion
        #region Methods - including ToString()

        /// <summary>
        /// Every overload compares this device's info with the other side's device info through the
        /// same IsSamePhysicalDevice call on the hardware device info.
        /// </summary>
        public bool IsSamePhysicalDevice(DeviceModel other) { return _halDevice.DeviceInfo.IsSamePhysicalDevice(other.HalDevice.DeviceInfo); }
        public bool IsSamePhysicalDevice(IHalDeviceInfo other) { return _halDevice.DeviceInfo.IsSamePhysicalDevice(other); }
        public bool IsSamePhysicalDevice(IHalDevice halDevice) { return _halDevice.DeviceInfo.IsSamePhysicalDevice(halDevice.DeviceInfo); }
        public bool IsSamePhysicalDevice(DeviceInfoModel deviceInfoModel) { return _halDevice.DeviceInfo.IsSamePhysicalDevice(deviceInfoModel.HalDeviceInfo); }

        /// <summary>
        /// Falls back to the base text when no hardware device is attached.
        /// </summary>
        public override string ToString()
        {
            if (_halDevice != null)
                return _halDevice.ToString();
            else
                return base.ToString();
        }


        /// <summary>
        /// Replaces the device info with another one of the same base-mapped product id and
        /// interface type, for example a second unit of the same model. Any mismatch throws
        /// ArgumentException naming newInfo.
        /// </summary>
        public virtual void SwapDeviceInfo(IHalDeviceInfo newInfo)
        {
            if (Hal.UL.DeviceCapsUtil.StaticDeviceCaps.GetBaseMappedPid(newInfo.ProductId) != Hal.UL.DeviceCapsUtil.StaticDeviceCaps.GetBaseMappedPid(HalDevice.DeviceInfo.ProductId) ||
                 newInfo.InterfaceType != HalDevice.DeviceInfo.InterfaceType)
            {
                throw new ArgumentException("SwapDeviceInfo may only be used for devices with the same ProductId and InterfaceType", "newInfo");
            }

            // The current user-facing name is copied onto the new info before the swap so the
            // rename is not lost.
            newInfo.Name = Name;
            _halDevice.DeviceInfo = newInfo;

            BuildFirmwareVersionListFromHalDevice();
            // SerialNumber reads straight from the device info, so raising its change notification
            // lets bindings pick up the new unit's serial.
            Util.InvokeOnUIThread(UpdateSerialNumber, DispatcherPriority.Send);
        }

        private void UpdateSerialNumber()
        {
            // The expression form names the property through a lambda, so a rename of SerialNumber
            // is checked at compile time.
            OnPropertyChanged(() => SerialNumber);
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the board number for the underlying <see cref="HalDevice"/> object.
        /// </summary>
        public int BoardNum
        {
            get { return _boardNum; }
            // The value is pushed to the hardware device only when it changes. The getter returns
            // the local copy, which starts at -1 until first set.
            set
            {
                if (_boardNum != value)
                {
                    _boardNum = value;
                    OnPropertyChanged("BoardNum");

                    _halDevice.BoardNum = value;
                }
            }
        }

        public ULDevice HalDevice
        {
            get { return _halDevice; }
        }

        public bool IsRemoveDeviceButtonEnabled
        {
            get { return _removeDeviceButtonEnabled; }
            set
            {
                // The change notification is raised only on an actual change, so repeated state
                // events with the same result do not refresh bindings.
                if (_removeDeviceButtonEnabled != value)
                {
                    _removeDeviceButtonEnabled = value;
                    OnPropertyChanged("IsRemoveDeviceButtonEnabled");
                }
            }
        }


        public string DriverName
        {
            // Locate driver name based on driver that supports this device. 
            get
            {
                // Returns the name of the first plugin whose device manager reports support for
                // this device, or null when no plugin does.
                foreach (HalPlugin halPlugin in _hal.Plugins)
                {
                    if (halPlugin.DeviceManager.SupportsDevice(_halDevice))
                    {
                        return halPlugin.Name;
                    }
                }
                return null;
            }
        }
        public string DriverVersion
        {
            // Locate driver version based on driver that supports this device. 
            get
            {
                    // This uses the same first-matching-plugin search as DriverName, so both
                    // properties describe the same plugin.
                    foreach (HalPlugin halPlugin in _hal.Plugins)
                    {
                        if (halPlugin.DeviceManager.SupportsDevice(_halDevice))
                        {
                            return halPlugin.DriverVersion;
                        }
                    }
                return null;
            }
        }

        public ChannelGroupCollectionViewModel ChannelGroups
        {
            get { return _channelGroups; }
            // The setter is private and is set once in Init from the hardware device's channel
            // groups.
            private set
            {
                if (_channelGroups != value)
                {
                    _channelGroups = value;
                    OnPropertyChanged("ChannelGroups");
                }
            }
        }

        public string Name
        {
            // The name has no local field and is read from and written to the device info. This is
            // why SwapDeviceInfo copies it onto the replacement info.
            get { return _halDevice.DeviceInfo.Name; }
            set
            {
                if (_halDevice.DeviceInfo.Name != value)
                {
                    _halDevice.DeviceInfo.Name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        public DeviceType Type
        {
            // Type and Connection are read from the device info at construction and are not
            // refreshed by SwapDeviceInfo.
            get { return _type; }
        }

        public string SerialNumber
        {
            get { return _halDevice.DeviceInfo.SerialNumber;}
        }

        public ReadOnlyObservableCollection<FirmwareVersionInfoViewModel> FirmwareVersions
        {
            get { return _firmwareVersionsReadOnly; }
        }

        /// <summary>
        /// Gets the connection type of this device.  This is determined when
        /// this instance is constructed.
        /// </summary>
        public InterfaceType Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// Gets or sets the list of channel modes supported by this device.
        /// </summary>
        public IList<ChannelMode> SupportedChannelModes
        {
            get { return _supportedChannelModes; }
            set
            {
                // The comparison is by reference, so a new list with the same contents still
                // raises the change notification.
                if (value != _supportedChannelModes)
                {
                    _supportedChannelModes = value;
                    OnPropertyChanged(() => SupportedChannelModes);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device supports individual channel
        /// mode configuration.  Only AI devices should return true.
        /// </summary>
        public bool SupportsIndividualChannelModeConfig
        {
            get
            {
                // This is read live from the hardware caps on each get.
                return _halDevice.Caps.Ai.SupportsIndividualChannelModeConfig;
            }
        }

        /// <summary>
        /// Determines if the device has dedicated inputs with the appropriate sign.
        /// When enable, the data from the dedicated analog input pins must always
        /// be added to the corresponding paired channel.
        /// </summary>
        public bool DedicatedDifferentialPins
        {
            get
            {
                // This is read live from the hardware caps on each get.
                return _halDevice.Caps.Ai.DedicatedDifferentialPins;
            }
        }

        /// <summary>
        /// Gets or sets the current selected device mode.
        /// </summary>
        public ChannelMode SelectedChannelMode
        {
            get { return _selectedChannelMode; }
            set
            {
                // Assigning the current mode does nothing. Any other value asks the user to
                // confirm first, because the change rebuilds the AI channel models.
                if (value != _selectedChannelMode)
                {
                    MessageBoxResult result = DAQamiMessageBox.Show(
                        LocalizedLabels.ChannelModeWarning + Environment.NewLine +
                        Environment.NewLine + LocalizedLabels.ChannelModeQuery,
                        LocalizedLabels.Warning,
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    // On Yes, both the local field and the hardware device take the new mode
                    // before the rebuild, so the rebuild reads the new channel configuration from
                    // the AnalogIn group.
                    if (result == MessageBoxResult.Yes)
                    {
                        _selectedChannelMode = value;
                        _halDevice.SelectedChannelMode = value;
                        RebuildAnalogInputChannelsCollection();     // Update the channel models since this may change some of the channel configurations.

                        OnPropertyChanged("SelectedChannelMode");
                    }
                    else
                    {
                        // Revert back to current mode... note that this call prevents
                        // the PropertyChanged event from the setter, which is what we want.
                        Util.BeginInvokeOnUIThread(() => OnPropertyChanged(() => SelectedChannelMode), DispatcherPriority.Render);
                    }
                }
            }
        }

        #endregion
        #region Fields

        /// <summary>
        /// Every property that reads device info or caps dereferences this field.
        /// </summary>
        protected readonly ULDevice _halDevice;
        private IList<ChannelMode> _supportedChannelModes;
        private ChannelMode _selectedChannelMode;

        private ChannelGroupCollectionViewModel _channelGroups;

        /// <summary>
        /// This is the index of the next swatch in ColorSwatches.AllSwatches. It is read and
        /// advanced on the UI thread by GetNextChannelColor, reset to 0 by a full build and by
        /// Dispose, and saved with the device.
        /// </summary>
        private int _nextColorIndex;

        // Mutated only on UI thread, accessed from background threads
        private ObservableCollection<ChannelModel> _channels;

        // A read-only AsReadOnly view of _channels, bound from GUI and not mutated
        private ReadOnlyObservableCollection<ChannelModel> _channelsAsReadOnly;

        /// <summary>
        /// Created in Init over _channels, this filter backs the ActiveChannels property.
        /// </summary>
        private ObservableCollectionPropertyFilter<ChannelModel, ObservableCollection<ChannelModel>> _activeChannels;

        protected HalBase _hal;

        private ObservableCollection<FirmwareVersionInfoViewModel> _firmwareVersions;
        private ReadOnlyObservableCollection<FirmwareVersionInfoViewModel> _firmwareVersionsReadOnly;

        /// <summary>
        /// The remove-device button starts enabled, and only acquisition state changes toggle it
        /// afterwards.
        /// </summary>
        private bool _removeDeviceButtonEnabled = true;

        private bool _disposed;
        private DeviceType _type;
        private InterfaceType _connection;

        /// <summary>
        /// The board number starts at -1, and the BoardNum setter keeps it in step with the
        /// hardware device.
        /// </summary>
        private int _boardNum = -1;
        #endregion
    }
}
