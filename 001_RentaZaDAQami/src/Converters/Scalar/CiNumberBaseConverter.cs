using System;
using System.Globalization;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Allows the integer format to set the base to HEX or DEC.
    /// </summary>
    public class CiNumberBaseConverter : ValueConverterBase
    {
        /// <summary>
        /// Built once from the localized resources; a language change after the type loads is not
        /// picked up.
        /// </summary>
        private static readonly string HEX_STRING = "(" + LocalizedScalarDisplay.HexadecimalShort + ")";
        private static readonly string DEC_STRING = "(" + LocalizedScalarDisplay.DecimalShort + ")";


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CiNumberBaseConverter"/> class.
        /// </summary>
        public CiNumberBaseConverter()
            : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// true selects the hex label; any other value, including null, selects decimal.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (true.Equals(value))
            {
                return HEX_STRING;
            }

            return DEC_STRING;
        }

        #endregion
    }
}
