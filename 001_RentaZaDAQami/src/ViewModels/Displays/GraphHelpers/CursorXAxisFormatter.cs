/*
 * Produces the X-axis text for a graph cursor from the Value, XAxisDisplayMode, SelectedChannel
 * and Precision properties. It ignores the value argument that the formatter receives. Value is
 * read as seconds from the start of acquisition. Depending on the mode, it is shown as a signed
 * relative time span, as a sample index into the selected channel's data, or as the acquisition
 * start time plus Value, formatted as a date and a time. A NaN Value, no selected channel, or no
 * usable acquisition start each give "0".
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.ViewModels.ChannelModels;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using System.Globalization;
using System.Windows;

namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    public class CursorXAxisFormatter : GeneralValueFormatter
    {
        #region members

        /// <summary>
        /// Short date pattern, then a line break, then the long time pattern, all from the current
        /// culture; because the field is static readonly, it keeps the culture that was in effect
        /// when the type was first used.
        /// </summary>
        private static readonly string _absoluteTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
                                                            + System.Environment.NewLine + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

        private const double MS_PER_SECOND = 1000;
        private const string SAMPLE_COUNT_FORMAT = "0";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(CursorXAxisFormatter));
        public static readonly DependencyProperty XAxisDisplayModeProperty = DependencyProperty.Register("XAxisDisplayMode", typeof(XAxisDisplayModes), typeof(CursorXAxisFormatter));
        /// <summary>
        /// Precision defaults to 3 and is passed to TimeFormatter in both time modes.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(int), typeof(CursorXAxisFormatter), new PropertyMetadata(3));
        public static readonly DependencyProperty SelectedChannelProperty = DependencyProperty.Register("SelectedChannel", typeof(ChannelModel), typeof(CursorXAxisFormatter));

        #endregion members

        #region object overrides

        #endregion object overrides

        #region properties

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public XAxisDisplayModes XAxisDisplayMode
        {
            get { return (XAxisDisplayModes)GetValue(XAxisDisplayModeProperty); }
            set { SetValue(XAxisDisplayModeProperty, value); }
        }

        public ChannelModel SelectedChannel
        {
            get { return (ChannelModel)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        #endregion properties

        #region constructors

        #endregion constructors

        #region methods

        #region protected

        protected override string FormatCore<TData>(TData value, ValuePresenterArgs args)
        {
            if (!double.IsNaN(Value))
            {
                switch (XAxisDisplayMode)
                {
                    case XAxisDisplayModes.RelativeTime:
                        {
                            PrecisionTimeSpan pts = new PrecisionTimeSpan(Value);

                            // Picks the shortest time-span format that still fits this span.
                            string timeFormat = TimeFormatter.GetShortestTimeSpanFormatString(pts);

                            // For a negative span, a minus sign is written explicitly in front of
                            // the formatted text.
                            if (pts < PrecisionTimeSpan.Zero)
                            {
                                return string.Format("-{0}", TimeFormatter.ToString(pts, timeFormat, Precision));
                            }
                            else
                            {
                                return TimeFormatter.ToString(pts, timeFormat, Precision);
                            }
                        }

                    // Any mode not handled by another case falls through to this sample-count
                    // branch.
                    case XAxisDisplayModes.SampleCount:
                    default:
                        {
                            if (SelectedChannel == null)
                            {
                                return "0";
                            }

                            double startTime = 0;

                            // The offset below is applied only when IsMinOrMax reports false for
                            // the acquisition start; otherwise the channel's data is treated as
                            // starting at 0 s.
                            PrecisionDateTime acqStart = Util.GetAcquisitionStartTime();

                            if (!acqStart.IsMinOrMax())
                            {
                                // This is how far the channel's first sample comes after the
                                // acquisition start, in seconds.
                                startTime = ((IInputChannelModel)SelectedChannel).Data.StartTime.Subtract(acqStart).TotalSeconds;
                            }

                            // Changes the cursor time from acquisition-relative to
                            // channel-relative before looking up the index; for example, Value 5 s
                            // with data starting 2 s after acquisition gives the index for 3 s.
                            return ((IInputChannelModel)SelectedChannel).Data.IndexFromRelativeTime(Value - startTime).ToString("0");
                        }

                    case XAxisDisplayModes.AbsoluteTime:
                        {
                            if (SelectedChannel == null)
                            {
                                return "0";
                            }

                            PrecisionDateTime acqStart = Util.GetAcquisitionStartTime();

                            if (!acqStart.IsMinOrMax())
                            {
                                // Value is added to the acquisition start as a span of seconds to
                                // get the absolute cursor time.
                                PrecisionDateTime time = acqStart.Add(new PrecisionTimeSpan(Value));

                                return TimeFormatter.ToString(time, _absoluteTimeFormat, Precision);
                            }

                            return "0";
                        }
                }
            }

            return "0";
        }

        #endregion protected

        #endregion methods
    }
}
