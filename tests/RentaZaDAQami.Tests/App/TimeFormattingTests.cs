/*
 * Checks how TimeFormatter and the MillisecondsRounder extensions format and round
 * PrecisionDateTime and PrecisionTimeSpan values. The cases cover fraction digits added after the
 * seconds, rounding that carries into the seconds, the shortest span format, and rounding to whole
 * milliseconds.
 */
using System;
using System.Globalization;
using NationalInstruments;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// TimeFormatter and MillisecondsRounder on the precision time types.
    /// </summary>
    public class TimeFormattingTests
    {
        /// <summary>
        /// Expected texts are built from the current culture's separators, so the tests hold under
        /// any culture.
        /// </summary>
        private static readonly string Sep = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
        private static readonly string Dec = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        [Fact]
        public void DateTimeGetsTheFractionDigitsAskedFor()
        {
            var time = new PrecisionDateTime(new DateTime(2024, 3, 5, 14, 7, 9)).AddSeconds(0.25);

            string text = time.ToString("HH:mm:ss", 3);

            Assert.Equal("14" + Sep + "07" + Sep + "09" + Dec + "250", text);
        }

        [Fact]
        public void FractionRoundingUpToOneCarriesIntoTheSeconds()
        {
            // At three digits, 59.9996 s rounds to 60.000 and carries, so 12:00:59 becomes
            // 12:01:00.000.
            var time = new PrecisionDateTime(new DateTime(2024, 3, 5, 12, 0, 59)).AddSeconds(0.9996);

            string text = time.ToString("HH:mm:ss", 3);

            Assert.Equal("12" + Sep + "01" + Sep + "00" + Dec + "000", text);
        }

        [Fact]
        public void ShortestTimeSpanFormatFollowsTheLargestNonZeroPart()
        {
            // 5 s has no minutes, so only the seconds remain, and the % prefix keeps a lone s a
            // custom format. 65 s starts at minutes and 3600 s at hours.
            Assert.Equal("%s", TimeFormatter.GetShortestTimeSpanFormatString(PrecisionTimeSpan.FromSeconds(5)));
            Assert.Equal(@"m\" + Sep + "ss", TimeFormatter.GetShortestTimeSpanFormatString(PrecisionTimeSpan.FromSeconds(65)));
            Assert.Equal(@"hh\" + Sep + @"mm\" + Sep + "ss", TimeFormatter.GetShortestTimeSpanFormatString(PrecisionTimeSpan.FromSeconds(3600)));
        }

        [Fact]
        public void TimeSpanFractionIsAppendedAfterTheSeconds()
        {
            PrecisionTimeSpan span = PrecisionTimeSpan.FromSeconds(65.5);
            string format = TimeFormatter.GetShortestTimeSpanFormatString(span);

            // 65.5 s takes the m:ss format, then two fraction digits are added: 1:05.50.
            Assert.Equal("1" + Sep + "05" + Dec + "50", span.ToString(format, 2));
        }

        [Fact]
        public void PreciseTimeFormatAddsFractionDigitsAfterTheSeconds()
        {
            Assert.Equal(@"HH" + Sep + @"mm" + Sep + @"ss\.ff", TimeFormatter.GetPreciseTimeFormat("HH" + Sep + "mm" + Sep + "ss", 2));
            // Zero digits leave the format unchanged.
            Assert.Equal("HH:mm", TimeFormatter.GetPreciseTimeFormat("HH:mm", 0));
        }

        [Fact]
        public void PrecisionTimesRoundToWholeMilliseconds()
        {
            var start = new PrecisionDateTime(new DateTime(2024, 3, 5, 14, 7, 9)).AddSeconds(0.1234);

            PrecisionDateTime down = start.RoundDownMillisecondsP();
            PrecisionDateTime up = start.RoundUpMillisecondsP();

            // 0.1234 s rounds down to 0.123 and up to 0.124.
            Assert.Equal(0.123, down.FractionalSeconds, 6);
            Assert.Equal(0.124, up.FractionalSeconds, 6);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9, 123), MillisecondsRounder.RoundDownMilliseconds(start));
            Assert.Equal(1.234, 1.2349.RoundDownMilliseconds(), 9);
            // Rounding down goes toward negative infinity, so -1.2341 becomes -1.235, not -1.234.
            Assert.Equal(-1.235, (-1.2341).RoundDownMilliseconds(), 9);
        }
    }
}
