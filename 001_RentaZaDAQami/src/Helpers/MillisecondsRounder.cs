/*
 * Rounds timestamps and second counts up or down to whole milliseconds, with overloads for
 * DateTime, the NationalInstruments PrecisionDateTime, and double or decimal seconds. Methods
 * ending in P return a PrecisionDateTime. The DateTime versions work on ticks, the
 * PrecisionDateTime versions on fractional seconds, and the numeric versions scale by 1000 and
 * take the ceiling or floor.
 */
using System;
using NationalInstruments;

namespace RentaZa.DAQami.Helpers
{
    public static class MillisecondsRounder
    {
        public static DateTime RoundUpMilliseconds(DateTime value)
        {
            // A millisecond is 10,000 ticks. For example, 12,345 ticks past a second leave a
            // remainder of 2,345, so adding 7,655 reaches the next whole millisecond; Kind is
            // kept.
            var ticks = value.Ticks % TimeSpan.TicksPerMillisecond;
            if (ticks == 0)
            {
                return value;
            }
            return new DateTime(value.Ticks + TimeSpan.TicksPerMillisecond - ticks, value.Kind);
        }

        public static PrecisionDateTime RoundUpMillisecondsP(DateTime value)
        {
            var ticks = value.Ticks % TimeSpan.TicksPerMillisecond;
            if (ticks == 0)
            {
                return new PrecisionDateTime(value);
            }
            return new PrecisionDateTime(new DateTime(value.Ticks + TimeSpan.TicksPerMillisecond - ticks, value.Kind));
        }

        public static DateTime RoundUpMilliseconds(PrecisionDateTime value)
        {
            // Works on the double fractional part. For example, 0.0125 leaves a remainder of about
            // 0.0005, and adding about 0.0005 lands near 0.013.
            var seconds = value.FractionalSeconds % 0.001;
            if (seconds == 0)
            {
                return value.ToDateTime();
            }
            return value.AddSeconds(0.001 - seconds).ToDateTime();
        }

        public static PrecisionDateTime RoundUpMillisecondsP(this PrecisionDateTime value)
        {
            var seconds = value.FractionalSeconds % 0.001;
            if (seconds == 0)
            {
                return value;
            }
            return value.AddSeconds(0.001 - seconds);
        }

        /// <summary>
        /// For example, 1.2341 s scales to 1234.1, whose ceiling is 1235, giving 1.235 s. Negative
        /// values move toward positive infinity.
        /// </summary>
        public static double RoundUpMilliseconds(double valueSeconds)
        {
            return Math.Ceiling(valueSeconds * 1000) / 1000;
        }

        /// <summary>
        /// Decimal keeps the scaling by 1000 exact and converts to double only at the end.
        /// </summary>
        public static double RoundUpMilliseconds(decimal valueSeconds)
        {
            return (double)(Math.Ceiling(valueSeconds * 1000) / 1000);
        }

        public static DateTime RoundDownMilliseconds(PrecisionDateTime value)
        {
            var seconds = value.FractionalSeconds % 0.001;
            if (seconds == 0)
            {
                return value.ToDateTime();
            }
            // Subtracting the remainder keeps the whole milliseconds. For example, a fractional
            // part of 0.0127 drops about 0.0007 and lands near 0.012.
            return value.AddSeconds(-seconds).ToDateTime();
        }

        public static PrecisionDateTime RoundDownMillisecondsP(this PrecisionDateTime value)
        {
            var seconds = value.FractionalSeconds % 0.001;
            if (seconds == 0)
            {
                return value;
            }
            return value.AddSeconds(-seconds);
        }

        /// <summary>
        /// DateTime ticks are never negative, so subtracting the remainder always moves back to the
        /// start of the current millisecond.
        /// </summary>
        public static DateTime RoundDownMilliseconds(DateTime value)
        {
            //Remove sub-milliseconds 
            return new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerMillisecond), value.Kind);
        }

        public static PrecisionDateTime RoundDownMillisecondsP(DateTime value)
        {
            //Remove sub-milliseconds 
            return new PrecisionDateTime(new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerMillisecond), value.Kind));
        }

        /// <summary>
        /// Floor moves negative values away from zero; for example, -1.2341 gives -1.235.
        /// </summary>
        public static double RoundDownMilliseconds(this double valueSeconds)
        {
            return Math.Floor(valueSeconds * 1000) / 1000;
        }

        public static double RoundDownMilliseconds(decimal valueSeconds)
        {
            return (double)(Math.Floor(valueSeconds * 1000) / 1000);
        }
    }
}
