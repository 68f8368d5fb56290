namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary>
    /// Enumeration of display types
    /// </summary>
    public enum DisplayTypeEnum
    {
        /// <summary>
        /// Scalar displays
        /// </summary>
        Scalar = 1,

        /// <summary>
        /// Strip charts
        /// </summary>
        Strip = 2,

        /// <summary>
        /// Block charts
        /// </summary>
        Block = 3,

        /// <summary>
        /// Output displays
        /// </summary>
        Output = 4
    }
}
