using System;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    public class BooleanToVisibilityConverter : ValueConverterBase
    {
        /// <summary>
        /// Converts a boolean value to a Visibility value. It can be used with
        /// boolean backed properties where the control should be visible if 
        /// the property value is true and not visible if the property value is
        /// false. If the parameter property is set to true then the control 
        /// will be Hidden if the property value is false rather than 
        /// Collapsed.
        /// </summary>
        /// <param name="value">The boolean value to convert</param>
        /// <param name="parameter">If bool value, forces hidden for false.
        /// If string, parses string for bool forces hidden for false.</param>
        public override object Convert(object value, Type targetType, object parameter,
                                        System.Globalization.CultureInfo culture)
        {
            // Stays false when the parameter is null, an unparsable string or neither a string nor
            // a bool, so false then collapses the element.
            bool hideInsteadOfCollapse = false;
            if (parameter != null)
            {
                //Parse parameter string (if given) to bool
                if (parameter is string)
                {
                    // A failed TryParse writes false into the flag, so text such as "yes" means
                    // Collapsed.
                    bool.TryParse((string)parameter, out hideInsteadOfCollapse);
                }
                else if (parameter is bool)
                {
                    hideInsteadOfCollapse = (bool)parameter;
                }
            }

            //Convert actual bool value
            if (value is bool)
            {
                if (hideInsteadOfCollapse)
                {
                    // Hidden keeps the element's layout space, Collapsed gives it up.
                    return (bool)value ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    return (bool)value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            // A null or non-bool value gives null rather than a Visibility.
            return null;
        }

        /// <summary>
        /// Converts a visibility value of Visible to True and ingores the rest.
        /// </summary>
        /// <param name="value">The visibilty value to convert.</param>
        public override object ConvertBack(object value, Type targetType, object parameter, 
                                        System.Globalization.CultureInfo culture)
        {
            if(value is Visibility)
            {
                // Hidden and Collapsed both map back to false.
                return (Visibility)value == Visibility.Visible;
            }
            // A value that is not a Visibility maps back to true.
            return true;
        }
    }
}
