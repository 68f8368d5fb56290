/*
 * Maps a bound value to Collapsed when it equals the converter parameter, and to Visible
 * otherwise.
 */
using System;
using System.Globalization;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    public class InverseIsEqualToVisibilityConverter : ValueConverterBase
    {
        #region Constructors

        public InverseIsEqualToVisibilityConverter()
            : base()
        {
        }

        #endregion

        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                // Without a parameter only a null value collapses.
                return (value == null) ? Visibility.Collapsed : Visibility.Visible;
            }

            // Equals follows the parameter's type, so a string "1" does not match an int 1 and
            // stays Visible.
            return parameter.Equals(value) ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion
    }
}
