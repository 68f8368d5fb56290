/*
 * Event payload that carries one device reference, set in the constructor and read-only
 * afterwards.
 */
using System;

namespace RentaZa.DAQami.Hal
{
    public class DeviceConfigChangedEventArgs : EventArgs
    {
        public DeviceConfigChangedEventArgs(IHalDevice device)
        {
            Device = device;
        }

        public IHalDevice Device { get; private set; }
    }
}
