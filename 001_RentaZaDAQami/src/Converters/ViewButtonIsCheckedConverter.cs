using System;
using System.Globalization;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts the state of the view to whether the user should see a checkmark next to the view
    /// </summary>
    public class ViewButtonIsCheckedConverter : MultiValueConverterBase
    {
        /// <summary>
        /// Converts the state of the view to whether the user should see a checkmark next to the view
        /// </summary>
        /// <remarks>
        /// Values[0] - ScanStatus with the current scan status
        /// Values[1] - Boolean indicating whether or not the scan data is being logged
        /// </remarks>
        /// <returns>
        /// True if the scan is active and the data is not being logged to a file
        /// False if the scan is inactive
        /// False if the scan is active and the data is being logged to a file
        /// False if the value is not in the expected state
        /// </returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset or null binding value returns false as documented.
            if (!(values[0] is ScanStatus scanStatus) || !(values[1] is bool logging))
                return false;

            switch (scanStatus)
            {
                case ScanStatus.StartRequested:
                case ScanStatus.Armed:
                case ScanStatus.Running:
                    // The preview view is checked only while a scan is starting or active and the
                    // data is not being logged.
                    return !logging;
                case ScanStatus.Idle:
                case ScanStatus.StopRequested:
                default:
                    return false;
            }
        }
    }
}
