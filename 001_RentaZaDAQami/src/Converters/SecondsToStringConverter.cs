using System;
using System.Globalization;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a duration to a formatted string
    /// </summary>
    public class SecondsToStringConverter : ValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Converts a duration to a formatted string
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This unboxes directly, so the value must be a boxed double; an int or null throws.
            double valueSeconds = (double)value;
            
            // Durations under a minute are shown in s, ms, µs or ns; longer ones use the time-span
            // format.
            if (valueSeconds < 60)
            {
                // The result is discarded; engineering units use a fixed "0.###" format instead.
                GetRequiredAccuracy(valueSeconds);
                return ConvertToEngineeringUnits(valueSeconds);
            }

            var timespan = NationalInstruments.PrecisionTimeSpan.FromSeconds(valueSeconds);
            var requiredAccuracy = GetRequiredAccuracy(valueSeconds);
            var formatString = TimeFormatter.GetShortestTimeSpanFormatString(timespan);
            return TimeFormatter.ToString(timespan, formatString, requiredAccuracy);
        }

        /// <summary>
        /// Converts the value into the appropriate engineering units
        /// </summary>
        /// <param name="durationSeconds">Value to convert</param>
        /// <returns>
        /// Less Than 1 Seconds:    Milliseconds
        /// Less Than 1 Millisecond:Microseconds
        /// Less Than 1 Microsecond:Nanosecond
        /// </returns>
        private string ConvertToEngineeringUnits(double durationSeconds)
        {
            // Each step scales into the next unit, e.g. 0.0025 s becomes 2.5 ms, and "0.###" keeps
            // at most three decimals.
            if (durationSeconds >= 1)
            {
                return durationSeconds.ToString("0.###") + LocalizedResources.LocalizedUnits.Seconds;
            }

            if (durationSeconds >= .001)
            {
                var milliseconds = durationSeconds * 1000;
                return milliseconds.ToString("0.###") + LocalizedResources.LocalizedUnits.MilliSeconds;
            }

            if (durationSeconds >= .000001)
            {
                var microseconds = durationSeconds * 1000000;
                return microseconds.ToString("0.###") + LocalizedResources.LocalizedUnits.MicroSeconds;
            }

            // Zero and negative durations both reach this branch and are shown in nanoseconds, so
            // 0 prints as "0" plus the nanosecond unit.
            var nanoseconds = durationSeconds * 1000000000;
            return nanoseconds.ToString("0.###") + LocalizedResources.LocalizedUnits.NanoSeconds;
        }

        /// <summary>
        /// Selects correct format string to give as much information as required
        /// </summary>
        /// <param name="value">The duration in seconds</param>
        /// <returns>The needed accuracy</returns>
        private static int GetRequiredAccuracy(double value)
        {
            if (value == 0)
            {
                return 0;
            }
            int accuracyNeeded = 0;
            // We have three significant digits of value, so compute by how much we have to
            // move the decimal point until we get at least a triple-digit number 
            // > 1, which tells us how deep we need to go past the decimal point
            double expVar = Math.Log10(1 / value);

            // Values above 1 give a negative exponent, so whole-second durations need no extra
            // digits.
            if (expVar < 0)
            {
                return 0;
            }

            var exp = (int)Math.Ceiling(expVar);
            accuracyNeeded = exp;

            return accuracyNeeded;
        }

        #endregion
    }
}
