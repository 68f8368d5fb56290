/*
 * Plain exception with no board number, members or custom constructors.
 */
using System;

namespace RentaZa.DAQami.Hal.Exceptions
{
    public class NoConfiguredDevicesException : Exception
    {

    }
}
