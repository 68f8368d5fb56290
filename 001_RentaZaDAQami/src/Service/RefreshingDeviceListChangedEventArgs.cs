/*
 * Event data carrying one read-only flag, fixed at construction, that tells handlers whether a
 * device-list refresh is under way.
 */
using System;

namespace RentaZa.DAQami.Service
{
    public class RefreshingDeviceListChangedEventArgs : EventArgs
    {
        private bool _isRefreshing;

        public RefreshingDeviceListChangedEventArgs(bool isRefreshing)
        {
            _isRefreshing = isRefreshing;
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
        }
    }
}
