using System;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Shows the element only when the bound value equals the parameter.
    /// </summary>
    public class IsEqualToVisibilityConverter : ValueConverterBase
    {
        /// <summary>
        /// Converts a value to a Visibility value (true = Visible, false = Collapsed).
        /// </summary>
        /// <param name="value">The value to compare to the parameter.</param>
        /// <param name="parameter">The comparison value. If null, then visibility is
        /// determined by whether or not the <paramref name="value"/> is null.</param>
        /// <see cref="IsNullToVisibilityConverter"/>
        public override object Convert(object value, Type targetType, object parameter,
                                        System.Globalization.CultureInfo culture)
        {
            // With no parameter this works like a null check: Visible when the value is null.
            if (parameter == null)
                return (value == null) ? Visibility.Visible : Visibility.Collapsed;
            // Uses the parameter's Equals, so a string parameter such as "2" does not match an int
            // value 2.
            return parameter.Equals(value) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
