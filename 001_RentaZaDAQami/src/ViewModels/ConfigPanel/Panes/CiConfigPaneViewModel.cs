/*
 * Keeps a pane's list of counter-input channels and its counter limits in step with the device
 * panel's selected device. The constructor creates the channel collection on the UI thread and
 * registers a weak handler for selected-device changes. It then runs UpdateChannelFilter once so
 * the pane starts filled. Each filter pass first reads MaxCount and IsCompositeCounter from the
 * CounterIn channel group, then replaces the channel list with the device's CiChannelModel entries
 * on the UI thread. Selection changes from the view go to the single grid view model, and
 * CreateCustomUnitsItem searches units across the listed channels.
 */
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Panes
{
    public class CiConfigPaneViewModel : ConfigPaneViewModel
    {
        private ObservableCollection<ChannelModel> _channels;
        /// <summary>
        /// Read-only view returned by Channels; it wraps _channels, so changes made through
        /// _channels show through it.
        /// </summary>
        private ReadOnlyObservableCollection<ChannelModel> _channelsAsReadOnly;
        private DeviceModel _previousSelectedDevice;
        private MultiSelectGridViewModel _channelGridViewModel;
        private ulong _maxCount;
        /// <summary>
        /// Starts as true and keeps that value until a selected device exposes a ULCiChannelGroup
        /// to read it from.
        /// </summary>
        private bool _isCompositeCounter = true;

        public CiConfigPaneViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
            // Created on the UI thread at Send priority before UpdateChannelFilter runs below,
            // because that method clears and fills _channels.
            Util.InvokeOnUIThread(() =>
                {
                    _channels = new ObservableCollection<ChannelModel>();
                    _channelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_channels);
                }, DispatcherPriority.Send);

            _channelGridViewModel = new MultiSelectGridViewModel();

            WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(devicePanel, OnSelectedDeviceChanged);

            UpdateChannelFilter();
            _previousSelectedDevice = devicePanel.SelectedDevice;

            // Color and Name get a delegate that returns the row channel's IsActive, so their rule
            // follows whether that channel is active; the IsActive column gets no delegate.
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Color",
                delegate(object obj, object value) { return ((ChannelModel)obj).IsActive; });
            _channelGridViewModel.AddColumnProperty<ChannelModel>("IsActive");
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Name",
                delegate(object obj, object value) { return ((ChannelModel)obj).IsActive; });
        }

        public MultiSelectGridViewModel ChannelGridViewModel
        {
            get { return _channelGridViewModel; }
        }

        public ulong MaxCount
        {
            get { return _maxCount; }
            set
            {
                if (_maxCount != value)
                {
                    _maxCount = value;
                    OnPropertyChanged(() => MaxCount);
                }
            }
        }

        public bool IsCompositeCounter
        {
            get { return _isCompositeCounter; }
            set
            {
                if (_isCompositeCounter != value)
                {
                    _isCompositeCounter = value;
                    OnPropertyChanged(() => IsCompositeCounter);
                }
            }
        }

        private void OnSelectedDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            _previousSelectedDevice = DevicePanel.SelectedDevice;

            UpdateChannelFilter();
        }

        private void UpdateChannelFilter()
        {
            DeviceModel selectedDevice;

            selectedDevice = DevicePanel.SelectedDevice;
            // Counter settings are read first; with no device selected they keep their last
            // values.
            UpdateCounterGroupSettings(selectedDevice);

            if (selectedDevice != null)
            {
                IEnumerable<ChannelModel> channels;

                // ToArray takes a snapshot of the device's channels, and the Where over it is
                // evaluated inside the UI-thread delegate below. For example, a device with two
                // counter channels and four other channels leaves two entries in _channels.
                channels = selectedDevice.Channels.ToArray().
                    Where((ChannelModel channel) => channel is CiChannelModel);

                Util.InvokeOnUIThread(() =>
                    {
                        // Clear followed by re-adding replaces the whole list, so repeated device
                        // changes never leave a channel listed twice.
                        _channels.Clear();
                        foreach (ChannelModel channel in channels)
                        {
                            _channels.Add(channel);
                        }
                    }, DispatcherPriority.Send);
            }
            else
            {
                Util.InvokeOnUIThread(() =>
                    {
                        _channels.Clear();
                    }, DispatcherPriority.Send);
            }
        }
        
        private void UpdateCounterGroupSettings(DeviceModel selectedDevice)
        {
            if (selectedDevice != null)
            {
                IDictionary<ChannelGroupType, HalChannelGroup> channelGroups;
                HalChannelGroup channelGroup;

                channelGroups = selectedDevice.HalDevice.ChannelGroups;
                // Only a ULCiChannelGroup supplies the composite flag and the maximum count; a
                // null group, or a group of another type, leaves both properties unchanged.
                channelGroup = channelGroups[ChannelGroupType.CounterIn];
                if (channelGroup != null)
                {
                    ULCiChannelGroup ciUlCG;

                    ciUlCG = channelGroup as ULCiChannelGroup;
                    if (ciUlCG != null)
                    {
                        IsCompositeCounter = ciUlCG.IsCompositeScanCounter;
                        MaxCount = ciUlCG.MaxCounterValue;
                    }
                }
            }
        }

        public ReadOnlyObservableCollection<ChannelModel> Channels
        {
            get { return _channelsAsReadOnly; }
        }

        /// <summary>
        /// Returns the first UnitsItem named value from any channel's supported units, searching
        /// channels in list order; if none matches, a new item with Units.Custom and that name is
        /// made, so the result is never null.
        /// </summary>
        public object CreateCustomUnitsItem(string value)
        {
            UnitsItem unitsItem;

            unitsItem = null;
            foreach (ChannelModel channelModel in this.Channels)
            {
                ReadOnlyObservableCollection<UnitsItem> supportedUnits;

                supportedUnits = channelModel.SupportedUnits;
                unitsItem = supportedUnits.FirstOrDefault(itemToCheck => itemToCheck.Name == value);
                if (unitsItem != null)
                {
                    break;
                }
            }
            
            if (unitsItem == null)
            {
                unitsItem = new UnitsItem(Units.Custom);
                unitsItem.Name = value;
            }
            
            return unitsItem;
        }

        public override void SelectedChannelsChanged(IEnumerable addedChannels, IEnumerable removedChannels, object viewModel)
        {
            // Cast is lazy, so any item that is not a CiChannelModel throws InvalidCastException
            // when the sequence is enumerated.
            _channelGridViewModel.SelectedItemsChanged(addedChannels.Cast<CiChannelModel>(),
                removedChannels.Cast<CiChannelModel>());
        }
    }
}
