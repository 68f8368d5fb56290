using System;
using System.Globalization;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a numeric value to a visibility, hiding the element when the value exceeds the parameter
    /// </summary>
    public class InverseCountToVisibilityConverter : ValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Compares the value with the boundary given as the parameter (zero if none is given)
        /// </summary>
        /// <returns>
        /// Collapsed when the value is greater than the boundary, Visible otherwise.
        /// DependencyProperty.UnsetValue when the value is not convertible.
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is not IConvertible, so a null count leaves the property unset instead of
            // counting as zero.
            if (value is IConvertible)
            {
                double boundary;

                if (parameter is IConvertible)
                {
                    // A string parameter from XAML such as "2" is parsed here; a non-numeric
                    // string throws rather than falling back to zero.
                    boundary = System.Convert.ToDouble(parameter);
                }
                else
                {
                    boundary = 0;
                }

                // The comparison is strict, so a value equal to the boundary stays visible; with
                // no parameter, a count of 0 is visible and 1 is collapsed.
                return (System.Convert.ToDouble(value) > boundary) ? Visibility.Collapsed : Visibility.Visible;
            }

            // If we don't know how to convert the value, leave the property unset
            return DependencyProperty.UnsetValue;


        }

        #endregion
    }
}
