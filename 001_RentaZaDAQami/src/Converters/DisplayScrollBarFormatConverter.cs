using System;
using System.Linq;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Provides custom formatting for the display scroll bar thumb
    /// </summary>
    public class DisplayScrollBarFormatConverter : MultiValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Formats the left edge of the display using the supplied x-axis formatter
        /// </summary>
        /// <remarks>
        /// Values[0] - Value of the left edge of the display
        /// Values[1] - Func&lt;decimal, string&gt; used to format the x-axis value
        /// </remarks>
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Verify that none of the values is DependencyProperty.UnsetValue
            if (values.Any(e => e == DependencyProperty.UnsetValue))
            {
                // Bindings that have not resolved yet give UnsetValue, so the thumb shows zero
                // until both inputs are available.
                return "0"; // If any of the values is DependencyProperty.UnsetValue, the displayed value is zero
            }

            // Fewer than two input values were given, so just format the first one, if any
            if (values.Length < 2)
            {
                // An empty values array yields null, and a single value is shown unformatted
                // because there is no formatter to apply.
                return values.Length <= 0 ? null : (values[0].ToString());
            }

            // Any failure in the conversion or the cast falls through to the catch, so a
            // non-numeric edge or a missing formatter still shows the raw left-edge text instead
            // of throwing during layout.
            try
            {
                decimal leftEdge = System.Convert.ToDecimal(values[0]);
                // Values[1] must be a Func<decimal, string>; a different delegate type or a null
                // value ends in the catch below.
                var xAxisFormatter = ((Func<decimal, string>)values[1]);

                // Get the formatted string
                var formattedValue = xAxisFormatter.Invoke(leftEdge);
                return formattedValue;
            }
            catch (Exception)
            {
                return values[0].ToString();
            }
        }

        #endregion
    }
}
