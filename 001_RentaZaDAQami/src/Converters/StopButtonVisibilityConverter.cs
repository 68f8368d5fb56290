using System;
using System.Globalization;
using System.Windows;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a scan status value to a visibility indicating whether the stop button should be shown
    /// </summary>
    public class StopButtonVisibilityConverter : ValueConverterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the StopButtonVisibilityConverter class
        /// </summary>
        public StopButtonVisibilityConverter()
        {
        }

        #endregion


        #region Converter Implementation

        /// <summary>
        /// Converts a scan status value to a visibility indicating whether the stop button should be shown
        /// </summary>
        /// <returns>
        /// Collapsed when the status is Idle or StopRequested, since the user should not be able to stop again while a 
        ///   stop is in progress, and should never be able to stop when not actively measuring
        /// Visible when the status is Armed or Running, since that means the user can stop the measurement
        /// Collapsed when the value is not a ScanStatus
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or unset status hides the stop button, the opposite default of the start
            // converter, so at most one of them shows.
            if (!(value is ScanStatus))
            {
                return Visibility.Collapsed;
            }

            var scanStatus = (ScanStatus)value;

            switch (scanStatus)
            {
                case ScanStatus.Idle:
                case ScanStatus.StopRequested:
                    return Visibility.Collapsed;
                case ScanStatus.Armed:
                case ScanStatus.Running:
                    return Visibility.Visible;
                // StartRequested lands here and is hidden, so during a start request neither stop
                // is offered nor is start hidden by this converter.
                default:
                    return Visibility.Collapsed;
            }
        }

        #endregion
    }
}
