/*
 * Formats a counter reading from a multi-binding of reading, units item and an optional hex flag.
 * Unset or null inputs and NaN or infinite readings give "---". Format, cast and overflow errors
 * give the text of NaN.
 */
using System;
using System.Globalization;
using System.Windows;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.ViewModels.ChannelModels;

namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Converts the underlying value to a string representation.
    /// </summary>
    public class CiValueConverter : MultiValueConverterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CiValueConverter"/> class.
        /// </summary>
        public CiValueConverter()
        {
        }

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return double.NaN.ToString();
            }

            // Either required binding still unset or null shows a placeholder instead of a number.
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null || values[1] == null || values[1] == DependencyProperty.UnsetValue)
            {
                return "---";
            }

            // Ticks and None use whole-number formats; every other unit uses three-decimal
            // formats.
            Units units = ((UnitsItem) values[1]).UnitsType;
            try
            {
                double doubleValue = System.Convert.ToDouble(values[0]);
                if (double.IsNaN(doubleValue) || double.IsInfinity(doubleValue))
                {
                    return "---";
                }

                string formatString;
                if (units == Units.Ticks || units == Units.None)
                {
                    // The hex flag at values[2] is optional; without it the value is shown
                    // in decimal.
                    bool isSixtyFour = values.Length > 2 && true.Equals(values[2]);
                    if (isSixtyFour)
                    {
                        // The reading is cast to UInt32 and shown as eight hex digits, so 255
                        // gives "000000FF".
                        return ((UInt32)doubleValue).ToString("X8");
                    }
                    // Below 1e11 the reading is rounded to a whole number, so 12345.6 gives
                    // "12346".
                    if (doubleValue < 100000000000.0)
                    {
                        formatString = "0";
                    }
                    else
                    {
                        formatString = "000000.0e0";
                    }
                }
                else
                {
                    // Zero returns early, which keeps it out of the scientific branch below.
                    if (doubleValue == 0.0)
                    {
                        return "0";
                    }
                    // Readings below 1, negatives included, use scientific form, so 0.0123 gives
                    // "1.230e-2".
                    if (doubleValue < 1.0)
                    {
                        formatString = "0.000e0";
                    }
                    else if (doubleValue < 1000000.0)
                    {
                        // Readings from 1 up to a million keep three decimals, so 12.5 gives
                        // "12.500".
                        formatString = "0.000";
                    }
                    else
                    {
                        formatString = "000000.0e0";
                    }
                }

                return doubleValue.ToString(formatString);
            }
            catch (Exception ex)
            {
                // Only these three exception types turn into the NaN text; any other exception is
                // rethrown.
                if (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return double.NaN.ToString();
                }
                throw;
            }
        }
    }
}
