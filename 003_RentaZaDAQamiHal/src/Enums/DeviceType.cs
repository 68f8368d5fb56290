/*
 * Lists device kinds: physical or simulated; IHalDeviceInfo reports one of them.
 */
namespace RentaZa.DAQami.Hal.Enums
{
    public enum DeviceType
    {
        Physical,
        Simulated,
    }
}
