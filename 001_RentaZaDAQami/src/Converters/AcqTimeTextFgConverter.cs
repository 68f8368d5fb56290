using System;
using System.Globalization;
using System.Windows.Media;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Turns a flag saying whether the acquisition time is over its limit into red or black text.
    /// </summary>
    public class AcqTimeTextFgConverter : ValueConverterBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AcqTimeTextFgConverter"/> class.
        /// </summary>
        public AcqTimeTextFgConverter()
        {

        }

        #endregion

        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //The acq time exceeds the acq scan time limit so change color of text to red
            if (true.Equals(value))
            {
                return Brushes.Red;
            }

            //The acq time is within the acq scan time limit.
            return Brushes.Black;
        }

        #endregion
    }
}
