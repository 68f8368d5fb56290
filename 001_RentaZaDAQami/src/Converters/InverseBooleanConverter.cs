/*
 * Negates a bound boolean in both binding directions, so ConvertBack undoes Convert. A null value
 * counts as false and yields true, and any other non-null value must be a bool because it is cast
 * directly.
 */
using System;

namespace RentaZa.DAQami.Converters
{
    public class InverseBooleanConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, 
                                       object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(bool)value)
            {
                return true;
            }
            return false;
        }

        public override object ConvertBack(object value, Type targetType, 
                                            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(bool)value)
            {
                return true;
            }
            return false;
        }

    }
}
