// Stand-in for NationalInstruments.Controls.Cursor (National Instruments Measurement Studio): a
// graph cursor, placed in Graph.Children. It draws a vertical line at X with a marker at (X, Y)
// and, optionally, its X and Y readouts; dragging it with the left button moves X within the
// visible range and sets Y to the value of the first series there.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Places a vertical line and readout over the owning graph's plot area. X and Y are data
    /// values. GetRelativePosition maps them through the graph's horizontal range and the vertical
    /// range for series 0, turning Y over so larger values sit higher; OnRender and the drag code
    /// both rely on that mapping. A left-button press captures the mouse only while the cursor has
    /// an owner. Each move while captured clamps the pointer to the cursor's width, turns it into
    /// X, and takes Y from Graph.ValueAt for series 0, leaving Y unchanged where that gives NaN.
    /// Both values are set with SetCurrentValue, so bindings on X and Y stay in place, and
    /// PositionChanged is raised for each change.
    /// </summary>
    public class Cursor : CursorBase
    {
        private const double HitHalfWidth = 4;

        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(Cursor),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPositionPropertyChanged));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(Cursor),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPositionPropertyChanged));

        public static readonly DependencyProperty XValueFormatterProperty =
            DependencyProperty.Register("XValueFormatter", typeof(GeneralValueFormatter), typeof(Cursor),
                new FrameworkPropertyMetadata(null, OnFormatterChanged));

        public static readonly DependencyProperty YValueFormatterProperty =
            DependencyProperty.Register("YValueFormatter", typeof(GeneralValueFormatter), typeof(Cursor),
                new FrameworkPropertyMetadata(null, OnFormatterChanged));

        /// <summary>
        /// Raised when X or Y changes, and when the graph's ranges change (which moves the cursor on
        /// screen).
        /// </summary>
        public event EventHandler PositionChanged;

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public GeneralValueFormatter XValueFormatter
        {
            get { return (GeneralValueFormatter)GetValue(XValueFormatterProperty); }
            set { SetValue(XValueFormatterProperty, value); }
        }

        public GeneralValueFormatter YValueFormatter
        {
            get { return (GeneralValueFormatter)GetValue(YValueFormatterProperty); }
            set { SetValue(YValueFormatterProperty, value); }
        }

        /// <summary>
        /// The cursor's position relative to the plot area: (0, 0) is the top left corner and
        /// (1, 1) the bottom right; X below 0 or above 1 means the cursor lies left or right of the
        /// visible range. (0, 0) while the cursor is in no graph.
        /// </summary>
        public Point GetRelativePosition()
        {
            Graph graph = Owner;
            if (graph == null)
            {
                return new Point(0, 0);
            }

            Range<double> xRange = graph.GetHorizontalRange();
            Range<double> yRange = graph.GetVerticalRange(0);
            double xSpan = xRange.Maximum - xRange.Minimum;
            double ySpan = yRange.Maximum - yRange.Minimum;
            return new Point(
                xSpan > 0 ? (X - xRange.Minimum) / xSpan : 0,
                ySpan > 0 ? 1 - (Y - yRange.Minimum) / ySpan : 0);
        }

        internal override void OnGraphChanged()
        {
            base.OnGraphChanged();
            RaisePositionChanged();
        }

        private static void OnPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Cursor cursor = (Cursor)d;
            cursor.InvalidateVisual();
            cursor.RaisePositionChanged();
        }

        private static void OnFormatterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Cursor cursor = (Cursor)d;
            GeneralValueFormatter oldValue = e.OldValue as GeneralValueFormatter;
            if (oldValue != null && !oldValue.IsFrozen)
            {
                oldValue.Changed -= cursor.OnFormatterSubChanged;
            }

            GeneralValueFormatter newValue = e.NewValue as GeneralValueFormatter;
            if (newValue != null && !newValue.IsFrozen)
            {
                newValue.Changed += cursor.OnFormatterSubChanged;
            }

            cursor.InvalidateVisual();
        }

        private void OnFormatterSubChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        private void RaisePositionChanged()
        {
            EventHandler handler = PositionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Owner == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            Point relative = GetRelativePosition();
            if (relative.X < 0 || relative.X > 1)
            {
                return;
            }

            double x = relative.X * ActualWidth;
            double y = relative.Y * ActualHeight;
            Pen pen = new Pen(Brushes.Black, 1);

            // A transparent strip around the line is what the mouse can grab.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(x - HitHalfWidth, 0, 2 * HitHalfWidth, ActualHeight));
            dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
            if (!double.IsNaN(y) && y >= 0 && y <= ActualHeight)
            {
                dc.DrawEllipse(null, pen, new Point(x, y), 3, 3);
            }

            string text = Format(XValueFormatter, X) + Environment.NewLine + Format(YValueFormatter, Y);
            FormattedText label = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            double left = x + HitHalfWidth + label.Width <= ActualWidth ? x + HitHalfWidth : x - HitHalfWidth - label.Width;
            Rect box = new Rect(left - 2, 2, label.Width + 4, label.Height);
            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF)), null, box);
            dc.DrawText(label, new Point(left, 2));
        }

        private static string Format(GeneralValueFormatter formatter, double value)
        {
            return formatter != null
                ? formatter.Format(value, new ValuePresenterArgs())
                : value.ToString("G5", CultureInfo.CurrentCulture);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Owner != null && CaptureMouse())
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Graph graph = Owner;
            if (!IsMouseCaptured || graph == null || ActualWidth <= 0)
            {
                return;
            }

            Range<double> xRange = graph.GetHorizontalRange();
            double fraction = Math.Max(0, Math.Min(1, e.GetPosition(this).X / ActualWidth));
            double x = xRange.Minimum + fraction * (xRange.Maximum - xRange.Minimum);
            SetCurrentValue(XProperty, x);

            double y = graph.ValueAt(0, x);
            if (!double.IsNaN(y))
            {
                SetCurrentValue(YProperty, y);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }
    }
}
