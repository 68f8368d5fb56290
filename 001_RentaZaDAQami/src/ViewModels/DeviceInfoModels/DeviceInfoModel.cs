/*
 * Wraps a hardware-layer device record for data binding and starts configuration of that device.
 * Most properties read straight from the record, and Name writes back to it and raises change
 * notification. Driver name and version come from scanning the HAL's plugins for one that supports
 * the device. The configure command calls ConfigureDevice, which first closes popups and then runs
 * ConfigureDeviceInternal. Subclasses override ConfigureDeviceInternal to replace the default
 * flow, which loads the device on the busy queue and then shows the configuration panel.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Views;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.DeviceInfoModels
{
    public class DeviceInfoModel : ViewModel
    {
        /// <summary>
        /// Type and connection are copied once in the constructor, so later changes on the record
        /// are not reflected here.
        /// </summary>
        private DeviceType _type;
        private IHalDeviceInfo _deviceInfo;
        protected HalBase _hal;
        private InterfaceType _connection;
        private readonly ICommand _configureDeviceCommand;

        public DeviceInfoModel(IHalDeviceInfo deviceInfo, HalBase hal)
        {
            _deviceInfo = deviceInfo;
            _hal = hal;
            _type = deviceInfo.DeviceType;
            _connection = deviceInfo.InterfaceType;

            _configureDeviceCommand = new DelegateCommand(DoConfigureDeviceCommand);
        }

        /// <summary>
        /// Bridges the command's synchronous callback to the awaitable ConfigureDevice; the command
        /// parameter is ignored.
        /// </summary>
        private async void DoConfigureDeviceCommand(object parameter)
        {
            await ConfigureDevice();
        }

        public InterfaceType Connection
        {
            get { return _connection; }
        }

        public string SerialNumber
        {
            get { return _deviceInfo.SerialNumber; }
        }

        public string Name
        {
            get { return _deviceInfo.Name; }
            set
            {
                // Writing only on a real change keeps bound views from receiving redundant
                // notifications.
                if (_deviceInfo.Name != value)
                {
                    _deviceInfo.Name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        public DeviceType Type
        {
            get { return _type; }
        }
        
        public string Description
        {
            get { return _deviceInfo.Description; }
        }

        public bool IsSamePhysicalDevice(IHalDeviceInfo other)
        {
	        return _deviceInfo.IsSamePhysicalDevice(other);
        }

        public string DriverName
        {
            get
            {
                // The first plugin whose device manager accepts the device wins. If no plugin
                // supports it, the result is null, and DriverVersion scans the same way.
                foreach (HalPlugin plugin in _hal.Plugins)
                {
                    if (plugin.DeviceManager.SupportsDevice(_deviceInfo))
                    {
						return plugin.Name;
                    }
                }
                return null;
            }
        }

        public string DriverVersion
        {
            get
            {
                foreach (HalPlugin plugin in _hal.Plugins)
                {
                    if (plugin.DeviceManager.SupportsDevice(_deviceInfo))
                    {
                        return plugin.DriverVersion;
                    }
                }
                return null;
            }
        }

        public IHalDeviceInfo HalDeviceInfo
        {
            get { return _deviceInfo; }
        }

        public ICommand ConfigureDeviceCommand
        {
			get { return _configureDeviceCommand; }
		}

        public async Task ConfigureDevice()
        {
            // Popups are closed before any configuration work begins.
            CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Publish(null);
            await ConfigureDeviceInternal();
        }

        protected virtual async Task ConfigureDeviceInternal()
        {
            // The busy label reads like "<LoadingDevice text> Dev1..." for a device named Dev1.
            // The configuration panel is shown only after the awaited operation finishes.
            await MainWindowViewModel.BusyQueue.StartOperationAsync(string.Format("{0} {1}...", LocalizedBusyReasons.LoadingDevice, Name), ConfigureDeviceLogic);
            MainWindowViewModel.ShowConfigurationPanel();
        }

        private void ConfigureDeviceLogic()
        {
            // Hands this model itself to the application's device manager, which does the actual
            // configuration.
            App.Services.DeviceManager.ConfigureDevice(this);
        }
    }
}
