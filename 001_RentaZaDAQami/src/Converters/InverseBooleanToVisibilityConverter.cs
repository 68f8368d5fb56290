using System;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Mirror of BooleanToVisibilityConverter: true collapses the element, false shows it.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : ValueConverterBase
    {
        /// <summary>
        /// Converts a boolean value to Visibility.
        /// </summary>
        /// <param name="value">The Boolean value to convert.</param>
        public override object Convert(object value, Type targetType,
                                        object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                // False is never mapped to Hidden here.
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            }
            // A null or non-bool value gives null, so the target property falls back.
            return null;
        }

        /// <summary>
        /// Converts a Visibility value to a boolean value.
        /// </summary>
        /// <param name="value">The Visibility value to convert.</param>
        public override object ConvertBack(object value, Type targetType,
                                            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                // Hidden and Collapsed both map back to true.
                return !((Visibility)value == Visibility.Visible);
            }
            // A value that is not a Visibility maps back to true.
            return true;
        }

    }
}
