using System;
using System.Globalization;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts the logging mode to a boolean indicating whether the file creation mode is set to CreateNewFile
    /// </summary>
    public class LoggingModeIsCreateNewConverter : ValueConverterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the LoggingModeIsCreateNewConverter class
        /// </summary>
        public LoggingModeIsCreateNewConverter()
        {
        }
        #endregion


        #region Converter Implementation

        /// <summary>
        /// Converts the logging mode to a boolean indicating whether the file creation mode is set to CreateNewFile
        /// </summary>
        /// <returns>
        /// False if the value is not a DataLoggerMode
        /// True if the logger mode is DataLoggerMode.CreateNewFile
        /// False otherwise
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DataLoggerMode))
            {
                return false; // Don't enable the radio button at all if the property value is a complex value or unset
            }

            // This and the overwrite converter each report true for one mode, so two radio buttons
            // bound to the same property show exactly one checked.
            return (DataLoggerMode)value == DataLoggerMode.CreateNewFile;
        }

        /// <summary>
        /// Converts a boolean indicating whether the file creation mode is set to CreateNewFile to the DataLoggerMode
        /// enumeration value representing the overwrite mode
        /// </summary>
        /// <returns>
        /// DataLoggerMode.CreateNewFile if the value is true
        /// DataLoggerMode.OverwriteTargetFile if the value is false
        /// DataLoggerMode.CreateNewFile if the value is not the expected boolean value
        /// </returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value writes CreateNewFile back, which makes creating a new file the
            // default mode.
            if (!(value is bool))
            {
                return DataLoggerMode.CreateNewFile;
            }

            var checkboxValue = (bool)value;
            // Unchecking this button writes OverwriteTargetFile, so the two modes stay mutually
            // exclusive even if only one button raises the change.
            return checkboxValue ? DataLoggerMode.CreateNewFile : DataLoggerMode.OverwriteTargetFile;
        }

        #endregion
    }
}
