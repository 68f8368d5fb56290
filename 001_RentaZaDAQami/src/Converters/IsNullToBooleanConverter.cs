using System;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Gives true for null; a parameter whose text is exactly "1" flips the result.
    /// </summary>
    public class IsNullToBooleanConverter : ValueConverterBase
    {
        /// <summary>
        /// Returns whether or not the <paramref name="value"/> is/contains "null". 
        /// </summary>
        /// <param name="parameter">"1" = return the opposite, anything else = return
        /// boolean equivalent of whether the value is null</param>
        public override object Convert(object value, Type targetType, object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // The parameter is compared through ToString, so the int 1 and the string "1" both
            // flip it.
            if (parameter != null && parameter.ToString() == "1")
                return value != null;
            return value == null;
        }
    }
}
