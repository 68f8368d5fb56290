// Stand-in for National Instruments Measurement Studio's NationalInstruments.PrecisionTimeSpan
// (only the members this program calls). A duration kept as whole seconds (rounded down) plus a
// fractional second from 0 to 1 as a double, so it holds more than TimeSpan's 100 ns ticks.
using System;

namespace NationalInstruments
{
    public struct PrecisionTimeSpan
    {
        public static readonly PrecisionTimeSpan Zero = new PrecisionTimeSpan(0L, 0d);

        private readonly long _wholeSeconds;
        private readonly double _fractionalPart;

        public PrecisionTimeSpan(double seconds)
        {
            double whole = Math.Floor(seconds);
            _wholeSeconds = (long)whole;
            _fractionalPart = seconds - whole;
        }

        internal PrecisionTimeSpan(long wholeSeconds, double fractionalPart)
        {
            TimeParts.Normalize(ref wholeSeconds, ref fractionalPart);
            _wholeSeconds = wholeSeconds;
            _fractionalPart = fractionalPart;
        }

        /// <summary>Whole seconds, rounded down (toward negative infinity).</summary>
        internal long WholeSeconds
        {
            get { return _wholeSeconds; }
        }

        /// <summary>What is added to <see cref="WholeSeconds"/>: from 0 (inclusive) to 1 (exclusive).</summary>
        internal double FractionalPart
        {
            get { return _fractionalPart; }
        }

        public static PrecisionTimeSpan FromSeconds(double seconds)
        {
            return new PrecisionTimeSpan(seconds);
        }

        public double TotalSeconds
        {
            get { return _wholeSeconds + _fractionalPart; }
        }

        /// <summary>Whole days; like TimeSpan, negative for a negative span.</summary>
        public int Days
        {
            get { return (int)(SecondsTowardZero / 86400); }
        }

        /// <summary>Hours of the day part (-23..23); like TimeSpan, negative for a negative span.</summary>
        public int Hours
        {
            get { return (int)(SecondsTowardZero / 3600 % 24); }
        }

        /// <summary>Minutes of the hour part (-59..59); like TimeSpan, negative for a negative span.</summary>
        public int Minutes
        {
            get { return (int)(SecondsTowardZero / 60 % 60); }
        }

        /// <summary>
        /// The part below one second of the span's length, from 0 to 1 also for a negative span
        /// (callers print the minus sign themselves and append these digits).
        /// </summary>
        public double FractionalSeconds
        {
            get
            {
                if (_wholeSeconds < 0 && _fractionalPart > 0)
                    return 1d - _fractionalPart;
                return _fractionalPart;
            }
        }

        /// <summary>Whole seconds of the span, rounded toward zero.</summary>
        private long SecondsTowardZero
        {
            get
            {
                if (_wholeSeconds < 0 && _fractionalPart > 0)
                    return _wholeSeconds + 1;
                return _wholeSeconds;
            }
        }

        public PrecisionTimeSpan Add(PrecisionTimeSpan timeSpan)
        {
            return new PrecisionTimeSpan(_wholeSeconds + timeSpan._wholeSeconds, _fractionalPart + timeSpan._fractionalPart);
        }

        public override string ToString()
        {
            return TimeSpan.FromTicks((long)Math.Round(TotalSeconds * TimeSpan.TicksPerSecond)).ToString();
        }

        /// <summary>
        /// Formats with .NET TimeSpan format strings. A custom format is applied to the span's
        /// length (TimeSpan custom formats print no sign); every run of "f"/"F" is written from the
        /// full fractional second. A one-letter standard format is handed to TimeSpan as it is.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            if (string.IsNullOrEmpty(format) || format.Length == 1)
                return TimeSpan.FromTicks((long)Math.Round(TotalSeconds * TimeSpan.TicksPerSecond)).ToString(format, provider);

            string wholeFormat = TimeParts.ReplaceFractionSpecifiers(format, FractionalSeconds);
            if (wholeFormat.Length == 0)
                return string.Empty;

            long length = Math.Abs(SecondsTowardZero);
            return new TimeSpan(length * TimeSpan.TicksPerSecond).ToString(wholeFormat, provider);
        }

        public static bool operator <(PrecisionTimeSpan left, PrecisionTimeSpan right)
        {
            return left._wholeSeconds < right._wholeSeconds
                || (left._wholeSeconds == right._wholeSeconds && left._fractionalPart < right._fractionalPart);
        }

        public static bool operator >(PrecisionTimeSpan left, PrecisionTimeSpan right)
        {
            return right < left;
        }
    }
}
