// Stand-in for NationalInstruments.Controls.Graph (National Instruments Measurement Studio): a
// plain WPF graph. DataSource holds the series (a list of point lists, or one point list); each
// series is drawn as a polyline in the plot area (a CartesianPlotArea named "PART_PlotArea"),
// scaled by the axes in Axes, in the stroke of the item of PlotsSource at the same index. Children
// (cursors and other overlays) are placed over the plot area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Draws every series of DataSource as a polyline. Children are mirrored into the plot area's
    /// children, and each CursorBase among them gets this graph as Owner. Refresh runs when
    /// DataSource, PlotStrokePath, PlotsSource or its items change, when Axes is replaced, or when
    /// the axes collection raises Changed. It re-reads the series, fits only axes set to FitLoosely
    /// (for vertical axes, only the first), and then redraws and notifies the cursors. Writing a
    /// fitted Range raises Changed on the axes collection again, which leads back into Refresh; the
    /// _refreshing flag stops that nested call. Each series gets its stroke from the PlotStrokePath
    /// property of the PlotsSource item at the same index, read by reflection. With no such item or
    /// value, it takes a palette brush by index. An axis that is missing or has no Range is
    /// replaced by a range fitted to the finite data, or by 0..1 when there is none.
    /// </summary>
    [ContentProperty("Children")]
    public class Graph : Control
    {
        private static readonly Brush[] Palette =
        {
            Brushes.RoyalBlue, Brushes.Crimson, Brushes.ForestGreen, Brushes.DarkOrange,
            Brushes.MediumOrchid, Brushes.Teal, Brushes.SaddleBrown, Brushes.SlateGray
        };

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(Graph), new PropertyMetadata(null, OnDataChanged));

        public static readonly DependencyProperty AxesProperty =
            DependencyProperty.Register("Axes", typeof(FreezableCollection<AxisDouble>), typeof(Graph), new PropertyMetadata(null, OnCollectionChanged));

        /// <summary>
        /// One item per series (e.g. the channels shown); supplies the stroke (PlotStrokePath).
        /// </summary>
        public static readonly DependencyProperty PlotsSourceProperty =
            DependencyProperty.Register("PlotsSource", typeof(IEnumerable), typeof(Graph), new PropertyMetadata(null, OnPlotsSourceChanged));

        /// <summary>
        /// Name of the PlotsSource item property that gives the stroke (a Brush or a Color).
        /// </summary>
        public static readonly DependencyProperty PlotStrokePathProperty =
            DependencyProperty.Register("PlotStrokePath", typeof(string), typeof(Graph), new PropertyMetadata(null, OnDataChanged));

        private readonly Border _root;
        private readonly CartesianPlotArea _plotArea;
        private readonly AxisPanel _horizontalPanel;
        private readonly AxisPanel _verticalPanel;
        private readonly ObservableCollection<UIElement> _children = new ObservableCollection<UIElement>();
        private List<IList<Point>> _series = new List<IList<Point>>();
        private bool _refreshing;

        public Graph()
        {
            SetValue(AxesProperty, new FreezableCollection<AxisDouble>());

            _plotArea = new CartesianPlotArea(this) { Name = "PART_PlotArea", ClipToBounds = true, Background = Brushes.White };
            _verticalPanel = new AxisPanel(this, Orientation.Vertical);
            _horizontalPanel = new AxisPanel(this, Orientation.Horizontal);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(_plotArea, 1);
            Grid.SetColumn(_horizontalPanel, 1);
            Grid.SetRow(_horizontalPanel, 1);
            grid.Children.Add(_verticalPanel);
            grid.Children.Add(_plotArea);
            grid.Children.Add(_horizontalPanel);

            _root = new Border { Child = grid };
            _root.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = this });
            _root.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            _root.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            _root.SetBinding(Border.PaddingProperty, new Binding("Padding") { Source = this });
            AddLogicalChild(_root);
            AddVisualChild(_root);

            _children.CollectionChanged += OnChildrenChanged;
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public FreezableCollection<AxisDouble> Axes
        {
            get { return (FreezableCollection<AxisDouble>)GetValue(AxesProperty); }
        }

        public IEnumerable PlotsSource
        {
            get { return (IEnumerable)GetValue(PlotsSourceProperty); }
            set { SetValue(PlotsSourceProperty, value); }
        }

        public string PlotStrokePath
        {
            get { return (string)GetValue(PlotStrokePathProperty); }
            set { SetValue(PlotStrokePathProperty, value); }
        }

        /// <summary>
        /// Cursors and other elements laid over the plot area.
        /// </summary>
        public ObservableCollection<UIElement> Children
        {
            get { return _children; }
        }

        #region visual tree

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _root;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { _root }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (UIElement child in e.OldItems)
                {
                    _plotArea.Children.Remove(child);
                    SetOwner(child, null);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (UIElement child in _plotArea.Children)
                {
                    SetOwner(child, null);
                }

                _plotArea.Children.Clear();
            }

            IEnumerable added = e.Action == NotifyCollectionChangedAction.Reset ? (IEnumerable)_children : e.NewItems;
            if (added != null)
            {
                foreach (UIElement child in added)
                {
                    _plotArea.Children.Add(child);
                    SetOwner(child, this);
                }
            }
        }

        private static void SetOwner(UIElement child, Graph owner)
        {
            CursorBase cursor = child as CursorBase;
            if (cursor != null)
            {
                cursor.Owner = owner;
                cursor.OnGraphChanged();
            }
        }

        #endregion

        #region data, axes and refresh

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Graph)d).Refresh();
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = (Graph)d;
            Freezable oldValue = e.OldValue as Freezable;
            if (oldValue != null)
            {
                oldValue.Changed -= graph.OnAxesChanged;
            }

            Freezable newValue = e.NewValue as Freezable;
            if (newValue != null)
            {
                newValue.Changed += graph.OnAxesChanged;
            }

            graph.Refresh();
        }

        private void OnAxesChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private static void OnPlotsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = (Graph)d;
            INotifyCollectionChanged oldValue = e.OldValue as INotifyCollectionChanged;
            if (oldValue != null)
            {
                CollectionChangedEventManager.RemoveHandler(oldValue, graph.OnPlotsSourceCollectionChanged);
            }

            INotifyCollectionChanged newValue = e.NewValue as INotifyCollectionChanged;
            if (newValue != null)
            {
                CollectionChangedEventManager.AddHandler(newValue, graph.OnPlotsSourceCollectionChanged);
            }

            graph.WatchPlotItems();
            graph.Refresh();
        }

        private void OnPlotsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchPlotItems();
            Refresh();
        }

        /// <summary>
        /// Redraws when a PlotsSource item's stroke property changes (e.g. a channel's colour).
        /// </summary>
        private void WatchPlotItems()
        {
            if (PlotsSource == null || string.IsNullOrEmpty(PlotStrokePath))
            {
                return;
            }

            foreach (INotifyPropertyChanged item in PlotsSource.OfType<INotifyPropertyChanged>())
            {
                PropertyChangedEventManager.RemoveHandler(item, OnPlotItemPropertyChanged, PlotStrokePath);
                PropertyChangedEventManager.AddHandler(item, OnPlotItemPropertyChanged, PlotStrokePath);
            }
        }

        private void OnPlotItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _plotArea.InvalidateVisual();
        }

        /// <summary>
        /// Re-reads the data, fits the axes whose adjuster asks for it, and redraws.
        /// </summary>
        private void Refresh()
        {
            if (_refreshing || _plotArea == null)
            {
                return;
            }

            _refreshing = true;
            try
            {
                _series = ReadSeries(DataSource);
                FitAxes();
            }
            finally
            {
                _refreshing = false;
            }

            _plotArea.InvalidateVisual();
            _horizontalPanel.InvalidateMeasure();
            _horizontalPanel.InvalidateVisual();
            _verticalPanel.InvalidateMeasure();
            _verticalPanel.InvalidateVisual();
            foreach (CursorBase cursor in _children.OfType<CursorBase>())
            {
                cursor.OnGraphChanged();
            }
        }

        private static List<IList<Point>> ReadSeries(object dataSource)
        {
            List<IList<Point>> series = new List<IList<Point>>();
            if (dataSource is IEnumerable<Point>)
            {
                series.Add(((IEnumerable<Point>)dataSource).ToList());
                return series;
            }

            IEnumerable outer = dataSource as IEnumerable;
            if (outer == null)
            {
                return series;
            }

            foreach (object inner in outer)
            {
                IList<Point> points = inner as IList<Point>;
                if (points == null && inner is IEnumerable<Point>)
                {
                    points = ((IEnumerable<Point>)inner).ToList();
                }

                if (points == null && inner is IEnumerable<double>)
                {
                    points = ((IEnumerable<double>)inner).Select((y, x) => new Point(x, y)).ToList();
                }

                series.Add(points ?? new List<Point>());
            }

            return series;
        }

        private void FitAxes()
        {
            foreach (AxisDouble axis in Axes)
            {
                if (axis.Adjuster != RangeAdjuster.FitLoosely)
                {
                    continue;
                }

                bool horizontal = axis.Orientation == Orientation.Horizontal;
                if (!horizontal && axis != VerticalAxis)
                {
                    continue;
                }

                double min = double.PositiveInfinity;
                double max = double.NegativeInfinity;
                for (int i = 0; i < _series.Count; i++)
                {
                    foreach (Point point in _series[i])
                    {
                        double value = horizontal ? point.X : point.Y;
                        if (double.IsNaN(value) || double.IsInfinity(value))
                        {
                            continue;
                        }

                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }

                if (min > max)
                {
                    continue;
                }

                Range<double> fitted = FitLoosely(min, max, axis.MajorCount);
                if (fitted != axis.Range)
                {
                    axis.SetCurrentValue(AxisDouble.RangeProperty, fitted);
                }
            }
        }

        /// <summary>
        /// Rounds the data span out to whole steps of a 1-2-5 step size, e.g. 0.13..9.2 in 5
        /// divisions gives 0..10.
        /// </summary>
        private static Range<double> FitLoosely(double min, double max, int divisions)
        {
            if (max - min < 1e-12)
            {
                double pad = Math.Abs(min) > 1e-12 ? Math.Abs(min) * 0.1 : 1;
                min -= pad;
                max += pad;
            }

            double rawStep = (max - min) / Math.Max(1, divisions);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
            double normalized = rawStep / magnitude;
            double step = (normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10) * magnitude;
            return new Range<double>(Math.Floor(min / step) * step, Math.Ceiling(max / step) * step);
        }

        #endregion

        #region used by the plot area, axis panels and cursors

        internal IList<IList<Point>> Series
        {
            get { return _series; }
        }

        internal CartesianPlotArea PlotArea
        {
            get { return _plotArea; }
        }

        internal AxisDouble HorizontalAxis
        {
            get { return Axes.FirstOrDefault(axis => axis.Orientation == Orientation.Horizontal); }
        }

        /// <summary>
        /// The vertical axis shown at the left, which scales every series: the first one.
        /// </summary>
        internal AxisDouble VerticalAxis
        {
            get { return Axes.FirstOrDefault(axis => axis.Orientation == Orientation.Vertical); }
        }

        internal Range<double> GetHorizontalRange()
        {
            AxisDouble axis = HorizontalAxis;
            return axis != null && axis.Range != null ? axis.Range : DataRange(true, -1);
        }

        internal Range<double> GetVerticalRange(int seriesIndex)
        {
            AxisDouble axis = VerticalAxis;
            return axis != null && axis.Range != null ? axis.Range : DataRange(false, seriesIndex);
        }

        internal Range<double> GetRange(AxisDouble axis)
        {
            if (axis != null && axis.Range != null)
            {
                return axis.Range;
            }

            return axis != null && axis.Orientation == Orientation.Vertical ? DataRange(false, -1) : DataRange(true, -1);
        }

        private Range<double> DataRange(bool horizontal, int seriesIndex)
        {
            IEnumerable<Point> points = seriesIndex >= 0 && seriesIndex < _series.Count
                ? _series[seriesIndex]
                : _series.SelectMany(series => series);
            List<double> values = points.Select(point => horizontal ? point.X : point.Y)
                .Where(value => !double.IsNaN(value) && !double.IsInfinity(value)).ToList();
            return values.Count == 0 ? new Range<double>(0, 1) : FitLoosely(values.Min(), values.Max(), 5);
        }

        internal Pen GetPen(int seriesIndex)
        {
            Brush stroke = ReadItemStroke(GetPlotItem(seriesIndex));
            return new Pen(stroke ?? Palette[seriesIndex % Palette.Length], 1);
        }

        /// <summary>
        /// The Y value of a series at X: linear between neighbouring points (points in increasing
        /// X order); NaN where the series has no data there.
        /// </summary>
        internal double ValueAt(int seriesIndex, double x)
        {
            if (seriesIndex < 0 || seriesIndex >= _series.Count)
            {
                return double.NaN;
            }

            IList<Point> points = _series[seriesIndex];
            if (points.Count == 0 || x < points[0].X || x > points[points.Count - 1].X)
            {
                return double.NaN;
            }

            int low = 0;
            int high = points.Count - 1;
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                if (points[middle].X <= x)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            Point a = points[low];
            Point b = points[high];
            if (b.X <= a.X)
            {
                return b.Y;
            }

            return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
        }

        private object GetPlotItem(int seriesIndex)
        {
            IEnumerable source = PlotsSource;
            return source == null ? null : source.Cast<object>().ElementAtOrDefault(seriesIndex);
        }

        private Brush ReadItemStroke(object item)
        {
            string path = PlotStrokePath;
            if (item == null || string.IsNullOrEmpty(path))
            {
                return null;
            }

            PropertyInfo property = item.GetType().GetProperty(path);
            object value = property != null ? property.GetValue(item, null) : null;
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }

            return value as Brush;
        }

        #endregion
    }
}
