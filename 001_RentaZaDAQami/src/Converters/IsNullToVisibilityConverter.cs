using System;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// An empty string counts as null. By default null collapses the element and anything else
    /// shows it.
    /// </summary>
    public class IsNullToVisibilityConverter : ValueConverterBase
    {
        /// <summary>
        /// Returns Visibility.Visible or Visibility.Collapsed corresponding
        /// to the whether or not the value is null.
        /// </summary>
        /// <param name="value">The value to check for nullity.</param>
        /// <param name="parameter">true = visible when null, false = collapsed when null</param>
        public override object Convert(object value, Type targetType, object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // Despite its name this flag flips the result: when true, a null value is shown rather
            // than collapsed.
            bool hideInsteadOfCollapse = false;
            if (parameter != null)
            {
                //Parse parameter string (if given) to bool
                if (parameter is string)
                {
                    if (!bool.TryParse((string)parameter, out hideInsteadOfCollapse))
                    {
                        hideInsteadOfCollapse = false;
                    }
                }
                else
                {
                    // A non-string parameter counts only when it is the boxed bool true.
                    hideInsteadOfCollapse = true.Equals(parameter);
                }
            }

            // Folds an empty string into null, so a blank text shows the same as no value.
            if(value is string && string.IsNullOrEmpty((string)value))
            {
                value = null;
            }

            if (hideInsteadOfCollapse)
            {
                return (value == null) ? Visibility.Visible : Visibility.Collapsed;
            }
            return (value == null) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
