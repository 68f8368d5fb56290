/*
 * Carries one acquisition state change as event data: the old and new ScanStatus plus an error
 * flag, all set in the constructor and not settable from outside the class.
 */
using System;

namespace RentaZa.DAQami.Service
{
    public class AcquisitionStateChangedEventArgs : EventArgs
    {
        public AcquisitionStateChangedEventArgs(ScanStatus oldState, ScanStatus newState, Boolean error)
        {
            this.OldState = oldState;
            this.NewState = newState;

            this.Error = error;
        }

        public Boolean Error { get; private set; }

        public ScanStatus NewState { get; private set; }

        public ScanStatus OldState { get; private set; }
    }
}
