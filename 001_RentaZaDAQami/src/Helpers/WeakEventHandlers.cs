/*
 * Extension methods that attach and detach handlers through WPF's weak event managers, so a source
 * such as an element, HistoryDataService, ConfigManager or channel data object does not keep the
 * handler's target alive. Each Add/Remove pair passes the same event name string to the generic
 * WeakEventManager, which looks the event up by name at run time, so renaming an event on the
 * source type means changing the string here too. The SelectedDevice pair uses
 * PropertyChangedEventManager instead and only receives changes reported for that one property. A
 * handler added through one of these methods should be removed through its matching Remove method
 * with an equal delegate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;

namespace RentaZa.DAQami.Helpers
{
    public static class WeakEventHandlers
    {
        /// <summary>
        /// The element holds the handler only weakly, so the handler's target can be collected
        /// while the element is still alive.
        /// </summary>
        public static void AddWeakLoadedHandler(this FrameworkElement element, EventHandler<RoutedEventArgs> handler)
        {
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Loaded", handler);
        }

        /// <summary>
        /// Nothing is removed unless the delegate equals the one added, meaning the same method on
        /// the same target.
        /// </summary>
        public static void RemoveWeakLoadedHandler(this FrameworkElement element, EventHandler<RoutedEventArgs> handler)
        {
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(element, "Loaded", handler);
        }

        public static void AddWeakUnloadedHandler(this FrameworkElement element, EventHandler<RoutedEventArgs> handler)
        {
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Unloaded", handler);
        }

        public static void RemoveWeakUnloadedHandler(this FrameworkElement element, EventHandler<RoutedEventArgs> handler)
        {
            WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(element, "Unloaded", handler);
        }

        /// <summary>
        /// Registers for HistoryDataService.FileLoadProgressChanged by name; the event's argument
        /// type must be FileLoadProgressChangedEventArgs to match this manager.
        /// </summary>
        public static void AddWeakFileLoadProgressChangedHandler(this HistoryDataService service, EventHandler<FileLoadProgressChangedEventArgs> handler)
        {
            WeakEventManager<HistoryDataService, FileLoadProgressChangedEventArgs>.AddHandler(service, "FileLoadProgressChanged", handler);
        }

        public static void RemoveWeakFileLoadProgressChangedHandler(this HistoryDataService service, EventHandler<FileLoadProgressChangedEventArgs> handler)
        {
            WeakEventManager<HistoryDataService, FileLoadProgressChangedEventArgs>.RemoveHandler(service, "FileLoadProgressChanged", handler);
        }

        /// <summary>
        /// Uses plain EventArgs as the argument type for the FileLoadComplete event.
        /// </summary>
        public static void AddWeakFileLoadCompleteHandler(this HistoryDataService service, EventHandler<System.EventArgs> handler)
        {
            WeakEventManager<HistoryDataService, System.EventArgs>.AddHandler(service, "FileLoadComplete", handler);
        }

        public static void RemoveWeakFileLoadCompleteHandler(this HistoryDataService service, EventHandler<System.EventArgs> handler)
        {
            WeakEventManager<HistoryDataService, System.EventArgs>.RemoveHandler(service, "FileLoadComplete", handler);
        }

        /// <summary>
        /// Registers for the FileInfoChanged event by name, with FileInfoChangedEventArgs.
        /// </summary>
        public static void AddWeakFileInfoChangedHandler(this HistoryDataService service, EventHandler<FileInfoChangedEventArgs> handler)
        {
            WeakEventManager<HistoryDataService, FileInfoChangedEventArgs>.AddHandler(service, "FileInfoChanged", handler);
        }

        public static void RemoveWeakFileInfoChangedHandler(this HistoryDataService service, EventHandler<FileInfoChangedEventArgs> handler)
        {
            WeakEventManager<HistoryDataService, FileInfoChangedEventArgs>.RemoveHandler(service, "FileInfoChanged", handler);
        }

        /// <summary>
        /// Registers for ConfigManager.ConfigChanged; undo it with
        /// RemoveWeakConfigurationChangedHandler.
        /// </summary>
        public static void AddWeakConfigChangedHandler(this ConfigManager service, EventHandler<ConfigChangedEventArgs> handler)
        {
            WeakEventManager<ConfigManager, ConfigChangedEventArgs>.AddHandler(service, "ConfigChanged", handler);
        }

        /// <summary>
        /// Detaches from the same ConfigChanged event that AddWeakConfigChangedHandler attaches to,
        /// despite the different method name.
        /// </summary>
        public static void RemoveWeakConfigurationChangedHandler(this ConfigManager service, EventHandler<ConfigChangedEventArgs> handler)
        {
            WeakEventManager<ConfigManager, ConfigChangedEventArgs>.RemoveHandler(service, "ConfigChanged", handler);
        }

        /// <summary>
        /// Works on any subclass instance passed as ChannelDataBase, since the event is found by
        /// name on the source object.
        /// </summary>
        public static void AddWeakAvailableDataRangeChangedHandler(this ChannelDataBase channelData, EventHandler<AvailableDataRangeChangedEventArgs> handler)
        {
            WeakEventManager<ChannelDataBase, AvailableDataRangeChangedEventArgs>.AddHandler(channelData, "AvailableDataRangeChanged", handler);
        }

        public static void RemoveWeakAvailableDataRangeChangedHandler(this ChannelDataBase channelData, EventHandler<AvailableDataRangeChangedEventArgs> handler)
        {
            WeakEventManager<ChannelDataBase, AvailableDataRangeChangedEventArgs>.RemoveHandler(channelData, "AvailableDataRangeChanged", handler);
        }

        /// <summary>
        /// PropertyChangedEventManager filters by property name, so this handler runs for
        /// "SelectedDevice" changes and not for other properties the panel reports.
        /// </summary>
        public static void AddWeakSelectedDeviceChangedHandler(this DevicePanelViewModel devicePanel, EventHandler<PropertyChangedEventArgs> handler)
        {
            PropertyChangedEventManager.AddHandler(devicePanel, handler, "SelectedDevice");
        }

        /// <summary>
        /// Must pass the same property name and an equal delegate as the add call, or the handler
        /// stays registered.
        /// </summary>
        public static void RemoveWeakSelectedDeviceChangedHandler(this DevicePanelViewModel devicePanel, EventHandler<PropertyChangedEventArgs> handler)
        {
            PropertyChangedEventManager.RemoveHandler(devicePanel, handler, "SelectedDevice");
        }
    }
}
