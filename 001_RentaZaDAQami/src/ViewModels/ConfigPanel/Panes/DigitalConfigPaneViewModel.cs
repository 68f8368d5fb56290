/*
 * Builds one selectable channel grid for each digital port of the device panel's selected device,
 * and decides whether to show a hint that output could run faster. A weak selected-device handler
 * drives each refresh. It moves the weak HardwarePacedOutputScanPossibleChanged subscription from
 * the old device's DigitalIn group to the new one, rebuilds the port grids and recomputes
 * ShowCanRunFasterText. On ports without mixed input and output, each channel's Direction is
 * watched so the rest of the port follows it. Those watches are detached before the grids are
 * rebuilt. Selection changes go to the grid paired with the port they came from.
 */
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Linq;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Panes
{
    public class DigitalConfigPaneViewModel : ConfigPaneViewModel
    {
        /// <summary>
        /// Each entry pairs a port with the grid view model that shows its channels;
        /// SelectedChannelsChanged receives such a pair as its viewModel argument.
        /// </summary>
        private ObservableCollection<Tuple<DigitalPortModel, MultiSelectGridViewModel>> _channelGridViewModels;
        private DevicePanelViewModel _devicePanel;
        /// <summary>
        /// Device whose DigitalIn group has the scan-possible handler attached;
        /// OnSelectedDeviceChanged reads it before replacing it, so the handler is removed from the
        /// right group.
        /// </summary>
        private DeviceModel _selectedDevice;
        private bool _showCanRunFasterText;

        public DigitalConfigPaneViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
            _devicePanel = devicePanel;
            // Created on the UI thread at Send priority before the first
            // UpdateChannelGridViewModels call, which enumerates and clears it.
            Util.InvokeOnUIThread(() =>
            {
                _channelGridViewModels = new ObservableCollection<Tuple<DigitalPortModel, MultiSelectGridViewModel>>();
            }, DispatcherPriority.Send);
            // Called before _selectedDevice is set; the grids are filled again once it is set
            // below.
            UpdateChannelGridViewModels();

            WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(devicePanel, OnSelectedDeviceChanged);

            _selectedDevice = devicePanel.SelectedDevice;
            if (_selectedDevice != null)
            {
                IDictionary<ChannelGroupType, HalChannelGroup> channelGroups = _selectedDevice.HalDevice.ChannelGroups;
                // A device without a DigitalIn group gets no subscription. The explicit cast
                // throws InvalidCastException if a non-null DigitalIn group is not a
                // ULDigitalChannelGroup.
                if (channelGroups[ChannelGroupType.DigitalIn] != null)
                {
                    WeakEventManager<ULDigitalChannelGroup, EventArgs>.
                        AddHandler((ULDigitalChannelGroup)(channelGroups[ChannelGroupType.DigitalIn]), 
                            "HardwarePacedOutputScanPossibleChanged", OnHardwarePacedOutputScanPossibleChanged);
                }
            }

            UpdateChannelGridViewModels();
            UpdateShowCanRunFasterText();
        }

        public ObservableCollection<Tuple<DigitalPortModel, MultiSelectGridViewModel>> ChannelGridViewModels
        {
            get { return _channelGridViewModels; }
        }

        public override void SelectedChannelsChanged(IEnumerable addedChannels, IEnumerable removedChannels, object viewModel)
        {
            // Only a port and grid pair is handled, and any other viewModel argument is ignored.
            // The items are cast to INotifyPropertyChanged lazily, when the sequence is
            // enumerated.
            if (viewModel is Tuple<DigitalPortModel, MultiSelectGridViewModel>)
            {
                MultiSelectGridViewModel multiSelectGridViewModel = ((Tuple<DigitalPortModel, MultiSelectGridViewModel>)viewModel).Item2;
                multiSelectGridViewModel.SelectedItemsChanged(addedChannels.Cast<INotifyPropertyChanged>(), removedChannels.Cast<INotifyPropertyChanged>());
            }
        }

        private void OnSelectedDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // The old subscription must be removed before _selectedDevice is replaced, because
            // after that nothing here refers to the old group.
            if (_selectedDevice != null)
            {
                IDictionary<ChannelGroupType, HalChannelGroup> channelGroups = _selectedDevice.HalDevice.ChannelGroups;
                if (channelGroups[ChannelGroupType.DigitalIn] != null)
                {
                    WeakEventManager<ULDigitalChannelGroup, EventArgs>.
                        RemoveHandler((ULDigitalChannelGroup)(channelGroups[ChannelGroupType.DigitalIn]),
                            "HardwarePacedOutputScanPossibleChanged", OnHardwarePacedOutputScanPossibleChanged);
                }
            }

            _selectedDevice = _devicePanel.SelectedDevice;
            
            if (_selectedDevice != null)
            {
                IDictionary<ChannelGroupType, HalChannelGroup> channelGroups = _selectedDevice.HalDevice.ChannelGroups;
                if (channelGroups[ChannelGroupType.DigitalIn] != null)
                {
                    WeakEventManager<ULDigitalChannelGroup, EventArgs>.
                        AddHandler((ULDigitalChannelGroup)(channelGroups[ChannelGroupType.DigitalIn]),
                            "HardwarePacedOutputScanPossibleChanged", OnHardwarePacedOutputScanPossibleChanged);
                }
            }

            UpdateChannelGridViewModels();
            UpdateShowCanRunFasterText();
        }

        /// <summary>
        /// Raised by the DigitalIn group; only the hint depends on it, so the grids are not
        /// rebuilt.
        /// </summary>
        private void OnHardwarePacedOutputScanPossibleChanged(object sender, EventArgs e)
        {
            UpdateShowCanRunFasterText();
        }

        private void UpdateChannelGridViewModels()
        {
            // Direction handlers are detached from the current ports before Clear, because once
            // the pairs are gone their channels can no longer be reached from here. The same
            // SupportsMixedInOut test that chose where handlers were added chooses where they are
            // removed.
            foreach (Tuple<DigitalPortModel, MultiSelectGridViewModel> tuple in _channelGridViewModels)
            {
                DigitalPortModel digitalPortModel = tuple.Item1;
                if (!digitalPortModel.SupportsMixedInOut)
                {
                    foreach (DigitalChannelModel channelModel in digitalPortModel.Channels)
                    {
                        PropertyChangedEventManager.RemoveHandler(channelModel,
                            OnChannelDirectionPropertyChanged, "Direction");
                    }
                }
            }

            _channelGridViewModels.Clear();

            if (_selectedDevice != null)
            {
                // Snapshot of the device's channels. Only DigitalPortModel entries produce a grid,
                // so a device with three ports and some other channels yields three pairs.
                ChannelModel[] channelModels = _selectedDevice.Channels.ToArray();
                foreach (ChannelModel channelModel in channelModels)
                {
                    if (channelModel is DigitalPortModel)
                    {
                        DigitalPortModel digitalPortModel = (DigitalPortModel)channelModel;
                        
                        MultiSelectGridViewModel gridViewModel = new MultiSelectGridViewModel();
                        // Color and Name follow the row channel's IsActive.
                        gridViewModel.AddColumnProperty<ChannelModel>("Color",
                            (object obj, object value) => ((ChannelModel)obj).IsActive);
                        gridViewModel.AddColumnProperty<ChannelModel>("IsActive");
                        gridViewModel.AddColumnProperty<ChannelModel>("Name",
                            (object obj, object value) => ((ChannelModel)obj).IsActive);
                        // The Direction delegate receives a candidate direction as value. It
                        // returns true only when the channel is active and its SupportedDirections
                        // contains that direction, so an inactive channel gives false for every
                        // direction.
                        gridViewModel.AddColumnProperty<ChannelModel>("Direction",
                            (object obj, object value) =>
                            {
                                DigitalChannelModel channel = (DigitalChannelModel)obj;
                                return channel.IsActive && channel.SupportedDirections.Contains((IODirection)value);
                            });
                        _channelGridViewModels.Add(
                            new Tuple<DigitalPortModel, MultiSelectGridViewModel>(digitalPortModel, gridViewModel));

                        // Ports that allow mixed in/out get no Direction handler, so their
                        // channels can hold different directions.
                        if (!digitalPortModel.SupportsMixedInOut)
                        {
                            foreach (DigitalChannelModel channelModel1 in digitalPortModel.Channels)
                            {
                                PropertyChangedEventManager.AddHandler(channelModel1,
                                    OnChannelDirectionPropertyChanged, "Direction");
                            }
                        }
                    }
                }
            }
        }

        private void UpdateShowCanRunFasterText()
        {
            // No device, or a device whose Do caps report no pacer, gives false. With a pacer and
            // a DigitalIn group, the hint shows exactly when HardwarePacedOutputScanPossible is
            // false. With a pacer but no DigitalIn group, the value is left as it was.
            if (_selectedDevice != null)
            {
                ULDevice device = _selectedDevice.HalDevice;
                if (device.Caps.Do.IsPacerSupported)
                {
                    ULDigitalChannelGroup digitalOutputChannelGroup = 
                        (ULDigitalChannelGroup)_selectedDevice.HalDevice.ChannelGroups[ChannelGroupType.DigitalIn];
                    if (digitalOutputChannelGroup != null)
                    {
                        ShowCanRunFasterText = !digitalOutputChannelGroup.HardwarePacedOutputScanPossible;
                    }
                }
                else
                {
                    ShowCanRunFasterText = false;
                }
            }
            else
            {
                ShowCanRunFasterText = false;
            }
        }

        public bool ShowCanRunFasterText
        {
            get { return _showCanRunFasterText; }
            set
            {
                if (_showCanRunFasterText != value)
                {
                    _showCanRunFasterText = value;
                    OnPropertyChanged(() => ShowCanRunFasterText);
                }
            }
        }

        /// <summary>
        /// Registered only on channels of ports without mixed in/out; the port's flag is still
        /// checked here before anything changes.
        /// </summary>
        private void OnChannelDirectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DigitalChannelModel channel = (DigitalChannelModel)sender;
            DigitalPortModel port = channel.Port;
            if (!port.SupportsMixedInOut)
            {
                IODirection direction = channel.Direction;
                // Copies the new direction to every channel of the port that supports it and
                // leaves the rest alone. For example, if one channel of an eight-channel port is
                // switched and six of the other seven support that direction, those six follow and
                // the seventh keeps its own. If the Direction setter raises PropertyChanged, each
                // copy re-enters this handler with the same direction.
                foreach (DigitalChannelModel channelModel1 in port.Channels)
                {
                    if (channelModel1.SupportedDirections.Contains(direction))
                    {
                        channelModel1.Direction = direction;
                    }
                }
            }
        }
    }
}
