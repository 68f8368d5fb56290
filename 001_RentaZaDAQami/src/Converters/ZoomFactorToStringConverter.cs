using System;
using System.Globalization;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a double precision number to a string.
    /// </summary>
    public class ZoomFactorToStringConverter : ValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Converts a double precision number to a string.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This uses the current thread culture, not the culture argument, so the decimal
            // separator follows the thread; e.g. 2.5 gives "2.5 X".
            return string.Format("{0} X", value);
        }

        #endregion
    }
}
