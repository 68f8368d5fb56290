using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// A width converter which supplies the width of a TextBlock provided the string to evaluate and the TextBlock.
    /// </summary>
    public abstract class WidthConverter : MultiValueConverterBase
    {
        /// <summary>
        /// Gets the largest width string.  This string dictates the minimum width of the text control. 
        /// It's used for how "wide" we need to make the textblock before we can no longer resize it with code.
        /// </summary>
        /// <param name="values">The values to be converted.</param>
        /// <returns>Return the string that depicts the minimum width of the text control.</returns>
        protected abstract string GetLargestWidthString(object[] values);

        /// <summary>
        /// Returns the width of the text block. The values are the text block, then its current
        /// width, then whatever the subclass reads. Invalid input falls back to 200.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //
            // If any of the values are DependencyProperty.UnsetValue, return DependencyProperty.UnsetValue to allow this converter 
            // to be reevaluated later
            //
            if (values.Any(value => value == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            //
            // Ensure the minimum width of the text block is always greater than 0
            //
            if (values.Length < 2 || !(values[0] is TextBlock))
            {
                return 200d;
            }
            TextBlock textBlock = (TextBlock) values[0];

            double width;
            try
            {
                // Only InvalidCastException is caught; a width of null converts to 0, and a
                // non-numeric string throws FormatException.
                width = System.Convert.ToDouble(values[1]);
            }
            catch (InvalidCastException)
            {
                return 200d;
            }

            var maxWidthString = GetLargestWidthString(values);

            //
            // Measure the length of the text if it doesn't use the widest width possible
            // If it does use the widest width possible then return the widest width possible
            //
            double textWidth = ScalarConverterUtils.GetWidth(textBlock, width, maxWidthString, culture);
            return textWidth;
        }
    }
}
