/*
 * Draws one marker beside a graph's plot area for each DigitalChannelModel in the bound Traces
 * list, stacking the markers top to bottom in the same order as the list. The markers are shapes
 * on the templated PART_Canvas, and each one is filled with its channel's Color. When Graph is
 * set, the control listens for the graph's Loaded event and then finds the graph's PART_PlotArea.
 * Layout needs both the canvas and the plot area. After that, changes to the Traces list and to
 * the plot area's height rebuild every marker, while a change in width only moves them sideways.
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.Displays.GraphHelpers;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace RentaZa.DAQami.Controls
{
    public class GraphOverlay : Control
    {
        #region private fields

        /// <summary>
        /// Gap in DIP between the plot area's right edge and each marker's left edge.
        /// </summary>
        private const double MARKER_LEFT_PADDING = 2;
        /// <summary>
        /// Thickness of each marker's top and bottom bars and of its vertical stem; the half value
        /// centres the stem on the marker's midline.
        /// </summary>
        private const double LINE_WIDTH = 3;
        private const double HALF_LINE_WIDTH = LINE_WIDTH / 2;

        /// <summary>
        /// Comes from the template in OnApplyTemplate and holds only marker shapes, because every
        /// rebuild clears all of its children.
        /// </summary>
        private Canvas _canvas;
        /// <summary>
        /// Set only when the graph raises Loaded, and cleared when the graph unloads or is
        /// replaced; while it is null, rebuilding and repositioning do nothing.
        /// </summary>
        private CartesianPlotArea _plotArea;

        #endregion private fields

        #region public fields

        public static readonly DependencyProperty GraphProperty =
            DependencyProperty.Register("Graph", typeof(Graph), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(OnGraphChanged));

        /// <summary>
        /// The list may hold any objects; only DigitalChannelModel items get a marker.
        /// </summary>
        public static DependencyProperty TracesProperty;

        #endregion public fields

        static GraphOverlay()
        {
            TracesProperty = DependencyProperty.Register("Traces", typeof(IList), typeof(GraphOverlay),
                    new PropertyMetadata(OnTracesPropertyChanged));

            // Makes WPF use the default style keyed on this type, which has to provide a template
            // with a Canvas named PART_Canvas.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphOverlay), new FrameworkPropertyMetadata(typeof(GraphOverlay)));
        }

        #region public properties

        public Graph Graph
        {
            get { return (Graph)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        /// <summary>
        /// Weak event managers are used so that the graph's events do not keep this overlay alive.
        /// </summary>
        private static void OnGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphOverlay overlay = (GraphOverlay)d;
            Graph oldGraph = (Graph)e.OldValue;
            Graph newGraph = (Graph)e.NewValue;

            if (oldGraph != null)
            {
                WeakEventManager<Graph, RoutedEventArgs>.RemoveHandler(oldGraph, "Loaded", overlay.OnGraphLoaded);
                WeakEventManager<Graph, RoutedEventArgs>.RemoveHandler(oldGraph, "Unloaded", overlay.OnGraphUnloaded);

                // The cached plot area belongs to the old graph, so it is dropped here; the new
                // graph's plot area is looked up only when that graph raises Loaded.
                if (overlay._plotArea != null)
                {
                    WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(overlay._plotArea, "SizeChanged", overlay.OnPlotAreaSizeChanged);
                    overlay._plotArea = null;
                }
            }

            if (newGraph != null)
            {
                WeakEventManager<Graph, RoutedEventArgs>.AddHandler(newGraph, "Loaded", overlay.OnGraphLoaded);
                WeakEventManager<Graph, RoutedEventArgs>.AddHandler(newGraph, "Unloaded", overlay.OnGraphUnloaded);
            }
        }

        public IList Traces
        {
            get { return (IList)GetValue(TracesProperty); }
            set { SetValue(TracesProperty, value); }
        }

        #endregion public properties

        #region private methods

        private static void OnTracesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphOverlay overlay = (GraphOverlay)d;
            
            // Rebuilds before swapping subscriptions; a list that does not raise collection
            // changes updates the markers only when the property itself is assigned again.
            overlay.RebuildMarkers();

            if (e.OldValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.RemoveHandler((INotifyCollectionChanged)e.OldValue, overlay.OnTracesCollectionChanged);
            }

            if (e.NewValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.AddHandler((INotifyCollectionChanged)e.NewValue, overlay.OnTracesCollectionChanged);
            }
        }

        private void OnTracesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildMarkers();
        }

        private void RebuildMarkers()
        {
            if (_canvas == null || _plotArea == null)
            {
                return;
            }

            // Items of other types are skipped here but still keep their place in the list, so
            // marker order follows the order of the digital channels only.
            List<DigitalChannelModel> digitalChannels = new List<DigitalChannelModel>();
            if (Traces != null)
            {
                foreach (object item in Traces)
                {
                    if (item is DigitalChannelModel)
                    {
                        digitalChannels.Add((DigitalChannelModel)item);
                    }
                }
            }

            // Clearing before the count check means an empty list leaves no markers; the loop
            // below then never runs, so the infinite sizes that come from dividing by zero are
            // never used.
            _canvas.Children.Clear();

            // Each channel gets an equal band of the plot height: 70% of the band for the marker
            // and 30% for the gap, split half above and half below.
            int count = digitalChannels.Count;
            double shapeSpacing = 0.3 / count;
            double shapeHeight = 0.7 / count;

            // margins in DIP (_canvas.ActualHeight doesn't always match ScreenHeight)
            Point translatedTop = _plotArea.TranslatePoint(new Point(0, 0), _canvas);
            // The plot area's corners are mapped into canvas coordinates, so the markers line up
            // even when the canvas and the plot area are offset or scaled differently.
            Point translatedBottom = _plotArea.TranslatePoint(
                new Point(_plotArea.ActualWidth, _plotArea.ActualHeight), _canvas);

            for (int i = 0; i < digitalChannels.Count; i++)
            {
                DigitalChannelModel channel = digitalChannels[i];
                // With 2 channels the spacing is 0.15 and the height is 0.35, so the markers start
                // at 0.075 and 0.575 of the plot height and end at 0.425 and 0.925.
                double pos = shapeSpacing * (i + 0.5) + shapeHeight * i;
                
                // Markers are 8 DIP wide, and their height scales with the plot area's height.
                FrameworkElement shape = BuildMarker(channel, 8, shapeHeight * _plotArea.ActualHeight);
                Canvas.SetTop(shape, (pos * _plotArea.ActualHeight) + translatedTop.Y);
                Canvas.SetLeft(shape, translatedBottom.X + MARKER_LEFT_PADDING);
                _canvas.Children.Add(shape);
            }

        }

        private static FrameworkElement BuildMarker(ChannelModel channel, double width, double height)
        {
            // build a shape that represents the digital waveform
            // parameters:
            //   channel = used for setting fill (color)
            //   width, height = the dimensions of the overall shape

            Polygon shape = new Polygon();
            // The white stroke outlines the coloured fill.
            shape.Stroke = Brushes.White;

            // Binding the fill to the channel's Color means a colour change repaints the marker
            // without a rebuild.
            Binding binding = new Binding();
            binding.Source = channel;
            binding.Path = new PropertyPath("Color");
            BindingOperations.SetBinding(shape, Polygon.FillProperty, binding);

            double halfWidth = width / 2;

            // The points trace an I-beam: a full-width top bar and bottom bar LINE_WIDTH thick,
            // joined by a centred stem LINE_WIDTH wide.
            shape.Points = new PointCollection { 
                new Point(0, 0), 
                new Point(width, 0),
                new Point(width, LINE_WIDTH),
                new Point(halfWidth + HALF_LINE_WIDTH, LINE_WIDTH),
                new Point(halfWidth + HALF_LINE_WIDTH, height - LINE_WIDTH),
                new Point(width, height - LINE_WIDTH), 
                new Point(width, height), 
                new Point(0, height), 
                new Point(0, height - LINE_WIDTH), 
                new Point(halfWidth - HALF_LINE_WIDTH, height - LINE_WIDTH),
                new Point(halfWidth - HALF_LINE_WIDTH, LINE_WIDTH),
                new Point(0, LINE_WIDTH),
                new Point(0, 0) // close the polygon
            };

            return shape;
        }

        private void OnGraphLoaded(object sender, RoutedEventArgs e)
        {
            Graph graph = (Graph)sender;
            // Searches the graph's visual tree for the CartesianPlotArea named PART_PlotArea.
            _plotArea = ControlFinder.FindChild<CartesianPlotArea>(graph,
                plot => plot.Name == "PART_PlotArea");

            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(_plotArea, "SizeChanged", OnPlotAreaSizeChanged);
            RebuildMarkers();
        }

        private void OnGraphUnloaded(object sender, RoutedEventArgs e)
        {
            if (_plotArea != null)
            {
                WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(_plotArea, "SizeChanged", OnPlotAreaSizeChanged);
                _plotArea = null;
            }
        }

        private void OnPlotAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A height change affects the size and position of every marker, so all are rebuilt;
            // if the height and width both change, the rebuild also fixes the horizontal position.
            if (e.PreviousSize.Height != e.NewSize.Height)
            {
                RebuildMarkers();
            }
            else if (e.PreviousSize.Width != e.NewSize.Width)
            {
                UpdateMarkersLeftPadding();
            }
        }

        private void UpdateMarkersLeftPadding()
        {
            if (_canvas == null || _plotArea == null)
            {
                return;
            }

            // Only the right edge is needed, because a width change moves the markers sideways but
            // leaves their vertical layout unchanged.
            Point translatedBottom = _plotArea.TranslatePoint(
                new Point(_plotArea.ActualWidth, _plotArea.ActualHeight), _canvas);

            foreach (UIElement child in _canvas.Children)
            {
                Canvas.SetLeft(child, translatedBottom.X + MARKER_LEFT_PADDING);
            }
        }

        #endregion private methods

        #region overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This does not rebuild the markers, so they appear at the next Traces change, graph
            // Loaded event or plot height change; a missing part leaves _canvas null and layout
            // does nothing.
            _canvas = (Canvas)GetTemplateChild("PART_Canvas");
        }

        #endregion overrides
    }
}
