using System;

namespace RentaZa.DAQami.Hal.Enums
{
    [Flags]
    public enum InterfaceType : uint
    {
        Usb = 0x1,
        Bluetooth = 0x2,
        Ethernet = 0x4,
        /// <summary>
        /// Any combines Usb, Bluetooth and Ethernet: 0x1 | 0x2 | 0x4 = 0x7.
        /// </summary>
        Any = 0x7,

        ISA = 0x8,          // this is for portio, do not bitcheck
        Software = 0xffffffff,
    }
}
