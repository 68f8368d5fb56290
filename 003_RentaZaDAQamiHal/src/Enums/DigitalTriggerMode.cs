namespace RentaZa.DAQami.Hal.Enums
{
    /// <summary>
    /// PositiveEdge is first, so it is a new DigitalTrigger's mode. It is also the fallback when a
    /// device lists no supported digital modes. New members belong at the end so that default stays
    /// the same.
    /// </summary>
    public enum DigitalTriggerMode
    {
        /// <summary>
        /// Start the acquisition on a positive edge of the digital external trigger
        /// </summary>
        PositiveEdge,
        
        /// <summary>
        /// Start the acquisition on a negative edge of the digital external trigger
        /// </summary>
        NegativeEdge,
        
        /// <summary>
        /// Start the acquisition when the external digital trigger is high
        /// </summary>
        High,
        
        /// <summary>
        /// Start the acquisition when the external digital trigger is low
        /// </summary>
        Low,

        /// <summary>
        /// Gate the acquisition when the external digital trigger is high
        /// </summary>
        GateHigh,

        /// <summary>
        /// Gate the acquisition when the external digital trigger is low
        /// </summary>
        GateLow,

        /// <summary>
        /// Start the acquisition when the value on the analog output group port
        /// is equal to the digital pattern specified
        /// </summary>
        PatternEquals,

        /// <summary>
        /// Start the acquisition when the value on the analog output group port
        /// is not equal to the digital pattern specified
        /// </summary>
        PatternNotEquals,

        /// <summary>
        /// Start the acquisition when the value on the analog output group port
        /// is above the digital pattern specified
        /// </summary>
        PatternAbove,

        /// <summary>
        /// Start the acquisition when the value on the analog output group port
        /// is below the digital pattern specified
        /// </summary>
        PatternBelow
    }
}
