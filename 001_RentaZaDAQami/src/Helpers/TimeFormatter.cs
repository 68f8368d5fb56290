/*
 * Turns NI precision times and time spans into text with a chosen number of fractional-second
 * digits. Culture separators are read once, when the type is initialised, into fixed span formats
 * and a regex that finds the seconds field. GetPreciseTimeFormat inserts .NET fraction specifiers
 * after that field. The ToString extensions instead format the fraction separately as a number, so
 * rounding can carry into the whole seconds, and splice it back in through a "%f" placeholder or
 * by appending it. Built strings are cached per digit count in two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using NationalInstruments;

namespace RentaZa.DAQami.Helpers
{
    public static class TimeFormatter
    {
        #region Fields - Constants

        private static readonly string DECIMAL_SEPARATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        private static readonly string TIME_SEPARATOR = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;

        /// <summary>
        /// The backslash escapes the separator as a literal; with '.' and ':' this is
        /// d\.hh\:mm\:ss.
        /// </summary>
        private static readonly string _dayTimeFormat = @"d\" + DECIMAL_SEPARATOR + @"hh\" + TIME_SEPARATOR + @"mm\" + TIME_SEPARATOR + @"ss";
        private static readonly string _hoursTimeFormat = @"hh\" + TIME_SEPARATOR + @"mm\" + TIME_SEPARATOR + @"ss";
        private static readonly string _minutesTimeFormat = @"m\" + TIME_SEPARATOR + @"ss";
        /// <summary>
        /// The % makes the lone s a custom specifier instead of a standard format.
        /// </summary>
        private static readonly string _secondsTimeFormat = "%s";

        /// <summary>
        /// Matches the separator plus seconds, trying :ss before :s so two-digit seconds are
        /// captured whole. $1 in the replacement puts them back, followed by escaped text that
        /// renders as a literal %f.
        /// </summary>
        private static readonly string STANDARD_SECONDS_PATTERN = @"(" + TIME_SEPARATOR + @"ss|" + TIME_SEPARATOR + @"s)";
        private static readonly string STANDARD_SECONDS_REPLACEMENT = @"$1\%\f";

        #endregion
        #region Fields - Storage

        private static readonly IDictionary<int, string> _dateTimeSubsecondReplacements = new Dictionary<int, string>();
        private static readonly IDictionary<int, string> _doubleSubsecondFormats = new Dictionary<int, string>();

        #endregion
        #region Public Methods

        /// <summary>
        /// Gets the date time format string based on preferences.
        /// </summary>
        /// <param name="includeDate">if set to<c>true</c> includes the date in the format string.</param>
        /// <param name="includeNewLine">if set to <c>true</c> includes a newline before the time in the format string and the <paramref name="includeDate"/> pramameter is set to <c>true</c>.</param>
        /// <returns></returns>
        public static string GetDateTimeFormatString(bool includeDate, bool includeNewLine)
        {
            DateTimeFormatInfo formatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
            string timeFormatString = formatInfo.LongTimePattern;

            if (includeDate)
            {
                // includeNewLine only matters when the date is included.
                if (includeNewLine)
                {
                    return formatInfo.ShortDatePattern + "\n" + timeFormatString;
                }
                return formatInfo.ShortDatePattern + " " + timeFormatString;
            }
            return timeFormatString;
        }

        /// <summary>
        /// Gets the shortest timespan format string.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns></returns>
        public static string GetShortestTimeSpanFormatString(PrecisionTimeSpan timeSpan)
        {
            // Picks by the largest non-zero unit: 0 days, 0 hours and 5 minutes gives m\:ss, and
            // under a minute only the seconds are shown.
            if (timeSpan.Days != 0)
                return _dayTimeFormat;
            if (timeSpan.Hours != 0)
                return _hoursTimeFormat;
            if (timeSpan.Minutes != 0)
                return _minutesTimeFormat;
            return _secondsTimeFormat;
        }

        private static string GetDateTimeSubsecondReplacement(int decimalPlaces)
        {
            if (decimalPlaces < 1)
                return string.Empty;

            if (!_dateTimeSubsecondReplacements.ContainsKey(decimalPlaces))
            {
                // For 3 places this yields $1\.fff: the captured seconds, a literal period and
                // three fraction specifiers.
                StringBuilder builder = new StringBuilder(@"$1\.");
                for (int i = 0; i < decimalPlaces; i++)
                    builder.Append("f");

                _dateTimeSubsecondReplacements.Add(decimalPlaces, builder.ToString());
            }
            return _dateTimeSubsecondReplacements[decimalPlaces];
        }

        private static string GetDoubleSubsecondFormat(int decimalPlaces)
        {
            if (decimalPlaces < 1)
                return string.Empty;

            if (!_doubleSubsecondFormats.ContainsKey(decimalPlaces))
            {
                // For 3 places this is .000, so 0.25 formats as .250 with the provider's decimal
                // separator and no leading zero, while 0.9996 rounds up to 1.000.
                StringBuilder builder = new StringBuilder(".");
                for (int i = 0; i < decimalPlaces; i++)
                    builder.Append('0');

                _doubleSubsecondFormats.Add(decimalPlaces, builder.ToString());
            }
            return _doubleSubsecondFormats[decimalPlaces];
        }

        /// <summary>
        /// Gets the precise time format for a given format and subsecond accuracy.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="accuracy">The accuracy.</param>
        /// <returns></returns>
        public static string GetPreciseTimeFormat(string format, int accuracy)
        {
            if (accuracy < 1)
                return format;

            string timeFormat;
            string subsecondPattern;
            // A format holding %s or equal to ss has no separator before its seconds, so it gets
            // its own pattern. Any other format without a separator-led seconds field comes back
            // unchanged. Example with : as separator: HH:mm:ss with accuracy 2 becomes
            // HH:mm:ss\.ff.
            if (format.Contains("%s"))
                subsecondPattern = @"(%s)";
            else if ("ss".Equals(format))
                subsecondPattern = @"(ss)";
            else
                subsecondPattern = STANDARD_SECONDS_PATTERN;

            string replacement = GetDateTimeSubsecondReplacement(accuracy);
            timeFormat = Regex.Replace(format, subsecondPattern, replacement);

            return timeFormat;
        }

        private static string AddSubsecondsPlaceholder(string format)
        {
            string subsecondPattern, subsecondReplacement;
            // Uses the same field detection as GetPreciseTimeFormat, but follows the seconds with
            // an escaped %f that survives date formatting as literal text, to be replaced
            // afterwards.
            if (format.Contains("%s"))
            {
                subsecondPattern = @"(%s)";
                subsecondReplacement = @"%s\%\f";
            }
            else if ("ss".Equals(format))
            {
                subsecondPattern = @"(ss)";
                subsecondReplacement = @"ss\%\f";
            }
            else
            {
                subsecondPattern = STANDARD_SECONDS_PATTERN;
                subsecondReplacement = STANDARD_SECONDS_REPLACEMENT;
            }

            string timeFormat = Regex.Replace(format, subsecondPattern, subsecondReplacement);

            return timeFormat;
        }

        public static string ToString(this PrecisionDateTime time, string baseDateTimeFormat, int subSecondAccuracy)
        {
            return time.ToString(baseDateTimeFormat, subSecondAccuracy, CultureInfo.CurrentCulture.NumberFormat);
        }

        public static string ToString(this PrecisionDateTime time, string baseDateTimeFormat, int subSecondAccuracy, IFormatProvider formatProvider)
        {
            string subSecondFormat = GetDoubleSubsecondFormat(subSecondAccuracy);
            if (subSecondAccuracy > 0)
            {
                // The fraction is rounded here, not by the date formatter, so a carry can be
                // detected by parsing the text back.
                string subsecond = ((double)time.FractionalSeconds).ToString(subSecondFormat, formatProvider);
                string newPattern = AddSubsecondsPlaceholder(baseDateTimeFormat);

                double doubleSubSecond = Double.Parse(subsecond, formatProvider);
                // Example with 3 places: 0.9996 gives 1.000, so the time is advanced by
                // PrecisionTimeSpan(1d) before formatting and the placeholder becomes .000. A
                // fraction of 0.25 instead leaves the time as is and fills in .250.
                if (doubleSubSecond == 1)
                {
                    string temp = time.Add(new PrecisionTimeSpan(1d)).ToString(newPattern);
                    return temp.Replace("%f", ((double)0).ToString(subSecondFormat, formatProvider));
                }
                else
                {
                    string temp = time.ToString(newPattern, formatProvider);
                    return temp.Replace("%f", subsecond);
                }
            }
            // With no fractional digits requested, the base format is used as given.
            return time.ToString(baseDateTimeFormat, formatProvider);
        }

        public static string ToString(this PrecisionTimeSpan time, string baseDateTimeFormat, int subSecondAccuracy)
        {
            return time.ToString(baseDateTimeFormat, subSecondAccuracy, CultureInfo.CurrentCulture.NumberFormat);
        }

        public static string ToString(this PrecisionTimeSpan time, string baseTimeFormat, int subSecondAccuracy, IFormatProvider formatProvider)
        {
            string subSecondFormat = GetDoubleSubsecondFormat(subSecondAccuracy);
            if (subSecondAccuracy > 0)
            {
                // There is no placeholder here: the fraction text is appended after the whole
                // formatted span, so the base format must end with its seconds. With a period
                // separator, m\:ss with 65.5 seconds and 1 place gives 1:05.5, and a rounded 1.0
                // carries into the seconds instead.
                string subsecond = ((double)time.FractionalSeconds).ToString(subSecondFormat, formatProvider);
                double doubleSubSecond = Double.Parse(subsecond, formatProvider);
                if (doubleSubSecond == 1)
                {
                    return time.Add(new PrecisionTimeSpan(1d)).ToString(baseTimeFormat, formatProvider) + ((double)0).ToString(subSecondFormat, formatProvider);
                }
                else
                {
                    return time.ToString(baseTimeFormat, formatProvider) + subsecond;
                }
            }
            return time.ToString(baseTimeFormat, formatProvider);
        }

        #endregion
    }
}
