/*
 * Merges the active-channel collections of the configured devices into one change event and one
 * snapshot list. The constructor subscribes to each device's ActiveChannels and to the device
 * collection itself, both through weak event managers. The device-collection handler then adds or
 * removes per-device subscriptions as devices come and go. Each per-device change is re-raised as
 * ActiveChannelsChanged, with this helper as sender and the original arguments passed through.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Helper class that provides events and utility methods that work off of multiple devices.
    /// </summary>
    public class MultiDeviceHelper
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> ActiveChannelsChanged = (sender, e) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiDeviceHelper"/> class.
        /// </summary>
        public MultiDeviceHelper()
        {
            foreach (DeviceModel device in App.Services.DeviceManager.ConfiguredDevices)
                AddDeviceSubscriptions(device);
            CollectionChangedEventManager.AddHandler(App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);
        }

        /// <summary>
        /// Gets the all active channels.
        /// </summary>
        /// <returns></returns>
        public static IList<ChannelModel> GetAllActiveChannels()
        {
            List<ChannelModel> allActiveChannels = new List<ChannelModel>();
            // Builds a new list on each call, with channels grouped in device order; later changes
            // to the devices are not reflected in a list already returned.
            foreach (DeviceModel device in App.Services.DeviceManager.ConfiguredDevices)
                allActiveChannels.AddRange(device.ActiveChannels);
            return allActiveChannels;
        }

        /// <summary>
        /// Adds the weak handler for the ActiveChannelsChanged event to prevent memory leaks.
        /// </summary>
        /// <param name="handler"></param>
        public void AddWeakActiveChannelsChangedHandler(EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            // The manager looks the event up by name, so this string must match the event
            // declaration above.
            WeakEventManager<MultiDeviceHelper, NotifyCollectionChangedEventArgs>.AddHandler(this, "ActiveChannelsChanged", handler);
        }

        private void AddDeviceSubscriptions(DeviceModel device)
        {
            CollectionChangedEventManager.AddHandler(device.ActiveChannels, OnDeviceActiveChannelsChanged);
        }

        private void RemoveDeviceSubscriptions(DeviceModel device)
        {
            CollectionChangedEventManager.RemoveHandler(device.ActiveChannels, OnDeviceActiveChannelsChanged);
        }

        private void OnDeviceActiveChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ActiveChannelsChanged(this, e);
        }

        private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of NewItems or OldItems is handled, and Move falls through with
            // no change. On Reset, a subscription is added for every device now configured, and
            // nothing is removed here.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddDeviceSubscriptions((DeviceModel)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveDeviceSubscriptions((DeviceModel)e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveDeviceSubscriptions((DeviceModel)e.OldItems[0]);
                    AddDeviceSubscriptions((DeviceModel)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (DeviceModel device in App.Services.DeviceManager.ConfiguredDevices)
                        AddDeviceSubscriptions(device);
                    break;
            }
        }
    }
}
