using System;
using System.Globalization;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Provides custom formatting for the scroll bar lock content
    /// </summary>
    public class ScrollBarLockedContentConverter : ValueConverterBase
    {
        /// <summary>
        /// These are relative pack paths that WPF resolves against the application's resources when
        /// bound to an image source.
        /// </summary>
        private static string _scrollbarLockedUri = "/Images/Icons/scrollbar-locked.png";
        private static string _scrollbarUnlockedUri = "/Images/Icons/scrollbar-unlocked.png";

        /// <summary>
        /// Converts a scrollbar lock status to an image
        /// </summary>
        /// <param name="value">Input value to convert</param>
        /// <param name="targetType">Output value type</param>
        /// <param name="parameter">Converter parameter (not used)</param>
        /// <param name="culture">Culture to use in the converter</param>
        /// <returns>The path of the image for the value</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool values show the locked icon, the same image as a true value.
            if (!(value is bool))
            {
                return _scrollbarLockedUri;
            }

            return (bool)value ? _scrollbarLockedUri : _scrollbarUnlockedUri;
        }
    }
}
