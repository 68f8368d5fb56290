// Part of the stand-in for National Instruments Measurement Studio's Graph: draws one axis (tick
// marks, values and title) beside the plot area. The Graph builds it; it is not used on its own.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>
    /// Sizes and draws one axis of the owning Graph, picked by orientation. MeasureOverride
    /// reserves room across the axis for the tick length, the gap, the widest or tallest formatted
    /// value and the title height. OnRender spaces MajorCount + 1 ticks evenly over the panel's
    /// actual length and keeps each value label inside the panel. The vertical axis counts up from
    /// the bottom, and its title is drawn rotated by -90 degrees.
    /// </summary>
    internal sealed class AxisPanel : FrameworkElement
    {
        private const double TickLength = 5;
        private const double Gap = 3;

        private readonly Graph _graph;
        private readonly Orientation _orientation;

        internal AxisPanel(Graph graph, Orientation orientation)
        {
            _graph = graph;
            _orientation = orientation;
            SnapsToDevicePixels = true;
        }

        private AxisDouble Axis
        {
            get { return _orientation == Orientation.Horizontal ? _graph.HorizontalAxis : _graph.VerticalAxis; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            AxisDouble axis = Axis;
            if (axis == null || axis.Visibility != Visibility.Visible)
            {
                return new Size(0, 0);
            }

            double valueExtent = 0;
            if (axis.ValueVisibility == Visibility.Visible)
            {
                foreach (double value in TickValues(axis))
                {
                    FormattedText text = MakeText(axis.FormatValue(value));
                    valueExtent = Math.Max(valueExtent, _orientation == Orientation.Horizontal ? text.Height : text.Width);
                }
            }

            double titleExtent = axis.Label != null ? MakeText(axis.Label.ToString()).Height + Gap : 0;
            double extent = TickLength + Gap + valueExtent + titleExtent;
            return _orientation == Orientation.Horizontal ? new Size(0, extent) : new Size(extent, 0);
        }

        protected override void OnRender(DrawingContext dc)
        {
            AxisDouble axis = Axis;
            if (axis == null || axis.Visibility != Visibility.Visible)
            {
                return;
            }

            Pen pen = new Pen(_graph.Foreground ?? Brushes.Black, 1);
            double[] values = TickValues(axis);
            int count = values.Length - 1;
            double length = _orientation == Orientation.Horizontal ? ActualWidth : ActualHeight;

            for (int k = 0; k <= count; k++)
            {
                double offset = count > 0 ? length * k / count : 0;
                if (_orientation == Orientation.Horizontal)
                {
                    dc.DrawLine(pen, new Point(offset, 0), new Point(offset, TickLength));
                    if (axis.ValueVisibility == Visibility.Visible)
                    {
                        FormattedText text = MakeText(axis.FormatValue(values[k]));
                        double x = Math.Max(0, Math.Min(ActualWidth - text.Width, offset - text.Width / 2));
                        dc.DrawText(text, new Point(x, TickLength + Gap));
                    }
                }
                else
                {
                    double y = ActualHeight - offset;
                    dc.DrawLine(pen, new Point(ActualWidth - TickLength, y), new Point(ActualWidth, y));
                    if (axis.ValueVisibility == Visibility.Visible)
                    {
                        FormattedText text = MakeText(axis.FormatValue(values[k]));
                        double top = Math.Max(0, Math.Min(ActualHeight - text.Height, y - text.Height / 2));
                        dc.DrawText(text, new Point(ActualWidth - TickLength - Gap - text.Width, top));
                    }
                }
            }

            if (axis.Label != null)
            {
                FormattedText title = MakeText(axis.Label.ToString());
                if (_orientation == Orientation.Horizontal)
                {
                    dc.DrawText(title, new Point((ActualWidth - title.Width) / 2, ActualHeight - title.Height));
                }
                else
                {
                    dc.PushTransform(new RotateTransform(-90));
                    dc.DrawText(title, new Point(-(ActualHeight + title.Width) / 2, 0));
                    dc.Pop();
                }
            }
        }

        private double[] TickValues(AxisDouble axis)
        {
            Range<double> range = _graph.GetRange(axis);
            int count = axis.MajorCount;
            double[] values = new double[count + 1];
            for (int k = 0; k <= count; k++)
            {
                values[k] = range.Minimum + (range.Maximum - range.Minimum) * k / count;
            }

            return values;
        }

        private FormattedText MakeText(string text)
        {
            Typeface typeface = new Typeface(_graph.FontFamily, _graph.FontStyle, _graph.FontWeight, _graph.FontStretch);
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                _graph.FontSize, _graph.Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
