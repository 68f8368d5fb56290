namespace RentaZa.DAQami.Hal.Enums
{
    /// <summary>
    /// GateNegHys is first, so a new AnalogTrigger starts with it, and AnalogTrigger falls back to
    /// it when a device lists no modes. New members belong at the end so that default stays the
    /// same.
    /// </summary>
    public enum AnalogTriggerMode
    {
        /// <summary>
        /// Gate until the analog input signal crosses Level1 in a negative direction
        /// </summary>
        GateNegHys,

        /// <summary>
        /// Gate while the analog input signal crosses Level1 in a positive direction
        /// </summary>
        GatePosHys,

        /// <summary>
        /// Gate while the analog input signal is above Level1
        /// </summary>
        GateAbove,

        /// <summary>
        /// Gate while the analog input signal is below Level1
        /// </summary>
        GateBelow,

        /// <summary>
        /// Gate while Level1 &lt; analog input signal &lt; Level2
        /// </summary>
        GateInWindow,

        /// <summary>
        /// Gate while Level1 &gt; analog input signal &gt; Level2
        /// </summary>
        GateOutWindow,

        /// <summary>
        /// Trigger when the analog input signal goes above Level1
        /// </summary>
        TrigAbove,

        /// <summary>
        /// Trigger when the analog input signal goes below Level1
        /// </summary>
        TrigBelow,

        /// <summary>
        /// Trigger when the analog input signal rises above Level1
        /// </summary>
        TrigRising,

        /// <summary>
        /// Trigger when the analog input signal falls below Level1
        /// </summary>
        TrigFalling,
    }
}
