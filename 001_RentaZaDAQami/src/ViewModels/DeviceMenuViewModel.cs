/*
 * Backs the device menu popup. It tracks whether the popup is open and which tab is selected, and
 * it exposes a command that reloads the detected device list through the main window's busy queue.
 * The device manager's refreshing notification disables the command while a refresh runs. A
 * close-popups event from the event aggregator closes the menu.
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Views;
using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels
{
    public class DeviceMenuViewModel : ViewModel
    {
        int _selectedTabIndex = 0;
        DelegateCommand _refreshDevices;
        bool _isOpen;
        bool _refreshing = false;

        public DeviceMenuViewModel()
        {
            Service.DeviceManager deviceService = App.Services.DeviceManager;

            // The weak subscription lets this view model be collected even while the device
            // manager still raises the event.
            WeakEventManager<Service.DeviceManager, Service.RefreshingDeviceListChangedEventArgs>.AddHandler(deviceService, "RefreshingDeviceListChanged", OnRefreshingDeviceListChanged);

            _refreshDevices = new DelegateCommand(DoRefreshDevices, CanRefreshDevices);

            CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Subscribe(OnClosePopupsEvent);
        }
        private void OnClosePopupsEvent(object parameter)
        {
            IsOpen = false;
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;

                    OnPropertyChanged(() => IsOpen);

                    // Opening the menu starts a refresh only if the device manager has never
                    // refreshed. After that, later refreshes come from the command.
                    if (value)
                    {
                        if (!App.Services.DeviceManager.RefreshedOnce)
                        {
                            DoRefreshDevices(null);
                        }
                    }
                }
            }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;

                    OnPropertyChanged(() => SelectedTabIndex);
                }
            }
        }

        public DelegateCommand RefreshDevices
        {
            get { return _refreshDevices; }
        }

        /// <summary>
        /// This method is async void, so the catch is where a failed refresh surfaces. The failure
        /// is shown in an error dialog instead of escaping to the caller.
        /// </summary>
        private async void DoRefreshDevices(object parameter)
        {
            try
            {
                await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.RefreshingDeviceList, () =>
                    App.Services.DeviceManager.RefreshDetectedDeviceList());
            }
            catch (Exception ex)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_Unknown + " " + ex.Message);
            }
        }

        void OnRefreshingDeviceListChanged(object sender, Service.RefreshingDeviceListChangedEventArgs e)
        {
            _refreshing = e.IsRefreshing;

            // CanExecute is re-evaluated on the UI thread so that bound controls update their
            // enabled state.
            InvokeOnUIThread(() => RefreshDevices.InvalidateCanExecute());
        }

        private bool CanRefreshDevices(object parameter)
        {
            return !_refreshing;
        }
    }
}
