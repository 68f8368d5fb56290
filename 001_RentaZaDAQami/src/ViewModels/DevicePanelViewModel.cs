using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using RentaZa.DAQami.Service;
using MelvaVik;
using RentaZa.DAQami.Controls;
using System.Windows.Threading;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ChannelModels;

namespace RentaZa.DAQami.ViewModels
{
    /// <summary>
    /// Keeps one configured device selected for the device panel and offers commands to remove a
    /// device or to open its configuration panel.
    /// </summary>
    public class DevicePanelViewModel : ViewModel, IGalsarenSerializable
    {
        private DeviceModel _selectedDevice;
        private ICommand _unconfigureDeviceCommand;
        private ICommand _showDeviceConfigPanelCommand;

        public DevicePanelViewModel()
        {
            Init();
        }

        public DevicePanelViewModel(DeserializationResult properties)
        {
            Init();
        }

        public System.Collections.Generic.IDictionary<string, object> GetSerializableProperties()
        {
            return null;
        }

        private void Init()
        {
            _unconfigureDeviceCommand = new DelegateCommand(DoUnconfigureDevice);
            _showDeviceConfigPanelCommand = new DelegateCommand(DoShowDeviceConfigurationPanel);
            // Starts with the first configured device selected, or leaves the selection null when
            // none are configured.
            var cdl = App.Services.DeviceManager.ConfiguredDevices;
            if (cdl.Count > 0)
            {
                SelectedDevice = cdl[0];
            }

            // Weak event subscriptions mean the long-lived shared services do not keep this view
            // model alive. Each of these events can change which device should be selected.
            CollectionChangedEventManager.AddHandler(cdl, OnConfiguredDeviceListChanged);
            WeakEventManager<ConfigManager, ConfigChangedEventArgs>.AddHandler(App.Services.ConfigManager, "ConfigChanged", OnConfigChanged);
            WeakEventManager<HistoryDataService, EventArgs>.AddHandler(App.Services.HistoryDataService, "FileLoadComplete", OnFileLoadComplete);
        }

        private void OnFileLoadComplete(Object sender, EventArgs e)
        {
            this.SelectFirstDevice();
        }

        private void OnConfigChanged(Object sender, ConfigChangedEventArgs e)
        {
            this.SelectFirstDevice();
        }

        /// <summary>
        /// Both config changes and finished file loads reset the selection to the first configured
        /// device. The selection is set through Util.InvokeOnUIThread at Send, the highest
        /// dispatcher priority.
        /// </summary>
        public void SelectFirstDevice()
        {
            Util.InvokeOnUIThread(() =>
                {
                    var cdl = App.Services.DeviceManager.ConfiguredDevices;
                    if (cdl.Count > 0)
                    {
                        SelectedDevice = cdl[0];
                    }
                }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Only the first item of NewItems or OldItems is examined. With [A, B] and B selected,
        /// removing B selects A, but removing A keeps B.
        /// </summary>
        private void OnConfiguredDeviceListChanged(Object Sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        SelectedDevice = (DeviceModel)e.NewItems[0];
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        // A null selection also falls back to the first remaining device, which is
                        // null once the list is empty.
                        if (SelectedDevice == null || SelectedDevice.Equals(e.OldItems[0]))
                        {
                            SelectedDevice = App.Services.DeviceManager.ConfiguredDevices.FirstOrDefault();
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            // Replace, Move and Reset change nothing themselves, so this fallback is the only way
            // they can affect the selection.
            if (SelectedDevice == null)
            {
                SelectedDevice = App.Services.DeviceManager.ConfiguredDevices.FirstOrDefault();
            }
        }

        public DAQami.Service.DeviceManager DeviceManager
        {
            get
            {
                return App.Services.DeviceManager;
            }
        }

        public DeviceModel SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                // PropertyChanged is raised only when the value actually differs, so reselecting
                // the same device notifies nobody.
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");
                }
            }
        }

        public ICommand UnconfigureDeviceCommand
        {
            get
            {
                return _unconfigureDeviceCommand;
            }
        }

        /// <summary>
        /// As an async void command handler, nothing can observe its exceptions, so every failure
        /// is caught here and shown in an error dialog. A parameter that is not a DeviceModel does
        /// nothing.
        /// </summary>
        private async void DoUnconfigureDevice(Object parameter)
        {
            try
            {
                DeviceModel dm = parameter as DeviceModel;
                if (dm != null)
                {
                    MessageBoxResult res = DAQamiMessageBox.Show(LocalizedDialogs.MessageDeviceRemovalRequest + Environment.NewLine +
                        Environment.NewLine + LocalizedDialogs.QuestionContinue, LocalizedLabels.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    // Nothing is removed unless the user answers Yes to the warning.
                    if (res == MessageBoxResult.Yes)
                    {
                        // The busy reason is the localized removal text, a space, the device name
                        // and an ellipsis.
                        string reason = string.Format("{0} {1}...", LocalizedDialogs.ReasonRemovingDevice, dm.Name);
                        // Removal runs through the main window's busy queue, which is awaited. Any
                        // resulting list change reaches OnConfiguredDeviceListChanged, which moves
                        // the selection off the removed device.
                        await MainWindowViewModel.BusyQueue.StartOperationAsync(reason, () => App.Services.DeviceManager.UnconfigureDevice(dm));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.Show(LocalizedErrorMessages.Error_Unknown + " " + ex.Message);
            }
        }

        public ICommand ShowDeviceConfigurationPanelCommand
        {
            get
            {
                return _showDeviceConfigPanelCommand;
            }
        }

        /// <summary>
        /// A parameter that is not a DeviceModel leaves the selection as it was, but the panel is
        /// still shown.
        /// </summary>
        private void DoShowDeviceConfigurationPanel(Object parameter)
        {
            // The device whose Configure button was clicked is the one the panel shows.
            if (parameter is DeviceModel)
                SelectedDevice = (DeviceModel)parameter;
            MainWindowViewModel.ShowConfigurationPanel();
        }
    }
}
