// Stand-in for NationalInstruments.Controls.Primitives.CartesianPlotArea (National Instruments
// Measurement Studio): the part of a Graph ("PART_PlotArea") where grid lines and plots are drawn
// and over which the graph's Children (cursors) are laid, each stretched to the whole area.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>
    /// Lays every child over the whole area but asks for no size of its own. When there is no
    /// Background, it draws a transparent fill so the whole area can be hit-tested. It draws evenly
    /// spaced major grid lines, offset by half a pixel so each one-pixel line is crisp. It draws
    /// each of the graph's series as a polyline, scaled by the shared horizontal range and that
    /// series' own vertical range, with y growing upward.
    /// </summary>
    public class CartesianPlotArea : Panel
    {
        private static readonly Pen GridPen = CreateGridPen();

        private readonly Graph _graph;

        internal CartesianPlotArea(Graph graph)
        {
            _graph = graph;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
            }

            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double width = ActualWidth;
            double height = ActualHeight;
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Hit-testable everywhere, even without a background.
            if (Background == null)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
            }

            DrawGridLines(dc, width, height);

            Range<double> xRange = _graph.GetHorizontalRange();
            IList<IList<Point>> series = _graph.Series;
            for (int i = 0; i < series.Count; i++)
            {
                DrawSeries(dc, series[i], xRange, _graph.GetVerticalRange(i), _graph.GetPen(i), width, height);
            }
        }

        private void DrawGridLines(DrawingContext dc, double width, double height)
        {
            AxisDouble horizontal = _graph.HorizontalAxis;
            if (horizontal != null && horizontal.ShowMajorGridLines)
            {
                int count = horizontal.MajorCount;
                for (int k = 1; k < count; k++)
                {
                    double x = Math.Round(width * k / count) + 0.5;
                    dc.DrawLine(GridPen, new Point(x, 0), new Point(x, height));
                }
            }

            AxisDouble vertical = _graph.VerticalAxis;
            if (vertical != null && vertical.ShowMajorGridLines)
            {
                int count = vertical.MajorCount;
                for (int k = 1; k < count; k++)
                {
                    double y = Math.Round(height * k / count) + 0.5;
                    dc.DrawLine(GridPen, new Point(0, y), new Point(width, y));
                }
            }
        }

        /// <summary>
        /// Draws the points as one polyline; a NaN or infinite value breaks the line.
        /// </summary>
        private static void DrawSeries(DrawingContext dc, IList<Point> points, Range<double> xRange, Range<double> yRange,
            Pen pen, double width, double height)
        {
            double xSpan = xRange.Maximum - xRange.Minimum;
            double ySpan = yRange.Maximum - yRange.Minimum;
            if (points.Count == 0 || xSpan <= 0 || ySpan <= 0)
            {
                return;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                bool inFigure = false;
                foreach (Point point in points)
                {
                    if (double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsInfinity(point.X) || double.IsInfinity(point.Y))
                    {
                        inFigure = false;
                        continue;
                    }

                    Point mapped = new Point(
                        (point.X - xRange.Minimum) / xSpan * width,
                        height - (point.Y - yRange.Minimum) / ySpan * height);
                    if (inFigure)
                    {
                        context.LineTo(mapped, true, false);
                    }
                    else
                    {
                        context.BeginFigure(mapped, false, false);
                        inFigure = true;
                    }
                }
            }

            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }

        private static Pen CreateGridPen()
        {
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)), 1);
            pen.Freeze();
            return pen;
        }
    }
}
