namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Converts the underlying value to a string representation.
    /// </summary>
    public class CiWidthConverter : WidthConverter
    {
        /// <summary>
        /// Eight characters for the eight-digit hex output. The same index-2 flag as in
        /// CiValueConverter chooses the width.
        /// </summary>
        private const string LARGEST_WIDTH_STRING_HEX = "DDDDDDDD";
        private const string LARGEST_WIDTH_STRING_DEC = "0000000000";
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CiWidthConverter"/> class.
        /// </summary>
        public CiWidthConverter()
            : base()
        {
        }

        #endregion

        #region Methods

        protected override string GetLargestWidthString(object[] values)
        {
            // Reads values[2] with no length check, so the binding must supply at least three
            // values.
            bool isSixtyFour = true.Equals(values[2]);
            if (isSixtyFour)
            {
                return LARGEST_WIDTH_STRING_HEX;
            }
            return LARGEST_WIDTH_STRING_DEC;
        }

        #endregion
    }
}
