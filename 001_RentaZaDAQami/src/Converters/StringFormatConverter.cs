using System;
using System.Globalization;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a number to a friendly string representation
    /// </summary>
    public class StringFormatConverter : MultiValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Provides the string that represents the value passed in
        /// </summary>
        /// <returns>
        /// A string format to be used when formatting the passed in values
        /// </returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The format string comes only from the parameter; without it there is nothing to
            // format, so this fails loudly instead of showing empty text.
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            var format = parameter.ToString();

            // The values array fills the placeholders in order, so "{0} of {1}" uses values[0] and
            // values[1]; a placeholder beyond the array length throws FormatException.
            return string.Format(format, values);
        }

        #endregion
    }
}
