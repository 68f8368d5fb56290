/*
 * Acts as the device view model for a networked device. Host, port, connection code, remote flag
 * and MAC address are read and written straight through to the device's ULNetworkDeviceInfo, and
 * change notifications are raised only on real changes. Detection type is different: both
 * constructors copy it into a local field in Init, and the setter pushes changes back.
 * SwapDeviceInfo carries the current connection code into a replacement info object before the
 * base class installs it.
 */
using System.Collections.Generic;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Helpers;
using System.Diagnostics;
using RentaZa.DAQami.Hal.UL.Enums;
using MelvaVik;

namespace RentaZa.DAQami.ViewModels.DeviceModels
{
    [DebuggerDisplay("{Name} (Serial# {SerialNumber})")]
    public class NetworkDeviceModel : DeviceModel
    {
        /// <summary>
        /// Only these two choices are offered, shared by all instances; being an array, the list is
        /// fixed-size.
        /// </summary>
        private static readonly IList<EnetDeviceDetectionType> _availableDetectionTypes = new[]
        {
            EnetDeviceDetectionType.Auto,
            EnetDeviceDetectionType.Manual,
        };
        
        /// <summary>
        /// Loaded once in Init; SwapDeviceInfo does not refresh it from the new info.
        /// </summary>
        private EnetDeviceDetectionType _selectedDetectionType;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hal">The HAL that manages communication with the device</param>
        /// <param name="halDevice">The device object that the ViewModel is associated with</param>
        public NetworkDeviceModel(ULDevice halDevice, HalBase hal)
            : base(halDevice, hal)
        {
            Init();
        }

        public NetworkDeviceModel(DeserializationResult properties)
            : base(properties)
        {
            Init();
        }

        private void Init()
        {
            _selectedDetectionType = DeviceInfo.DetectionType;
        }

        /// <summary>
        /// Re-read from _halDevice on every access, so after SwapDeviceInfo all pass-through
        /// properties reflect the new info; throws InvalidCastException if the info is not network
        /// info.
        /// </summary>
        private ULNetworkDeviceInfo DeviceInfo
        {
            get { return (ULNetworkDeviceInfo) _halDevice.DeviceInfo; }
        }

        public string MACAddress
        {
            get { return DeviceInfo.UniqueId; }
        }

        public string Host
        {
            get { return DeviceInfo.Host; }
            set
            {
                if (DeviceInfo.Host != value)
                {
                    DeviceInfo.Host = value;
                    OnPropertyChanged("Host");
                }
            }
        }
        public int Port
        {
            get { return DeviceInfo.Port; }
            set
            {
                if (DeviceInfo.Port != value)
                {
                    DeviceInfo.Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        public int ConnectionCode
        {
            get { return DeviceInfo.ConnectionCode; }
            set
            {
                if (DeviceInfo.ConnectionCode != value)
                {
                    DeviceInfo.ConnectionCode = value;
                    OnPropertyChanged("ConnectionCode");
                }
            }
        }
        public bool IsRemote
        {
            get { return DeviceInfo.IsRemote; }
            set
            {
                if (DeviceInfo.IsRemote != value)
                {
                    DeviceInfo.IsRemote = value;
                    OnPropertyChanged("IsRemote");
                }
            }
        }

      /// <summary>
      /// Copies the connection code before the base swap so the new info inherits it, then raises a
      /// MACAddress notification because UniqueId may differ in the new info.
      /// </summary>
      public override void SwapDeviceInfo(IHalDeviceInfo newInfo)
      {
         //preserve connection code when type doesn't explicitly set it
         ((ULNetworkDeviceInfo)newInfo).ConnectionCode = DeviceInfo.ConnectionCode;            
         
         base.SwapDeviceInfo(newInfo);
         OnPropertyChanged(() => MACAddress);
      }

      public IList<EnetDeviceDetectionType> AvailableDetectionTypes
        {
            get { return _availableDetectionTypes; }
        }

        public EnetDeviceDetectionType SelectedDetectionType
        {
            get { return _selectedDetectionType; }
            set
            {
                if (_selectedDetectionType != value)
                {
                    _selectedDetectionType = value;
                    OnPropertyChanged("SelectedDetectionType");
                    // Written back only on an actual change, after the notification has been
                    // raised.
                    DeviceInfo.DetectionType = value;
                }
            }
        }
    }
}
