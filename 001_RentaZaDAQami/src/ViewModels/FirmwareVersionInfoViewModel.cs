/*
 * Read-only view of a device's firmware version and firmware type, read from the device info once
 * at construction, so later changes to that info are not picked up.
 */
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;

namespace RentaZa.DAQami.ViewModels
{
    public class FirmwareVersionInfoViewModel
    {
        public FirmwareVersionInfoViewModel(Hal.UL.DeviceInfo.FirmwareVersionInfo info)
        {
            _version = info.Version;
            _firmwareType = info.FirmwareType;
        }
        string _version;
        public string Version { get { return _version; } }

        FirmwareType _firmwareType;
        public FirmwareType FirmwareType { get { return _firmwareType; } }
    }
}
