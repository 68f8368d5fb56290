/*
 * Event payload that carries one boolean: the value an active flag changed to.
 */
using System;

namespace RentaZa.DAQami.Hal.Channels
{
    public class IsActiveChangedEventArgs : EventArgs
    {
        public IsActiveChangedEventArgs(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; private set; }
    }
}
