namespace RentaZa.DAQami.ViewModels {
    /// <summary>
    /// Represents the possible subsystems that can be hardware paced.
    /// </summary>
    public enum HardwarePacedSubsystem
    {
        /// <summary>
        /// The analog subsystem
        /// </summary>
        Analog,

        /// <summary>
        /// The digital subsystem
        /// </summary>
        Digital,

        /// <summary>
        /// The counter subsystem.
        /// </summary>
        Counter,

        /// <summary>
        /// No hardware-paced subsystems in the configuration.
        /// </summary>
        None,
    }
}
