using System;

namespace RentaZa.DAQami.Converters
{
    public class StringToDoubleConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType,
                                        object parameter, System.Globalization.CultureInfo culture)
        {
            double result;
            // Parsing uses the current culture; on success the original value is passed through
            // unchanged, not the parsed double.
            if (value != null && double.TryParse(value.ToString(), out result))
            {
                return value;
            }
            else
            {
                // Text that does not parse is shown as 0.
                return 0d;
            }
        }

        public override object ConvertBack(object value, Type targetType,
                                            object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
