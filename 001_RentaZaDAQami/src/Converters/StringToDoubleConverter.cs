/*
 * Turns a bound value into a double by parsing its text, and falls back to 0 when the value is
 * null or cannot be parsed.
 */
using System;

namespace RentaZa.DAQami.Converters
{
    public class StringToDoubleConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType,
                                        object parameter, System.Globalization.CultureInfo culture)
        {
            double result;
            // Parsing uses the current culture; on success the parsed double is returned.
            if (value != null && double.TryParse(value.ToString(), out result))
            {
                return result;
            }
            else
            {
                // Example: "abc", an empty string and null all give 0d, so the target cannot tell
                // a failed parse from a real zero.
                return 0d;
            }
        }

        public override object ConvertBack(object value, Type targetType,
                                            object parameter, System.Globalization.CultureInfo culture)
        {
            // The value goes back to the source unchanged.
            return value;
        }
    }
}
