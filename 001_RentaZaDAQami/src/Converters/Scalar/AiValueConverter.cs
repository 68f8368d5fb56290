using System;
using System.Globalization;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.ViewModels.ChannelModels;

namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Converts the underlying value to a string representation.
    /// </summary>
    public class AiValueConverter : MultiValueConverterBase
    {
        /// <summary>
        /// The maximum value that a numeric entry can display
        /// </summary>
        private const double MAX_DISPLAYED_AI_VALUE = 999999;

        /// <summary>
        /// Values with a magnitude at or below this are shown as zero, which hides noise such as
        /// -0.000001 that would otherwise print as "-0.00000".
        /// </summary>
        private const double MIN_DISPLAYED_AI_VALUE = 0.00001;

        public AiValueConverter()
        {
        }

        /// <summary>
        /// Expects the values in the order: reading, Range, UnitsItem, MeasurementType. A reading with
        /// a range (a voltage reading) takes its decimals from the range and units; counter readings
        /// and readings without a range (temperature) show two decimals. Bad input returns the text
        /// form of NaN; a NaN reading returns "---".
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 4 || !(values[3] is MeasurementType))
            {
                return double.NaN.ToString();
            }

            MeasurementType measurementType = (MeasurementType) values[3];
            bool isCounter = (measurementType == MeasurementType.Counter);

            string formatString;
            try
            {
                double doubleValue = System.Convert.ToDouble(values[0]);
                if (double.IsNaN(doubleValue))
                {
                    return "---";
                }

                Range range = values[1] as Range;
                if (!isCounter && range != null)
                {
                    if (!(values[2] is UnitsItem))
                    {
                        return double.NaN.ToString();
                    }
                    UnitsItem units = (UnitsItem) values[2];

                    formatString = GetFormatString(range, units.Slope, units.Intercept);
                }
                else
                {
                    formatString = "###0.00";
                }

                double abs = Math.Abs(doubleValue);
                if (abs <= MIN_DISPLAYED_AI_VALUE)
                {
                    return 0.ToString(formatString);
                }
                // Values larger than six digits would no longer fit the display width, so they are
                // shown as over-range.
                if (abs > MAX_DISPLAYED_AI_VALUE)
                {
                    return "OVR";
                }

                return doubleValue.ToString(formatString);
            }
            catch (Exception ex)
            {
                // Only conversion failures become NaN text; any other exception is passed on.
                if (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return double.NaN.ToString();
                }
                throw;
            }
        }

        /// <summary>
        /// Gets the format string provided the range, scale and offset.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        private string GetFormatString(Range range, double scale, double offset)
        {
            // The scaled range decides how many decimals are shown. For example, a range of -10 to
            // 10 with a slope of 2 gives 20, which falls below 100, so "#0.0000" is used.
            double transformedMax = range.Max * scale + offset;
            double transformedMin = range.Min * scale + offset;

            double absMax = Math.Abs(transformedMax);
            double absMin = Math.Abs(transformedMin);
            double largestAbsValue = Math.Max(absMax, absMin);

            if (largestAbsValue < 10.0)
            {
                return "0.00000";
            }
            if (largestAbsValue < 100.0)
            {
                return "#0.0000";
            }
            if (largestAbsValue < 1000.0)
            {
                return "##0.000";
            }
            if (largestAbsValue < 10000.0)
            {
                return "###0.00";
            }
            if (largestAbsValue < 100000.0)
            {
                return "####0.0";
            }
            return "#####0";
        }
    }
}
