/*
 * Event payload with no data at all; the raised event itself is the message.
 */
using System;

namespace RentaZa.DAQami.Hal.Channels
{
    public class SignalPropertyChangedEventArgs : EventArgs
    {
        public SignalPropertyChangedEventArgs()
        {

        }
    }
}
