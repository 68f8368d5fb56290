/*
 * Measures how wide a string would render in a TextBlock's font family, style, weight and stretch,
 * at an explicitly given font size.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RentaZa.DAQami.Converters.Scalar
{
    internal static class ScalarConverterUtils
    {
        public static double GetWidth(TextBlock textBlock, double fontSize, string textToFormat, CultureInfo culture)
        {
            // Text is shaped with the current UI culture, left to right. The brush colour does not
            // affect the measured Width.
            var formatted = new FormattedText(textToFormat, CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight,
                textBlock.FontStretch), fontSize, Brushes.Black);
            return formatted.Width;
        }
    }
}
