/*
 * Backs the dialog for adding an Ethernet device: the user either picks a device found by
 * discovery or types a host by hand, and the chosen entry is then configured. The constructor
 * builds the auto-detected list on the UI thread and fills it at once through RefreshAutoDevices.
 * That method asks the HAL for Ethernet devices, wraps each UL network entry in a
 * NetworkDeviceInfoModel and preselects the first one. On accept, DoAcceptChanges picks the auto
 * or manual entry by SelectedDetectionType, copies ConnectionCode onto it and runs configuration
 * through the busy queue. DialogResult becomes true only when a device model comes back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels
{
    /// <summary>
    /// Interaction logic for AddNetworkDevicesWindow.xaml
    /// </summary>
    public class AddNetworkDevicesWindowViewModel : ViewModel
    {
        #region Private data

        /// <summary>
        /// Decides which entry DoAcceptChanges uses; the constructor starts it at Auto.
        /// </summary>
        private EnetDeviceDetectionType _selectedDetectionType;

        /// <summary>
        /// Runs busy operations one after another; BusyQueue exposes it so the view can show the
        /// busy indicator.
        /// </summary>
        private readonly BusyOperationQueue _busyQueue = new BusyOperationQueue();

        /// <summary>
        /// Static, so all instances share it; only these two modes are offered to the selector.
        /// </summary>
        private static readonly IList<EnetDeviceDetectionType> _availableDetectionTypes = new[] { EnetDeviceDetectionType.Auto, EnetDeviceDetectionType.Manual };

        /// <summary>
        /// Created once around an empty ULNetworkDeviceInfo; the user fills in its Host, which must
        /// not be blank when accepting.
        /// </summary>
        private NetworkDeviceInfoModel _manualDeviceInfo;

        /// <summary>
        /// The read-only wrapper is a view over this same collection, so the Clear and Add calls in
        /// RefreshAutoDevices show through to bindings; both stay null until the UI-thread delegate
        /// in the constructor has run.
        /// </summary>
        private ObservableCollection<NetworkDeviceInfoModel> _autoDetectedDevices;
        private ReadOnlyObservableCollection<NetworkDeviceInfoModel> _autoDetectedDevicesAsReadOnly;
        private DelegateCommand _refreshAutoDevicesCommand;
        private bool _isRefreshingAutoDevices;

        private HalBase _hal;

        private int _connectionCode;

        #endregion

        public AddNetworkDevicesWindowViewModel(HalBase hal)
        {
            _hal = hal;
            _selectedDetectionType = EnetDeviceDetectionType.Auto;

            _manualDeviceInfo = new NetworkDeviceInfoModel(new ULNetworkDeviceInfo(), hal);

            // The refresh command is enabled only while no refresh is running; the
            // IsRefreshingAutoDevices setter asks the command to re-check this.
            _refreshAutoDevicesCommand = new DelegateCommand(_ => RefreshAutoDevices(), _ => !IsRefreshingAutoDevices);
            _acceptChangesCommand = new DelegateCommand(_ => DoAcceptChanges());

            // The collections are created and first filled inside a UI-thread call, so their
            // change notifications come from the thread that owns the bound view.
            Util.InvokeOnUIThread(() =>
            {
                _autoDetectedDevices = new ObservableCollection<NetworkDeviceInfoModel>();
                _autoDetectedDevicesAsReadOnly = new ReadOnlyObservableCollection<NetworkDeviceInfoModel>(_autoDetectedDevices);

                // Must come after the collection is created, since RefreshAutoDevices clears and
                // fills _autoDetectedDevices.
                RefreshAutoDevices();
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Enqueues a busy operation, which displays a busy indicator and does not allow the user
        /// to interact further with the UI until the operation has completed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public async Task<T> EnqueueBusyOperation<T>(string message, Func<T> operation)
        {
            // Starts the operation on the UI thread; the awaited result is whatever the operation
            // returns, such as the DeviceModel or null from ConfigureDevice.
            return await Util.InvokeOnUIThread(() => _busyQueue.StartOperationAsync(message, operation), DispatcherPriority.Send);
        }

        #region Bindings

        #region Accept Changes Command

        private DelegateCommand _acceptChangesCommand;
        /// <summary>
        /// Binds to the Ok button.
        /// </summary>
        public ICommand AcceptChangesCommand
        {
            get { return _acceptChangesCommand; }
        }

        /// <summary>
        /// A failed check shows an error and returns before anything is changed; otherwise the
        /// chosen model gets the connection code and is configured while the busy indicator is
        /// shown.
        /// </summary>
        async void DoAcceptChanges()
        {
            NetworkDeviceInfoModel deviceInfo;
            if (SelectedDetectionType == EnetDeviceDetectionType.Auto)
            {
                if (SelectedAutoDevice == null)
                {
                    ErrorDialog.Show(LocalizedAddNetworkDevicesWindow.NoAutoDeviceSelected);
                    return;
                }
                deviceInfo = SelectedAutoDevice;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(ManualDeviceInfo.Host))
                {
                    ErrorDialog.Show(LocalizedErrorMessages.Error_InvalidHost);
                    return;
                }
                deviceInfo = ManualDeviceInfo;
            }

            // Writes onto the shared auto or manual model itself, so the code stays set on it even
            // if configuration fails.
            deviceInfo.ConnectionCode = ConnectionCode;

            // Search for device and attempt to configure
            string message = String.Format("{0} {1}...", LocalizedBusyReasons.LoadingDevice, deviceInfo.Name);
            // The busy text is the localized loading reason followed by the device name and an
            // ellipsis.
            var deviceModel = await EnqueueBusyOperation(message, () => App.Services.DeviceManager.ConfigureDevice(deviceInfo));

            // A null result leaves DialogResult as it was; the configuration panel is shown either
            // way.
            if (deviceModel != null)
            {
                DialogResult = true;
            }

            // show the configuration panel if we are configured, or done searching...
            MainWindowViewModel.ShowConfigurationPanel();
        }

        #endregion

        #region RefreshAutoDevicesCommand Bindings
        /// <summary>
        /// Binds to the RefreshAutoDevices button
        /// </summary>
        public ICommand RefreshAutoDevicesCommand
        {
            get { return _refreshAutoDevicesCommand; }
        }

        /// <summary>
        /// Called by the refresh command and once from the constructor; it expects the collection
        /// to exist already.
        /// </summary>
        private void RefreshAutoDevices()
        {
            // Guards against running again while a refresh is still in progress.
            if (IsRefreshingAutoDevices)
                return;
            IsRefreshingAutoDevices = true;

            // Clearing first means a failed query ends with an empty list, not stale entries.
            _autoDetectedDevices.Clear();
            IList<IHalDeviceInfo> autoDeviceInfos = null;
            // Any exception from discovery is swallowed, and the result is treated the same as
            // finding no devices.
            try
            {
                autoDeviceInfos = _hal.DeviceManager.GetAvailableDevices(InterfaceType.Ethernet);
            }
            catch { }
            if (autoDeviceInfos != null)
            {
                foreach (var autoDeviceInfo in autoDeviceInfos)
                {
                    // Device infos of any other IHalDeviceInfo type are skipped.
                    if (autoDeviceInfo is ULNetworkDeviceInfo)
                    {
                        _autoDetectedDevices.Add(new NetworkDeviceInfoModel((ULNetworkDeviceInfo)autoDeviceInfo, _hal));
                    }
                }
            }
            // With three devices found, the first one becomes selected; with none,
            // SelectedAutoDevice keeps its previous value.
            if (_autoDetectedDevices.Count > 0)
            {
                SelectedAutoDevice = _autoDetectedDevices[0];
            }

            IsRefreshingAutoDevices = false;
        }

        /// <summary>
        /// Gets or sets a value determining whether or not the application is currently trying to auto-detect devices.
        /// </summary>
        public bool IsRefreshingAutoDevices
        {
            get { return _isRefreshingAutoDevices; }
            set
            {
                // The command is re-checked only on a real change, so RefreshAutoDevices disables
                // the button on entry and enables it again at the end.
                if (_isRefreshingAutoDevices != value)
                {
                    _isRefreshingAutoDevices = value;
                    _refreshAutoDevicesCommand.InvalidateCanExecute();
                }
            }
        }
        #endregion

        /// <summary>
        /// Binds to the list of available detection types
        /// </summary>
        public IList<EnetDeviceDetectionType> AvailableDetectionTypes
        {
            get { return _availableDetectionTypes; }
        }

        /// <summary>
        /// Gets or sets the currently selectable detection type
        /// </summary>
        public EnetDeviceDetectionType SelectedDetectionType
        {
            get { return _selectedDetectionType; }
            set
            {
                if (_selectedDetectionType != value)
                {
                    _selectedDetectionType = value;
                    OnPropertyChanged(() => SelectedDetectionType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ConnectionCode
        /// </summary>
        public int ConnectionCode
        {
            get { return _connectionCode; }
            set
            {
                if (_connectionCode != value)
                {
                    _connectionCode = value;
                    OnPropertyChanged(() => ConnectionCode);
                }
            }
        }

        /// <summary>
        /// A NetworkDeviceInfoModel for manual device entry
        /// </summary>
        public NetworkDeviceInfoModel ManualDeviceInfo
        {
            get { return _manualDeviceInfo; }
        }

        /// <summary>
        /// A ReadOnlyObservableCollection of NetworkDeviceInfoModels, used for binding to the list
        /// of auto-detected devices.
        /// </summary>
        public ReadOnlyObservableCollection<NetworkDeviceInfoModel> AutoDetectedDevices
        {
            get { return _autoDetectedDevicesAsReadOnly; }
        }

        /// <summary>
        /// Bound to the list selection; DoAcceptChanges reports an error if this is null in Auto
        /// mode.
        /// </summary>
        private NetworkDeviceInfoModel _selectedAutoDevice;
        /// <summary>
        /// Gets or sets the currently selected auto-detected device.
        /// </summary>
        public NetworkDeviceInfoModel SelectedAutoDevice
        {
            get { return _selectedAutoDevice; }
            set
            {
                if (_selectedAutoDevice != value)
                {
                    _selectedAutoDevice = value;
                    OnPropertyChanged(() => SelectedAutoDevice);
                }
            }
        }

        /// <summary>
        /// Set to true only by DoAcceptChanges after a device model comes back; it raises
        /// PropertyChanged so the view can respond.
        /// </summary>
        private bool? _dialogResult;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => DialogResult);
                }
            }
        }

        /// <summary>
        /// Exposed so the view can bind its busy indicator to the same queue that
        /// EnqueueBusyOperation uses.
        /// </summary>
        public BusyOperationQueue BusyQueue
        {
            get { return _busyQueue; }
        }
        #endregion
    }
}
