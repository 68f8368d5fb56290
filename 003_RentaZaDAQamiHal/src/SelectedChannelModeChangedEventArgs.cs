/*
 * Event payload carrying only the new ChannelMode value, with no record of the mode it replaced.
 */
using System;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal
{
    public class SelectedChannelModeChangedEventArgs : EventArgs
    {
        public SelectedChannelModeChangedEventArgs(ChannelMode newMode)
        {
            NewMode = newMode;
        }

        public ChannelMode NewMode { get; private set; }
    }
}
