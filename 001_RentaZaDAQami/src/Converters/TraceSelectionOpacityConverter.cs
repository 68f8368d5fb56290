using System;
using System.Globalization;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Determines if a trace should be shown as the currently selected trace
    /// </summary>
    public class TraceSelectionOpacityConverter : MultiValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Determines if a trace should be shown as the currently selected trace
        /// </summary>
        /// <remarks>
        /// Values[0] - Trace number for current trace being evaluated
        /// Values[1] - Trace number for currently selected trace
        /// </remarks>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Object.Equals compares boxed values, so 3 boxed as int and 3 boxed as long count as
            // different and the trace becomes fully transparent.
            return Equals(values[0], values[1]) ? 1.0 : 0.0;
        }

        #endregion
    }
}
