using System;

namespace RentaZa.DAQami.ViewModels.Displays.Zoom
{
    /// <summary>
    /// Represents the zoom event data.
    /// </summary>
    public class ZoomEventArgs  : EventArgs
    {
        /// <summary>
        /// Constructs an instance of the <see cref="ZoomEventArgs"/> class.
        /// </summary>
        public ZoomEventArgs(double previousZoomLevel)
        {
            // Holds the level from before the change, so handlers can compare it with the current
            // one. The private setter keeps it fixed after construction.
            OldZoomLevel = previousZoomLevel;
        }

        /// <summary>
        /// Gets the old zoom level.
        /// </summary>
        public double OldZoomLevel { get; private set; }
    }

}
