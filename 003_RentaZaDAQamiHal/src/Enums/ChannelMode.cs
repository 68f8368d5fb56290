namespace RentaZa.DAQami.Hal.Enums
{
    /// <summary>
    /// Differential is first, so it is this enum's default value.
    /// </summary>
    public enum ChannelMode
    {
        /// <summary>
        /// Differential voltage input mode
        /// </summary>
        Differential,

        /// <summary>
        /// Single ended voltage input mode
        /// </summary>
        SingleEnded,
    }
}
