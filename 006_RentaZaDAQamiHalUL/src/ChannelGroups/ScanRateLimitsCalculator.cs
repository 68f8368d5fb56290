using System;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    /// <summary>
    /// Base class for objects that calculate scan rate limits.
    /// </summary>
    public abstract class ScanRateLimitsCalculator
    {
        /// <summary>
        /// Raised whenever the scan rate limits are updated.
        /// </summary>
        public event EventHandler<EventArgs> LimitsChanged = delegate { };


        /// <summary>
        /// Updates the limits for the channel group.
        /// </summary>
        /// <param name="minRate">The minimum scan rate.</param>
        /// <param name="maxRate">The maximum scan rate.</param>
        /// <param name="minSWPacedRate">The minimum software paced scan rate.</param>
        /// <param name="maxSWPacedRate">The maximum software paced scan rate.</param>
        /// <param name="minHWPacedRate">The minimum hardware paced scan rate.</param>
        /// <param name="maxHWPacedRate">The maximum hardware paced scan rate.</param>
        protected void UpdateLimits(double minRate, double maxRate, double minSWPacedRate, double maxSWPacedRate,
            double minHWPacedRate, double maxHWPacedRate)
        {
            MinScanRate = minRate;
            MaxScanRate = maxRate;
            MinSWPacedScanRate = minSWPacedRate;
            MaxSWPacedScanRate = maxSWPacedRate;
            MinHWPacedScanRate = minHWPacedRate;
            MaxHWPacedScanRate = maxHWPacedRate;
            // Listeners run after all six properties are assigned, so a handler reading any limit
            // sees the complete new set. The event starts with an empty delegate, so raising it
            // with no subscribers is allowed.
            LimitsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// All six limits are zero until the first UpdateLimits call and change only through it.
        /// </summary>
        public double MinScanRate { get; private set; }

        public double MaxScanRate { get; private set; }

        public double MinSWPacedScanRate { get; private set; }

        public double MaxSWPacedScanRate { get; private set; }

        public double MinHWPacedScanRate { get; private set; }

        public double MaxHWPacedScanRate { get; private set; }
    }
}
