namespace RentaZa.DAQami.Converters {
    /// <summary>
    /// Midpoint matches banker's rounding, so both 2.5 and 3.5 go to the nearest even value, 2 and
    /// 4.
    /// </summary>
    public enum RoundingMode
    {
        /// <summary>
        /// Rounds to the closest integer. Rounds midpoint values to the nearest even.
        /// </summary>
        Midpoint,

        /// <summary>
        /// Rounds up.
        /// </summary>
        Up,

        /// <summary>
        /// Rounds down.
        /// </summary>
        Down,
    }
}
