/*
 * Keeps a UI-bound list of the selected device's analog input channels for a configuration pane,
 * plus two flags that say whether data rate and measurement type choices are worth showing. The
 * constructor and both event handlers end in UpdateChannelFilter, which rebuilds the list from
 * whatever device the parent panel has selected at that moment. A rebuild runs when the panel's
 * selected device changes and when the current device raises AiChannelsRebuildCompleted. On each
 * device switch, the rebuild handler moves from the old device to the new one. Selection changes
 * from the grid are passed on to the multi-select grid view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Panes
{
    public class AiConfigPaneViewModel2 : ConfigPaneViewModel
    {

        #region Private Members

        /// <summary>
        /// Mutable backing list, changed only inside UI-thread callbacks; the read-only wrapper
        /// over it is what Channels exposes to bindings.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<RentaZa.DAQami.ViewModels.ChannelModels.ChannelModel> _channels;
        private System.Collections.ObjectModel.ReadOnlyObservableCollection<RentaZa.DAQami.ViewModels.ChannelModels.ChannelModel> _channelsAsReadOnly;
        private MultiSelectGridViewModel _channelGridViewModel;
        private bool _showMeasurementType;
        /// <summary>
        /// Remembers which device holds the rebuild subscription, so that exact device can be
        /// unsubscribed when the selection moves.
        /// </summary>
        private RentaZa.DAQami.ViewModels.DeviceModels.DeviceModel _selectedDevice;
        private bool _showDataRate;

        #endregion

        #region Construction

        /// <summary>
        /// Creates AI Configuration Pane ViewModel
        /// </summary>
        /// <param name="devicePanel">Parent </param>
        public AiConfigPaneViewModel2(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
            // The list and its wrapper are created through the same UI-thread helper that every
            // later change to them goes through.
            Util.InvokeOnUIThread(() =>
            {
                //Create channel list
                _channels = new ObservableCollection<ChannelModel>();
                _channelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_channels);

            }, DispatcherPriority.Send);
            
            

            _channelGridViewModel = new MultiSelectGridViewModel();

            // The selection handler is attached before the first fill, and the fill reads the
            // panel's current device.
            WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(devicePanel, OnSelectedDeviceChanged);
            UpdateChannelFilter();

            _selectedDevice = devicePanel.SelectedDevice;
            if (_selectedDevice != null)
            {
                // WeakEventManager subscribes without the device holding a strong reference to
                // this pane.
                WeakEventManager<DeviceModel, EventArgs>.AddHandler(_selectedDevice, "AiChannelsRebuildCompleted", OnAiChannelsRebuildCompleted);
            }

            // The Color and Name columns are registered with a callback that returns the row's
            // IsActive, while the IsActive column is registered without one.
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Color", (obj, value) => (obj as ChannelModel).IsActive);
            _channelGridViewModel.AddColumnProperty<ChannelModel>("IsActive");
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Name", (obj, value) => (obj as ChannelModel).IsActive);
        }

        #endregion

        #region Event Handlers

        private void OnAiChannelsRebuildCompleted(object sender, EventArgs e)
        {
            UpdateChannelFilter();
        }

        /// <summary>
        /// The event arguments are ignored. The handler unsubscribes from the old device and
        /// subscribes to the new one, so only one device at a time can trigger a rebuild. A null
        /// selection leaves no subscription and an empty list.
        /// </summary>
        private void OnSelectedDeviceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_selectedDevice != null)
            {
                WeakEventManager<DeviceModel, EventArgs>.RemoveHandler(_selectedDevice, "AiChannelsRebuildCompleted", OnAiChannelsRebuildCompleted);
            }

            _selectedDevice = DevicePanel.SelectedDevice;

            if (_selectedDevice != null)
            {
                WeakEventManager<DeviceModel, EventArgs>.AddHandler(_selectedDevice, "AiChannelsRebuildCompleted", OnAiChannelsRebuildCompleted);
            }

            UpdateChannelFilter();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The list is cleared and refilled rather than diffed. For a device whose channels are two
        /// AiChannelModel and one other type, the list ends with the two AI channels in device
        /// order.
        /// </summary>
        private void UpdateChannelFilter()
        {
            DeviceModel selectedDevice = DevicePanel.SelectedDevice;
            if (selectedDevice != null)
            {

                Util.InvokeOnUIThread(() =>
                {
                    _channels.Clear();

                    IEnumerable<ChannelModel> channels = selectedDevice.Channels.Where(channel => channel is AiChannelModel);

                    foreach (ChannelModel channel in channels)
                        _channels.Add(channel);

                }, DispatcherPriority.Send);

            }
            else
            {
                Util.InvokeOnUIThread(() =>
                {
                    _channels.Clear();
                }, DispatcherPriority.Send);
            }

            Util.InvokeOnUIThread(() =>
            {
                // The cast holds because only AiChannelModel instances are added above. If every
                // channel supports a single data rate, ShowDataRate becomes false, and an empty
                // list makes both flags false.
                this.ShowDataRate = this._channels.Any(channel => ((AiChannelModel)channel).SupportedDataRates.Count > 1);

                this.ShowMeasurementType = this._channels.Any(channel => channel.SupportedMeasurementTypes.Count > 1);
            }, DispatcherPriority.Send);
        }

        #endregion

        /// <summary>
        /// If user has selected units that are not supported in the channel definitions
        /// create a new custom units item for display in the combo box
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object CreateCustomUnitsItem(string value)
        {
            // Channels are searched in list order, and the first channel that has a unit with this
            // exact name supplies the item that is returned.
            RentaZa.DAQami.ViewModels.ChannelModels.UnitsItem unitsItem = null;

            foreach (ChannelModel model in this.Channels)
            {
                unitsItem = model.SupportedUnits.FirstOrDefault(itemToCheck => itemToCheck.Name == value);

                if (unitsItem != null)
                    break;
            }

            // When no channel knows the name, a Custom units item carrying that name is returned
            // instead.
            if (unitsItem == null)
            {
                unitsItem = new UnitsItem(Hal.Enums.Units.Custom);
                unitsItem.Name = value;
            }

            return unitsItem;
        }

        /// <summary>
        /// Gets the collection of channels.
        /// </summary>
        /// <remarks>
        /// Changes to this collection are dynamically reflected in the UI.
        /// </remarks>
        public ReadOnlyObservableCollection<RentaZa.DAQami.ViewModels.ChannelModels.ChannelModel> Channels
        {
            get { return _channelsAsReadOnly; }
        }

        /// <summary>
        /// Gets the multi select grid view model.
        /// </summary>
        /// <value>The multi select grid view model.</value>
        public MultiSelectGridViewModel ChannelGridViewModel
        {
            get { return _channelGridViewModel; }
        }

        public bool ShowMeasurementType
        {
            get { return _showMeasurementType; }
            set
            {
                // A change notification is raised only when the value actually differs.
                if (_showMeasurementType != value)
                {
                    _showMeasurementType = value;

                    this.OnPropertyChanged("ShowMeasurementType");
                }
            }
        }

        public bool ShowDataRate
        {
            get { return _showDataRate; }
            set
            {
                if (_showDataRate != value)
                {
                    _showDataRate = value;
                    this.OnPropertyChanged("ShowDataRate");
                }
            }
        }

        public override void SelectedChannelsChanged(System.Collections.IEnumerable addedChannels, System.Collections.IEnumerable removedChannels, object viewModel)
        {
            // Both sequences are cast lazily to AiChannelModel, so an item of another type throws
            // InvalidCastException when the grid view model enumerates it.
            _channelGridViewModel.SelectedItemsChanged(addedChannels.Cast<AiChannelModel>(), removedChannels.Cast<AiChannelModel>());
        }
    }

}
