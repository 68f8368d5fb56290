using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.Scans;

namespace RentaZa.DAQami.Hal.UL
{
    /// <summary>
    /// The device manager of the UL plug-in: it lists the devices the driver offers, opens them
    /// under board numbers, owns the configured <see cref="ULDevice"/>s and runs their
    /// acquisitions through a <see cref="ScanManager"/>.
    /// </summary>
    public class ULDeviceManager : IPluginDeviceManager
    {
        /// <summary>
        /// Board numbers the driver offers are 0 to UL_MAX_BOARDS - 1.
        /// </summary>
        private const int UL_MAX_BOARDS = 100;

        /// <summary>
        /// Saved key names; changing them breaks existing files.
        /// </summary>
        private static class SerializerKeys
        {
            public const string ConfiguredDevices = "ConfiguredDevices";
        }

        private static readonly object _instaCalLock = new object();
        private static bool _instaCalIgnored;

        private readonly List<ULDevice> _configuredDevices;
        private ScanManager _scanManager;

        public event EventHandler<DeviceConfigChangedEventArgs> DeviceConfigured = delegate { };

        public event EventHandler<DeviceConfigChangedEventArgs> DeviceUnconfigured = delegate { };

        public ULDeviceManager()
        {
            _configuredDevices = new List<ULDevice>();
        }

        /// <summary>
        /// Restores the configured devices without opening them; they get their board numbers
        /// and are opened again when an acquisition is prepared.
        /// </summary>
        public ULDeviceManager(DeserializationResult properties)
        {
            _configuredDevices = new List<ULDevice>(properties.GetValue<IList<ULDevice>>(SerializerKeys.ConfiguredDevices));
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                {SerializerKeys.ConfiguredDevices, _configuredDevices.ToArray()}
            };
        }

        public IHalDevice[] ConfiguredDevices
        {
            get { return _configuredDevices.Cast<IHalDevice>().ToArray(); }
        }

        /// <summary>
        /// Opens the device under the requested board number, or under the lowest free one when
        /// another configured device already holds it.
        /// </summary>
        /// <exception cref="TooManyBoardsException">Every board number is in use.</exception>
        /// <exception cref="Hal.Exceptions.DeviceNotDetectedException">The driver does not find the device.</exception>
        public IHalDevice ConfigureDevice(int boardNum, IHalDeviceInfo deviceInfo)
        {
            boardNum = GetFreeBoardNum(boardNum);
            IgnoreInstaCal();

            var device = new ULDevice(boardNum, (ULDeviceInfo)deviceInfo, this, false);
            _configuredDevices.Add(device);
            DeviceConfigured(this, new DeviceConfigChangedEventArgs(device));
            return device;
        }

        /// <summary>
        /// Removes and releases a device this manager configured; any other device is ignored.
        /// </summary>
        public void UnconfigureDevice(IHalDevice device)
        {
            var ulDevice = device as ULDevice;
            if (ulDevice != null && _configuredDevices.Remove(ulDevice))
            {
                ulDevice.Dispose();
                DeviceUnconfigured(this, new DeviceConfigChangedEventArgs(ulDevice));
            }
        }

        /// <summary>
        /// Adds a device that was built without the driver (legacy configuration files).
        /// </summary>
        public void AddConfiguredDevice(ULDevice device)
        {
            _configuredDevices.Add(device);
            DeviceConfigured(this, new DeviceConfigChangedEventArgs(device));
        }

        /// <summary>
        /// Lists the devices of the driver's inventory for the requested interfaces; boards on the
        /// network interface come as automatically detected network devices, a simulated board
        /// (product DEMO_BD1) as a simulated device. A request that covers
        /// <see cref="InterfaceType.Software"/> also lists the simulated device, which the driver
        /// creates from its descriptor and never lists.
        /// </summary>
        public IHalDeviceInfo[] GetAvailableDevices(InterfaceType type)
        {
            var devices = new List<IHalDeviceInfo>();
            if ((type & InterfaceType.Software) == InterfaceType.Software)
                devices.Add(new ULSimulatedDeviceInfo(0));

            InterfaceType interfaces = type & InterfaceType.Any;
            if (interfaces == 0)
                return devices.ToArray();

            IgnoreInstaCal();
            foreach (UlApi.DaqDeviceDescriptor descriptor in UlApi.GetDaqDeviceInventory(ULTypeConverter.ConvertToUlDaqDeviceInterface(interfaces)))
            {
                if (descriptor.ProductId == (uint)ProductId.DEMO_BD1)
                    devices.Add(new ULSimulatedDeviceInfo((int)descriptor.NUID));
                else if (descriptor.InterfaceType == (uint)InterfaceType.Ethernet)
                    devices.Add(new ULNetworkDeviceInfo(descriptor.ProductName, descriptor.ProductId, descriptor.UniqueId));
                else
                    devices.Add(new ULPhysicalDeviceInfo(descriptor.ProductName, (InterfaceType)descriptor.InterfaceType, descriptor.ProductId, descriptor.UniqueId));
            }
            return devices.ToArray();
        }

        public bool SupportsDevice(IHalDeviceInfo deviceInfo)
        {
            return deviceInfo is ULDeviceInfo;
        }

        public bool SupportsDevice(IHalDevice device)
        {
            return device is ULDevice;
        }

        /// <summary>
        /// Maps a device type name of an old configuration file to its
        /// product id; an unknown name gives 0.
        /// </summary>
        public uint GetPid(string deviceTypeName)
        {
            ProductId pid;
            if (Enum.TryParse(deviceTypeName.Replace('-', '_').Replace(' ', '_'), true, out pid))
                return (uint)pid;
            return 0;
        }

        public Task PrepAcq(IProgress<ScanProgress> progress, CancellationTokenSource acqCancelToken, Trigger startTrigger, Trigger stopTrigger)
        {
            // The HAL asks every plug-in, also one without configured devices.
            if (_configuredDevices.Count == 0)
            {
                _scanManager = null;
                return Task.FromResult(true);
            }

            _scanManager = new ScanManager(_configuredDevices.ToList());
            return _scanManager.PrepScans(progress, acqCancelToken, startTrigger, stopTrigger);
        }

        public Task StartAcq()
        {
            if (_scanManager == null)
                return Task.FromResult(true);

            return _scanManager.StartScans();
        }

        private int GetFreeBoardNum(int boardNum)
        {
            if (boardNum >= 0 && boardNum < UL_MAX_BOARDS && !_configuredDevices.Any(device => device.BoardNum == boardNum))
                return boardNum;

            for (int candidate = 0; candidate < UL_MAX_BOARDS; candidate++)
            {
                if (!_configuredDevices.Any(device => device.BoardNum == candidate))
                    return candidate;
            }
            throw new TooManyBoardsException();
        }

        /// <summary>
        /// Devices are created by this manager, not read from the driver's own board
        /// configuration, so the driver is told once to ignore it.
        /// </summary>
        private static void IgnoreInstaCal()
        {
            lock (_instaCalLock)
            {
                if (!_instaCalIgnored)
                {
                    UlApi.IgnoreInstaCal();
                    _instaCalIgnored = true;
                }
            }
        }
    }
}
