/*
 * Supplies the widest sample text for a digital port value, so the base width converter can size
 * the field. The sample depends on the channel count and on decimal or hexadecimal mode. Samples
 * are built once per channel count and kept in static dictionaries shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel.ScalarDigitalPortModel;

namespace RentaZa.DAQami.Converters.Scalar
{
    public class DiPortWidthConverter : WidthConverter
    {
        /// <summary>
        /// One cache per number base, keyed by channel count. They are plain dictionaries with no
        /// locking.
        /// </summary>
        private static readonly Dictionary<int, string> _decimalWidthStrings = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> _hexWidthStrings = new Dictionary<int, string>();

        protected override string GetLargestWidthString(object[] values)
        {
            // Needs at least four values. It reads the channel count from index 2 and the mode
            // from index 3; indexes 0 and 1 are not read here.
            if (values.Length < 4)
            {
                return string.Empty;
            }

            var channelCount = (int)values[2];
            var displayType = (DiPortDisplayType)values[3];
            return GetWidthString(channelCount, displayType);
        }

        private string GetWidthString(int channelCount, DiPortDisplayType displayType)
        {
            string widthString;
            switch (displayType)
            {
                case DiPortDisplayType.Decimal:
                    if (!_decimalWidthStrings.TryGetValue(channelCount, out widthString))
                    {
                        widthString = CreateWidthString(channelCount, false);
                        _decimalWidthStrings.Add(channelCount, widthString);
                    }
                    break;
                case DiPortDisplayType.Hexadecimal:
                    if (!_hexWidthStrings.TryGetValue(channelCount, out widthString))
                    {
                        widthString = CreateWidthString(channelCount, true);
                        _hexWidthStrings.Add(channelCount, widthString);
                    }
                    break;
                // LED and any other mode get no width sample and are not cached.
                default:
                    return string.Empty;
            }

            return widthString;
        }

        private static string CreateWidthString(int channelCount, bool isHex)
        {
            // Counts the digits of the largest port value. For example, 8 channels give 255:
            // ceiling(log10 255) = 3 gives "000", and ceiling(log16 255) = 2 gives "DD".
            var maxValue = Math.Pow(2, channelCount) - 1;
            char character;
            int count;
            if (isHex)
            {
                // Hex samples repeat 'D' and decimal samples repeat '0', so the measured width
                // follows those glyphs.
                character = 'D';
                count = (int)Math.Ceiling(Math.Log(maxValue, 16));
            }
            else
            {
                character = '0';
                count = (int)Math.Ceiling(Math.Log10(maxValue));
            }

            var widthString = new System.Text.StringBuilder(count);
            for (var index = 0; index < count; index++)
            {
                widthString.Append(character);
            }

            return widthString.ToString();
        }
    }
}
