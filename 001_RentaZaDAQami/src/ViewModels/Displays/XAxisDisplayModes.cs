namespace RentaZa.DAQami.ViewModels.Displays {
    /// <summary>
    /// AbsoluteTime is measured from the epoch and RelativeTime from the start of acquisition,
    /// while SampleCount is an index with no time attached.
    /// </summary>
    public enum XAxisDisplayModes {
        /// <summary>
        /// Show summary data as time since the epoch
        /// </summary>
        AbsoluteTime,

        /// <summary>
        /// Show summary data as time since the start of acquisition
        /// </summary>
        RelativeTime,

        /// <summary>
        /// Show summary data as an index (sample #)
        /// </summary>
        SampleCount,
    }
}
