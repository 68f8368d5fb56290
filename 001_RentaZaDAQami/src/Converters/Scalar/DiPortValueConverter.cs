/*
 * Formats a digital port reading as text from three bound values, in order: the reading, the
 * display mode and the port's channel count. Decimal shows the number as is. Hexadecimal is
 * zero-padded to the digit count that the channel count needs. A reading that is not finite, or a
 * mode that is not numeric, shows "---".
 */
using System;
using System.Linq;
using System.Windows;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel.ScalarDigitalPortModel;

namespace RentaZa.DAQami.Converters.Scalar
{
    public class DiPortValueConverter : MultiValueConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With too few bindings this returns the current culture's NaN text instead of
            // indexing past the array.
            if (values.Length < 3)
            {
                return double.NaN.ToString();
            }

            // A source that has not resolved yet gives UnsetValue; returning it defers the text
            // until the binding has real values.
            if (values.Take(3).Any(v => v == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            // These unboxing casts throw if the bindings deliver other types, so the sources must
            // be a double, the enum and an int.
            var value = (double)values[0];
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "---";
            }
 
            var displayType = (DiPortDisplayType)values[1];
            var channelCount = (int)values[2];
            string hexFormatString;
            switch (displayType)
            {
                case DiPortDisplayType.Decimal:
                    // Decimal uses default double formatting, so a fractional reading keeps its
                    // fraction.
                    return value.ToString();
                case DiPortDisplayType.Hexadecimal:
                    hexFormatString = CreateHexFormatString(channelCount);
                    // The cast to uint drops any fraction before hex formatting.
                    return ((uint)value).ToString(hexFormatString);
                default:
                    return "---";
            }
        }

        /// <summary>
        /// For example, 8 channels give a maximum of 255; log16(255) ≈ 1.998, whose ceiling is 2,
        /// so the format is "X2" and 10 prints as "0A".
        /// </summary>
        private static string CreateHexFormatString(int channelCount)
        {
            var maxValue = Math.Pow(2, channelCount) - 1;
            var count = (int)Math.Ceiling(Math.Log(maxValue, 16));
            return "X" + count;
        }
    }
}
