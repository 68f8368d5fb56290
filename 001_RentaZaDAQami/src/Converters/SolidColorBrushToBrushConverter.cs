using System;
using System.Globalization;
using System.Windows.Media;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a solid color brush to a brush
    /// </summary>
    public class SolidColorBrushToBrushConverter : ValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Converts a solid color brush to a brush
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Other brush types such as gradients are turned into null, which clears the target
            // brush rather than passing them through.
            if (value is SolidColorBrush)
            {
                return (Brush)value;
            }

            return null;
        }

        #endregion
    }
}
