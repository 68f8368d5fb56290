namespace RentaZa.DAQami.Converters {
    /// <summary>
    /// The members carry no explicit values, so Small is 0, Medium 1 and Large 2, and reordering
    /// them changes the stored numbers.
    /// </summary>
    public enum IconSize {
        /// <summary>
        /// Small
        /// </summary>
        Small,
        /// <summary>
        /// Medium
        /// </summary>
        Medium,
        /// <summary>
        /// Large
        /// </summary>
        Large,
    }
}
