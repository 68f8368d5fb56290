/*
 * Event payload holding the output signals from before and after a change; the constructor does no
 * checks, so either may be null.
 */
using System;

namespace RentaZa.DAQami.Hal.Channels
{
    public class SelectedSignalChangedEventArgs : EventArgs
    {
        public SelectedSignalChangedEventArgs(IOutputSignal oldSignal, IOutputSignal newSignal)
        {
            OldSignal = oldSignal;
            NewSignal = newSignal;
        }

        public IOutputSignal OldSignal { get; private set; }
        public IOutputSignal NewSignal { get; private set; }
    }
}
