using System;
using System.Globalization;
using System.Windows;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Determines the visibility of a time display from the scan status and logging state
    /// </summary>
    public class TimeDisplayStatusVisibilityConverter : MultiValueConverterBase
    {

        #region Converter Implementation

        /// <summary>
        /// Determines the visibility of a time display from the scan status and logging state
        /// </summary>
        /// <remarks>
        /// Values[0] - ScanStatus with the current scan status
        /// Values[1] - Boolean indicating whether or not the scan data is being logged
        /// </remarks>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // This indexes values[1] before checking the length, so the binding must always supply
            // at least two values.
            if (!(values[0] is ScanStatus) || !(values[1] is bool))
            {
                // Hidden keeps the layout space reserved, so the toolbar does not shift while
                // bindings are resolving.
                return Visibility.Hidden;
            }
            var scanStatus = (ScanStatus)values[0];
            var logging = (bool)values[1];
            switch (scanStatus)
            {
                case ScanStatus.StartRequested:
                case ScanStatus.Armed:
                case ScanStatus.Running:
                case ScanStatus.StopRequested:
                    if (logging)
                    {
                        // The parameter selects which of the two time displays this element is;
                        // during an active scan exactly one of "Log" or "Preview" is visible.
                        return "Log".Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
                    }

                    return "Preview".Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
                case ScanStatus.Idle:
                default:
                    return Visibility.Hidden;
            }
        }

        #endregion
    }
}
