/*
 * Keeps a list of the counter output channels on the device selected in the device panel and
 * drives a multi-select grid over that list. The list is created on the UI thread, exposed
 * read-only, and rebuilt each time the panel reports a change of selected device. The grid gets
 * rules for the color, active and name columns. Selection changes from the view are cast to
 * counter output channels and passed on to the grid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ConfigPanel;
using RentaZa.DAQami.Helpers;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System.Collections.Concurrent;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Panes
{
    public class CoConfigPaneViewModel : ConfigPaneViewModel
    {
        #region Fields

        private ObservableCollection<ChannelModel> _channels;
        private ReadOnlyObservableCollection<ChannelModel> _channelsAsReadOnly;

        private MultiSelectGridViewModel _channelGridViewModel;

        private DeviceModel _selectedDevice;

        #endregion

        #region Constructors

        public CoConfigPaneViewModel(DevicePanelViewModel devicePanel)
            : base(devicePanel)
        {
            // UpdateChannelFilter below clears and fills _channels, so this creation must already
            // have run by then.
            Util.InvokeOnUIThread(() =>
            {
                _channels = new ObservableCollection<ChannelModel>();
                _channelsAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(_channels);
            }, DispatcherPriority.Send); 

            _channelGridViewModel = new MultiSelectGridViewModel();

            // Each change of selected device on the panel rebuilds the list through
            // OnSelectedDeviceChanged.
            WeakEventHandlers.AddWeakSelectedDeviceChangedHandler(devicePanel, OnSelectedDeviceChanged);

            UpdateChannelFilter();

            _selectedDevice = devicePanel.SelectedDevice;

            // The value is ignored here: the Color rule and the Name rule below both return only
            // whether the channel is active. IsActive is registered with no predicate.
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Color", (obj, value) => { 
                return ((ChannelModel)obj).IsActive; 
            });
            
            _channelGridViewModel.AddColumnProperty<ChannelModel>("IsActive");
            
            _channelGridViewModel.AddColumnProperty<ChannelModel>("Name", (obj, value) => { 
                return ((ChannelModel)obj).IsActive; 
            });
        }

        #endregion // Constructors

        #region Properties

        public ReadOnlyObservableCollection<ChannelModel> Channels
        {
            get
            {
                return _channelsAsReadOnly;
            }
        }

        public MultiSelectGridViewModel ChannelGridViewModel 
        { 
            get
            {
                return _channelGridViewModel;
            }
        }

        #endregion 

        #region Private Methods

        /// <summary>
        /// Replaces the whole list with the counter output channels of the currently selected
        /// device, or empties it when no device is selected.
        /// </summary>
        private void UpdateChannelFilter()
        {
            var device = DevicePanel.SelectedDevice;

            if (device != null)
            {
                // Filter only the CO Channels
                var channels = device.Channels.ToArray().Where((channel) => channel is CoChannelModel);

                Util.InvokeOnUIThread(() =>
                {
                    // Clearing before adding avoids duplicates and drops channels from the
                    // previous device.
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

        /// <summary>
        /// Refreshes the stored device and rebuilds the list from the panel's current selection.
        /// The event arguments are not inspected.
        /// </summary>
        private void OnSelectedDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            _selectedDevice = DevicePanel.SelectedDevice;

            UpdateChannelFilter();
        }

        #endregion

        #region ConfigPaneViewModel Overrides

        /// <summary>
        /// Every added and removed item must be a CoChannelModel. The casts are lazy, so they run
        /// when the grid enumerates the sequences.
        /// </summary>
        public override void SelectedChannelsChanged(System.Collections.IEnumerable addedChannels, System.Collections.IEnumerable removedChannels, object viewModel)
        {
            var enumerableAddedChannels = addedChannels.Cast<CoChannelModel>();
            var enumerableRemovedChannels = removedChannels.Cast<CoChannelModel>();

            this.ChannelGridViewModel.SelectedItemsChanged(enumerableAddedChannels, enumerableRemovedChannels);
        }

        #endregion
    }
}
