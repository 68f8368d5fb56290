using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RentaZa.DAQami.Helpers.ObservableCollection;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.LocalizedResources;


namespace RentaZa.DAQami.ViewModels.StatusBar
{
    /// <summary>
    /// Represents the view model for the open T/C warning, which is displayed on
    /// the status bar in the main window when open T/C is enabled on an input setup
    /// channel.
    /// </summary>
    public class OpenTcWarningViewModel : ViewModel
    {
        #region Private members

        /// <summary>
        /// Static and shared by all instances; it orders the merged channel list.
        /// </summary>
        private static readonly ChannelModelComparer _channelModelComparer = new ChannelModelComparer();
        private ObservableCollectionUnion<ChannelModel, ReadOnlyObservableCollection<ChannelModel>> _channelsWithOpenTc;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenTcWarningViewModel"/> class.
        /// </summary>
        public OpenTcWarningViewModel()
        {

            // In the designer no services exist, so the union is never created and
            // ChannelsWithOpenTc returns null.
            if (!DAQamiViewModelBase.IsDesignTime)
            {
                // set up to monitor for configured device changes:

                var configuredDevices = App.Services.DeviceManager.ConfiguredDevices;

                // A weak event subscription, so this view model does not keep the device
                // collection from releasing it.
                CollectionChangedEventManager.AddHandler(configuredDevices, new EventHandler<NotifyCollectionChangedEventArgs>(OnConfiguredDevicesChanged));

                // The sorting comparer is set before any device is added, so the initial contents
                // are sorted as well.
                _channelsWithOpenTc = new ObservableCollectionUnion<ChannelModel, ReadOnlyObservableCollection<ChannelModel>>();
                _channelsWithOpenTc.SortingComparer = _channelModelComparer;

                // Devices already configured raise no Add event, so they are merged in here after
                // the handler is attached.
                foreach (var deviceModel in configuredDevices)
                {
                    AddConfiguredDevice(deviceModel);
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a collection that contains the channels with open TC's.
        /// </summary>
        public ReadOnlyObservableCollection<ChannelModel> ChannelsWithOpenTc
        {
            get
            {
                if (DAQamiViewModelBase.IsDesignTime)
                {
                    // Matches the constructor, which leaves the union null at design time.
                    return null;
                }

                return _channelsWithOpenTc.CombinedCollection;
            }
        }
        #endregion

        #region Private Methods

        void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Only the first item is handled; an Add that carries several devices adds
                        // just the first.
                        DeviceModel deviceModel = (DeviceModel)e.NewItems[0];
                        AddConfiguredDevice(deviceModel);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        DeviceModel deviceModel = (DeviceModel)e.OldItems[0];
                        RemoveConfiguredDevice(deviceModel);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:

                    DeviceModel newDeviceModel = (DeviceModel)e.NewItems[0];
                    DeviceModel oldDeviceModel = (DeviceModel)e.OldItems[0];
                    // Removing before adding keeps the old device's channels from lingering next
                    // to the new device's.
                    RemoveConfiguredDevice(oldDeviceModel);
                    AddConfiguredDevice(newDeviceModel);

                    break;

                // A Reset only clears the union; devices that are still present are not added back
                // here.
                case NotifyCollectionChangedAction.Reset:

                    // the collection was cleared out and we don't know what is still in there
                    // so clear out our local collection and rebuild it from the collection modified event:

                    ResetConfiguredDevices();

                    break;
            }
        }

        void ResetConfiguredDevices()
        {
            // Drops every merged collection at once.
            _channelsWithOpenTc.Reset();
        }

        void RemoveConfiguredDevice(DeviceModel deviceModel)
        {
            // if a device was removed from the configuration, remove it from our collections:
            _channelsWithOpenTc.RemoveCollection(deviceModel.ChannelsWithOpenTc);
        }

        void AddConfiguredDevice(DeviceModel deviceModel)
        {
            _channelsWithOpenTc.AddCollection(deviceModel.ChannelsWithOpenTc);
        }
        #endregion

    }
}
