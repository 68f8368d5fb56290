namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// The states advance Idle to StartRequested to Armed to Running to StopRequested and back to
    /// Idle. Running can drop back to Armed to reset counters, and StopRequested ignores every
    /// request. The member summaries give the allowed transitions from each state, so any new state
    /// needs its own rules written the same way. Idle and Armed do not list a stop request among
    /// their transitions.
    /// </summary>
    public enum ScanStatus
    {
        /// <summary>
        /// No scan operation in progress. Subsystems will be idle and closed.
        /// Scan is prepared to accept any call to start scanning
        /// Request Armed: transition to armed
        /// Request Running: Do full start then transition to running
        /// </summary>
        Idle,

        /// <summary>
        /// Request to start scanning hardware made
        /// Initiates full start of scan where configuration is built/validated, buffers are configured, etc
        /// Hold events from firing. DataAvailable won't fire right up until start and hardware is started
        /// Request armed: proceed to Armed
        /// Request stop: proceed to Idle
        /// </summary>
        StartRequested,

        /// <summary>
        /// Hardware initial configuration is done but operations have not yet commenced. 
        /// Scan is in wait mode for final start command to begin 
        /// No data is being acquired and counters are not yet reset
        /// Request Armed: No-op
        /// Request Running: Transition to running
        /// Request stop: Transition to Stop
        /// </summary>
        Armed,

        /// <summary>
        /// Hardware is fully configured and scan operations are in progress.
        /// Request Armed: proceed to Armed (useful to reset counters to 0 if some filenames are date/time linked)
        /// Request Running: no-op
        /// Request stop: proceed to stop
        /// </summary>
        Running,

        /// <summary>
        /// A request to shut down scanning activities has been made. Subsystems are processed for closing.
        /// Request Armed: no-op
        /// Request Running: no-op
        /// Request stop: no-op
        /// </summary>
        StopRequested,
    }
}
