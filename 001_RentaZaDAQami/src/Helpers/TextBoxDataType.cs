namespace RentaZa.DAQami.Helpers {
    /// <summary>
    /// Each signed member is followed by its unsigned form, and the summaries show a sample of the
    /// accepted input, such as 123.456e7 for scientific notation.
    /// </summary>
    public enum TextBoxDataType {
        /// <summary>
        /// 123.456
        /// </summary>
        Decimal,

        /// <summary>
        /// 123.456
        /// </summary>
        UnsignedDecimal,

        /// <summary>
        /// 123
        /// </summary>
        Integer,

        /// <summary>
        /// 123
        /// </summary>
        UnsignedInteger,

        /// <summary>
        /// 123.456e7
        /// </summary>
        ScientificNotation,

        /// <summary>
        /// 123.456e7
        /// </summary>
        UnsignedScientificNotation,
    }
}
