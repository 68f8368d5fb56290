using System;
using System.Globalization;
using System.Windows;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a scan status value to a visibility indicating whether the start button should be shown
    /// </summary>
    public class StartButtonVisibilityConverter : ValueConverterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the StartButtonVisibilityConverter class
        /// </summary>
        public StartButtonVisibilityConverter()
        {
        }

        #endregion


        #region Converter Implementation

        /// <summary>
        /// Converts a scan status value to a visibility indicating whether the start button should be shown
        /// </summary>
        /// <returns>
        /// Visible when the status is Idle or StopRequested, since the user must be able to start these scans again
        /// Collapsed when the status is Armed or Running, since the user must not be able to start scans that are 
        ///   running or about to run
        /// Visible otherwise, and when the value is not a ScanStatus
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or unset status keeps the start button visible so the user is never left
            // without a way to begin a scan.
            if (!(value is ScanStatus))
            {
                return Visibility.Visible;
            }

            var scanStatus = (ScanStatus)value;

            switch (scanStatus)
            {
                // StopRequested shows start while stop is already hidden, so once a stop is
                // requested neither button is offered twice.
                case ScanStatus.Idle:
                case ScanStatus.StopRequested:
                    return Visibility.Visible;
                case ScanStatus.Armed:
                case ScanStatus.Running:
                    return Visibility.Collapsed;
                // StartRequested and any other status fall here and show the button, unlike the
                // stop converter, which hides it for them.
                default:
                    return Visibility.Visible;
            }
        }

        #endregion
    }
}
