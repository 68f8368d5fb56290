// Stand-in for NationalInstruments.Controls.AxisDouble (National Instruments Measurement Studio):
// a numeric graph axis. The graph shows its first horizontal axis below the plot area and its first
// vertical axis, which scales every series, at its left.
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Controls
{
    public class AxisDouble : Freezable
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AxisDouble), new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// The visible range. Binds two-way by default, since an adjuster other than None writes
        /// the fitted range back.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(Range<double>), typeof(AxisDouble),
                new FrameworkPropertyMetadata(new Range<double>(0, 10), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// None keeps Range as set; FitLoosely widens or narrows it to the data shown on this axis,
        /// rounded out to whole division steps.
        /// </summary>
        public static readonly DependencyProperty AdjusterProperty =
            DependencyProperty.Register("Adjuster", typeof(RangeAdjuster), typeof(AxisDouble), new PropertyMetadata(RangeAdjuster.None));

        /// <summary>
        /// What the user may do with the axis. Only stored: this stand-in offers no mouse
        /// interaction with axes.
        /// </summary>
        public static readonly DependencyProperty InteractionModeProperty =
            DependencyProperty.Register("InteractionMode", typeof(ScaleInteractionModes), typeof(AxisDouble), new PropertyMetadata(ScaleInteractionModes.None));

        public static readonly DependencyProperty MajorDivisionsProperty =
            DependencyProperty.Register("MajorDivisions", typeof(RangeDivisionsMode), typeof(AxisDouble), new PropertyMetadata(null));

        /// <summary>
        /// Only stored: minor ticks are not drawn.
        /// </summary>
        public static readonly DependencyProperty MinorDivisionsProperty =
            DependencyProperty.Register("MinorDivisions", typeof(RangeDivisionsMode), typeof(AxisDouble), new PropertyMetadata(null));

        /// <summary>
        /// Axis title.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(object), typeof(AxisDouble), new PropertyMetadata(null));

        /// <summary>
        /// Collapsed hides the whole axis (ticks, values, title); the axis still scales its plots.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(AxisDouble), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Hides only the numbers at the ticks.
        /// </summary>
        public static readonly DependencyProperty ValueVisibilityProperty =
            DependencyProperty.Register("ValueVisibility", typeof(Visibility), typeof(AxisDouble), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Draws a grid line across the plot area at each major division.
        /// </summary>
        public static readonly DependencyProperty ShowMajorGridLinesProperty =
            DependencyProperty.Register("ShowMajorGridLines", typeof(bool), typeof(AxisDouble), new PropertyMetadata(false));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Range<double> Range
        {
            get { return (Range<double>)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public RangeAdjuster Adjuster
        {
            get { return (RangeAdjuster)GetValue(AdjusterProperty); }
            set { SetValue(AdjusterProperty, value); }
        }

        public ScaleInteractionModes InteractionMode
        {
            get { return (ScaleInteractionModes)GetValue(InteractionModeProperty); }
            set { SetValue(InteractionModeProperty, value); }
        }

        public RangeDivisionsMode MajorDivisions
        {
            get { return (RangeDivisionsMode)GetValue(MajorDivisionsProperty); }
            set { SetValue(MajorDivisionsProperty, value); }
        }

        public RangeDivisionsMode MinorDivisions
        {
            get { return (RangeDivisionsMode)GetValue(MinorDivisionsProperty); }
            set { SetValue(MinorDivisionsProperty, value); }
        }

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public Visibility ValueVisibility
        {
            get { return (Visibility)GetValue(ValueVisibilityProperty); }
            set { SetValue(ValueVisibilityProperty, value); }
        }

        public bool ShowMajorGridLines
        {
            get { return (bool)GetValue(ShowMajorGridLinesProperty); }
            set { SetValue(ShowMajorGridLinesProperty, value); }
        }

        /// <summary>
        /// Number of major divisions (5 when MajorDivisions is not set).
        /// </summary>
        internal int MajorCount
        {
            get { return MajorDivisions != null && MajorDivisions.Count > 0 ? MajorDivisions.Count : 5; }
        }

        internal string FormatValue(double value)
        {
            return value.ToString("G5", System.Globalization.CultureInfo.CurrentCulture);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new AxisDouble();
        }
    }
}
