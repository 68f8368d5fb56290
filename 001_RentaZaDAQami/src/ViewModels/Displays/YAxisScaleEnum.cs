namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary>
    /// Fixed uses predefined min and max values, while Auto follows the visible data.
    /// </summary>
    public enum YAxisScaleEnum
    {
        /// <summary>
        /// Y-Axis adjusts to visible data
        /// </summary>
        Auto, 

        /// <summary>
        /// Y-Axis is affixed to predefined max and min values
        /// </summary>
        Fixed  
    }
}
