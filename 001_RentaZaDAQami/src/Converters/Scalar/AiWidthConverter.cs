namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Converts the underlying value to a string representation.
    /// </summary>
    public class AiWidthConverter : WidthConverter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AiWidthConverter"/> class.
        /// </summary>
        public AiWidthConverter()
            : base()
        {
        }

        #endregion

        /// <summary>
        /// The widest Analog Input text: a sign and five decimals, which matches the "0.00000"
        /// format.
        /// </summary>
        private const string LARGEST_WIDTH_STRING = "-0.00000";

        protected override string GetLargestWidthString(object[] values)
        {
            return LARGEST_WIDTH_STRING;
        }
    }
}
