namespace RentaZa.DAQami.Hal.Enums
{
    /// <summary>
    /// Input is first, so an unset direction means input.
    /// </summary>
    public enum IODirection
    {
        /// <summary>
        /// Set the port to input
        /// </summary>
        Input,
        
        /// <summary>
        /// Set the port to output
        /// </summary>
        Output
    }
}
