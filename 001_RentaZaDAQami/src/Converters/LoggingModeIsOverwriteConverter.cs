using System;
using System.Globalization;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts the logging mode to a boolean indicating whether the file creation mode is set to OverwriteTargetFile
    /// </summary>
    public class LoggingModeIsOverwriteConverter : ValueConverterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the LoggingModeIsOverwriteConverter class
        /// </summary>
        public LoggingModeIsOverwriteConverter()
        {
        }

        #endregion


        #region Converter Implementation

        /// <summary>
        /// Converts the logging mode to a boolean indicating whether the file creation mode is set to OverwriteTargetFile
        /// </summary>
        /// <returns>
        /// False if the value is not a DataLoggerMode
        /// True if the logger mode is DataLoggerMode.OverwriteTargetFile
        /// False otherwise
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DataLoggerMode))
            {
                return false; // Don't enable the radio button at all if the property value is a complex value or unset
            }

            // This mirrors the CreateNewFile converter, so the pair of radio buttons always checks
            // exactly one for a valid mode.
            return (DataLoggerMode)value == DataLoggerMode.OverwriteTargetFile;
        }

        /// <summary>
        /// Converts a boolean indicating whether the file creation mode is set to OverwriteTargetFile to the 
        /// DataLoggerMode enumeration value representing the overwrite mode
        /// </summary>
        /// <returns>
        /// DataLoggerMode.OverwriteTargetFile if the value is true
        /// DataLoggerMode.CreateNewFile if the value is false
        /// DataLoggerMode.CreateNewFile if the value is not the expected boolean value
        /// </returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                // A non-bool value falls back to CreateNewFile, the same default the other mode
                // converter uses.
                return DataLoggerMode.CreateNewFile;
            }

            var checkboxValue = (bool)value;
            // Unchecking the overwrite button writes CreateNewFile back, which keeps the two modes
            // exclusive.
            return checkboxValue ? DataLoggerMode.OverwriteTargetFile : DataLoggerMode.CreateNewFile;
        }

        #endregion
    }
}
