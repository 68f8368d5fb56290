namespace RentaZa.DAQami.Hal.Enums
{
    /// <summary>
    /// Tells which processor or the FPGA a firmware version entry belongs to.
    /// </summary>
    public enum FirmwareType
    {
        /// <summary>
        /// Main processor firmware
        /// </summary>
        Main,

        /// <summary>
        /// Isolated processor firmware
        /// </summary>
        Isolated,

        /// <summary>
        /// Radio processor firmware
        /// </summary>
        Radio,

        /// <summary>
        /// FPGA firmware
        /// </summary>
        FPGA
    }
}
