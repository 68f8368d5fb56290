/*
 * Event data with one flag, set at construction, telling handlers whether the available data range
 * was cleared.
 */
using System;

namespace RentaZa.DAQami.ViewModels.ChannelModels.Data
{
    public class AvailableDataRangeChangedEventArgs : EventArgs
    {
        public AvailableDataRangeChangedEventArgs(bool cleared) {
            this.Cleared = cleared;
        }

        public bool Cleared { get; private set; }
    }
}
