/*
 * Specializes the device model for network devices, holding the same record typed as a network
 * record so its network fields can be read and written. Configuring such a device opens the
 * add-network-devices dialog instead of the base busy-queue flow. Connection code, host, port and
 * the remote flag write through to the record and raise change notification only when the value
 * differs.
 */
using System.Threading.Tasks;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Views;

namespace RentaZa.DAQami.ViewModels.DeviceInfoModels
{
    public class NetworkDeviceInfoModel : DeviceInfoModel
    {
        /// <summary>
        /// Refers to the same object passed to the base constructor; it is kept typed so network
        /// fields need no cast.
        /// </summary>
        private ULNetworkDeviceInfo _deviceInfo;

        public NetworkDeviceInfoModel(ULNetworkDeviceInfo deviceInfo, HalBase hal)
            : base(deviceInfo, hal)
        {
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Returns an already-completed task rather than awaiting, so the awaiting ConfigureDevice
        /// resumes as soon as ShowDialog returns. The configuration panel is not shown.
        /// </summary>
        protected override Task ConfigureDeviceInternal()
        {
            // A fresh dialog view model is built on each call from the shared HAL, not from this
            // device's record.
            AddNetworkDevicesWindowViewModel viewModel = new AddNetworkDevicesWindowViewModel(_hal);
            DialogManager.ShowDialog<AddNetworkDevicesWindow>(MainWindowViewModel, viewModel);
            return Task.FromResult(true);
        }

        public string MACAddress
        {
            // The device's UniqueId is exposed here as the MAC address.
            get { return _deviceInfo.UniqueId; }
        }

        public int ConnectionCode
        {
            get { return _deviceInfo.ConnectionCode; }
            set
            {
                // Same change check as Name, and it is repeated for Host, Port and IsRemote.
                if (_deviceInfo.ConnectionCode != value)
                {
                    _deviceInfo.ConnectionCode = value;
                    OnPropertyChanged(() => ConnectionCode);
                }
            }
        }

        public string Host
        {
            get { return _deviceInfo.Host; }
            set
            {
                if (_deviceInfo.Host != value)
                {
                    _deviceInfo.Host = value;
                    OnPropertyChanged(() => Host);
                }
            }
        }

        public int Port
        {
            get { return _deviceInfo.Port; }
            set
            {
                if (_deviceInfo.Port != value)
                {
                    _deviceInfo.Port = value;
                    OnPropertyChanged(() => Port);
                }
            }
        }

        public bool IsRemote
        {
            get { return _deviceInfo.IsRemote; }
            set
            {
                if (_deviceInfo.IsRemote != value)
                {
                    _deviceInfo.IsRemote = value;
                    OnPropertyChanged(() => IsRemote);
                }
            }
        }
    }
}
