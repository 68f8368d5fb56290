// Stand-in for National Instruments Measurement Studio's NationalInstruments.PrecisionDateTime
// (only the members this program calls). A point in time kept as whole seconds since
// 0001-01-01 00:00:00 plus a fractional second as a double, so it holds more than DateTime's
// 100 ns ticks.
using System;

namespace NationalInstruments
{
    public struct PrecisionDateTime : IComparable<PrecisionDateTime>, IEquatable<PrecisionDateTime>
    {
        private static readonly long MaxWholeSeconds = DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond;

        public static readonly PrecisionDateTime MinValue = new PrecisionDateTime(DateTime.MinValue);
        public static readonly PrecisionDateTime MaxValue = new PrecisionDateTime(DateTime.MaxValue);

        private readonly long _wholeSeconds;
        private readonly double _fractionalSeconds;
        private readonly DateTimeKind _kind;

        public PrecisionDateTime(DateTime dateTime)
        {
            _wholeSeconds = dateTime.Ticks / TimeSpan.TicksPerSecond;
            _fractionalSeconds = (dateTime.Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond;
            _kind = dateTime.Kind;
        }

        private PrecisionDateTime(long wholeSeconds, double fractionalSeconds, DateTimeKind kind)
        {
            TimeParts.Normalize(ref wholeSeconds, ref fractionalSeconds);
            _wholeSeconds = wholeSeconds;
            _fractionalSeconds = fractionalSeconds;
            _kind = kind;
        }

        public static PrecisionDateTime Now
        {
            get { return new PrecisionDateTime(DateTime.Now); }
        }

        /// <summary>
        /// The part of the time below one second, from 0 (inclusive) to 1 (exclusive).
        /// </summary>
        public double FractionalSeconds
        {
            get { return _fractionalSeconds; }
        }

        public static PrecisionDateTime FromDateTime(DateTime dateTime)
        {
            return new PrecisionDateTime(dateTime);
        }

        public PrecisionDateTime Add(PrecisionTimeSpan timeSpan)
        {
            return new PrecisionDateTime(_wholeSeconds + timeSpan.WholeSeconds, _fractionalSeconds + timeSpan.FractionalPart, _kind);
        }

        public PrecisionDateTime AddSeconds(double seconds)
        {
            double whole = Math.Floor(seconds);
            return new PrecisionDateTime(_wholeSeconds + (long)whole, _fractionalSeconds + (seconds - whole), _kind);
        }

        public PrecisionTimeSpan Subtract(PrecisionDateTime value)
        {
            return new PrecisionTimeSpan(_wholeSeconds - value._wholeSeconds, _fractionalSeconds - value._fractionalSeconds);
        }

        /// <summary>
        /// The nearest DateTime (rounded to a 100 ns tick), with the kind this value was made from.
        /// </summary>
        public DateTime ToDateTime()
        {
            if (_wholeSeconds < 0)
                return new DateTime(0, _kind);
            if (_wholeSeconds > MaxWholeSeconds)
                return new DateTime(DateTime.MaxValue.Ticks, _kind);
            long ticks = _wholeSeconds * TimeSpan.TicksPerSecond + (long)Math.Round(_fractionalSeconds * TimeSpan.TicksPerSecond);
            return new DateTime(Math.Min(ticks, DateTime.MaxValue.Ticks), _kind);
        }

        public override string ToString()
        {
            return ToDateTime().ToString();
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        /// <summary>
        /// Formats with .NET date and time format strings. In a custom format every run of "f"/"F"
        /// is written from the full fractional second (digits truncated, as DateTime does, and not
        /// limited to seven); escaped ("\x") and quoted literals are left alone. A one-letter
        /// standard format is handed to DateTime as it is.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            if (string.IsNullOrEmpty(format) || format.Length == 1)
                return ToDateTime().ToString(format, provider);

            string wholeFormat = TimeParts.ReplaceFractionSpecifiers(format, _fractionalSeconds);
            if (wholeFormat.Length == 0)
                return string.Empty;

            long wholeSeconds = Math.Max(0, Math.Min(_wholeSeconds, MaxWholeSeconds));
            DateTime wholeTime = new DateTime(wholeSeconds * TimeSpan.TicksPerSecond, _kind);
            return wholeTime.ToString(wholeFormat, provider);
        }

        public int CompareTo(PrecisionDateTime other)
        {
            int result = _wholeSeconds.CompareTo(other._wholeSeconds);
            if (result != 0)
                return result;
            return _fractionalSeconds.CompareTo(other._fractionalSeconds);
        }

        public bool Equals(PrecisionDateTime other)
        {
            return _wholeSeconds == other._wholeSeconds && _fractionalSeconds == other._fractionalSeconds;
        }

        public override bool Equals(object obj)
        {
            return obj is PrecisionDateTime && Equals((PrecisionDateTime)obj);
        }

        public override int GetHashCode()
        {
            return _wholeSeconds.GetHashCode() ^ _fractionalSeconds.GetHashCode();
        }

        public static PrecisionDateTime operator +(PrecisionDateTime time, PrecisionTimeSpan timeSpan)
        {
            return time.Add(timeSpan);
        }

        public static PrecisionTimeSpan operator -(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.Subtract(right);
        }

        public static bool operator ==(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PrecisionDateTime left, PrecisionDateTime right)
        {
            return !left.Equals(right);
        }

        public static bool operator <(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(PrecisionDateTime left, PrecisionDateTime right)
        {
            return left.CompareTo(right) >= 0;
        }
    }
}
