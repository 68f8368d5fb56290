// Part of the stand-in for National Instruments Measurement Studio's precise time types:
// arithmetic and formatting helpers shared by PrecisionDateTime and PrecisionTimeSpan.
using System;
using System.Globalization;
using System.Text;

namespace NationalInstruments
{
    internal static class TimeParts
    {
        /// <summary>
        /// Moves whole seconds out of <paramref name="fraction"/> so it ends up from 0 (inclusive)
        /// to 1 (exclusive).
        /// </summary>
        public static void Normalize(ref long wholeSeconds, ref double fraction)
        {
            if (fraction >= 1d || fraction < 0d)
            {
                double carry = Math.Floor(fraction);
                wholeSeconds += (long)carry;
                fraction -= carry;
                if (fraction >= 1d)
                {
                    // Rounding of the subtraction can leave exactly 1.
                    wholeSeconds += 1;
                    fraction = 0d;
                }
            }
        }

        /// <summary>
        /// Returns a custom date/time or time-span format in which each run of "f" or "F" (outside
        /// "\x" escapes and quoted text) is replaced by the escaped digits of
        /// <paramref name="fraction"/>, so the base type formats only whole seconds.
        /// </summary>
        public static string ReplaceFractionSpecifiers(string format, double fraction)
        {
            StringBuilder result = new StringBuilder(format.Length + 16);
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if (c == '\\' && i + 1 < format.Length)
                {
                    result.Append(c).Append(format[i + 1]);
                    i += 2;
                }
                else if (c == '\'' || c == '"')
                {
                    int end = format.IndexOf(c, i + 1);
                    if (end < 0)
                        end = format.Length - 1;
                    result.Append(format, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '%' && i + 1 < format.Length && (format[i + 1] == 'f' || format[i + 1] == 'F'))
                {
                    // "%f" is a one-letter custom format; the "%" is not needed once the digits
                    // are literals.
                    i++;
                }
                else if (c == 'f' || c == 'F')
                {
                    int count = 1;
                    while (i + count < format.Length && format[i + count] == c)
                        count++;

                    string digits = FractionDigits(fraction, count);
                    if (c == 'F')
                    {
                        digits = digits.TrimEnd('0');
                        if (digits.Length == 0)
                            RemoveTrailingDecimalPoint(result);
                    }
                    foreach (char digit in digits)
                        result.Append('\\').Append(digit);
                    i += count;
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            return result.ToString();
        }

        /// <summary>The first <paramref name="count"/> digits of the fraction, truncated.</summary>
        private static string FractionDigits(double fraction, int count)
        {
            // decimal keeps 15 significant digits, so 0.123 gives 123 and not 122.999...
            int significant = Math.Min(count, 15);
            decimal scaled = decimal.Truncate((decimal)fraction * Pow10(significant));
            string digits = scaled.ToString(CultureInfo.InvariantCulture).PadLeft(significant, '0');
            if (digits.Length > significant)
                digits = new string('9', significant);
            return digits.PadRight(count, '0');
        }

        private static decimal Pow10(int exponent)
        {
            decimal result = 1m;
            for (int i = 0; i < exponent; i++)
                result *= 10m;
            return result;
        }

        private static void RemoveTrailingDecimalPoint(StringBuilder result)
        {
            int length = result.Length;
            if (length >= 2 && result[length - 1] == '.' && result[length - 2] == '\\')
                result.Length = length - 2;
            else if (length >= 1 && result[length - 1] == '.')
                result.Length = length - 1;
        }
    }
}
