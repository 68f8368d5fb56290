using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RentaZa.DAQami.Helpers;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using Cursor = NationalInstruments.Controls.Cursor;

namespace RentaZa.DAQami.Controls
{
    /// <summary>
    /// Overlay that shows a clickable button with an arrow at the left or right edge of the graph's
    /// plot area while the bound cursor lies outside the visible X range.
    /// </summary>
    public class CursorArrow : Control
    {
        /// <summary>
        /// Gap in device-independent units between the button and the plot edge, also used as the
        /// margin around the button text.
        /// </summary>
        private const double ARROW_PADDING = 3;

        /// <summary>
        /// The render surface for the cursor arrow button.
        /// </summary>
        private Canvas _canvas;

        /// <summary>
        /// The actual cartesian plot area of the graph control.
        /// </summary>
        private CartesianPlotArea _plotArea;

        /// <summary>
        /// The actual button shown over the plot area.
        /// </summary>
        private FrameworkElement _cursorElement;

        /// <summary>
        /// The actual content shown in the button.
        /// </summary>
        private TextBlock _cursorText;

        /// <summary>
        /// The actual content shown in the button.
        /// </summary>
        private ContentPresenter _cursorArrow;

        /// <summary>
        /// The actual button shown over the plot area.
        /// </summary>
        private Button _cursorButton;

        /// <summary>
        /// True while the left mouse button is held on the cursor; the button stays hidden during a
        /// drag so it does not flicker at the edges.
        /// </summary>
        private bool _cursorMouseMoving;


        /// <summary>
        /// Shared descriptor used to watch the cursor's Visibility, which has no change event of
        /// its own. AddValueChanged holds a strong reference, so every add must be paired with a
        /// remove.
        /// </summary>
        private static readonly DependencyPropertyDescriptor _cursorVisibilityPropertyDescriptor =
            DependencyPropertyDescriptor.FromProperty(CursorBase.VisibilityProperty, typeof (CursorBase));

        /// <summary>
        /// Allows graph to be bound to the control.
        /// </summary>
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof (Graph),
            typeof (CursorArrow), new FrameworkPropertyMetadata(OnGraphChanged));

        /// <summary>
        /// Allows graph cursor to be bound to the control.
        /// </summary>
        public static readonly DependencyProperty GraphCursorProperty =
            DependencyProperty.Register("GraphCursor", typeof (Cursor), typeof (CursorArrow),
                new FrameworkPropertyMetadata(OnCursorChanged));

        /// <summary>
        /// Allows command to be bound to the control.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
            typeof (ICommand), typeof (CursorArrow), new FrameworkPropertyMetadata(OnCommandChanged));

        /// <summary>
        /// Allows command parameter to be bound to the control.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof (object), typeof (CursorArrow),
            new FrameworkPropertyMetadata(OnCommandParameterChanged));

        /// <summary>
        /// Allows the data template for the arrow to be set.
        /// </summary>
        public static readonly DependencyProperty ArrowTemplateProperty = DependencyProperty.Register("ArrowTemplate",
            typeof (DataTemplate), typeof (CursorArrow), new FrameworkPropertyMetadata(OnArrowTemplateChanged));



        /// <summary>
        /// Allows the arrow location to be set.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register("Placement",
            typeof (Location), typeof (CursorArrow), new FrameworkPropertyMetadata(OnLocationChanged));

        /// <summary>
        /// The possible placements of the arrow.
        /// </summary>
        public enum Location
        {
            /// <summary>
            /// The arrow is positioned to the top of the plot area.
            /// </summary>
            Top,
            /// <summary>
            /// The arrow is positioned to the bottom of the plot area.
            /// </summary>
            Bottom
        }

        /// <summary>
        /// Allows the button text to be set.
        /// </summary>
        public static readonly DependencyProperty CursorTextProperty = DependencyProperty.Register("CursorText",
            typeof (string), typeof (CursorArrow), new FrameworkPropertyMetadata(OnCursorTextChanged));

        /// <summary>
        /// Allows the button style to be set.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof (Style), typeof (CursorArrow),
                new FrameworkPropertyMetadata(OnButtonStyleChanged));

        /// <summary>
        /// Ties the control to its default style, which must supply a Canvas named PART_Canvas or
        /// no button is ever built.
        /// </summary>
        static CursorArrow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (CursorArrow), new FrameworkPropertyMetadata(typeof (CursorArrow)));
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="CursorArrow" />
        /// </summary>
        public CursorArrow()
        {
            // Visibility tracking is attached only while loaded, so the descriptor's strong
            // reference does not keep an unloaded control alive.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (GraphCursor != null)
            {
                // This pairs with the removal in OnUnloaded and with the IsLoaded checks in
                // OnCursorChanged, which keep exactly one subscription per loaded cursor.
                _cursorVisibilityPropertyDescriptor.AddValueChanged(GraphCursor, OnCursorVisibilityChanged);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (GraphCursor != null)
            {
                _cursorVisibilityPropertyDescriptor.RemoveValueChanged(GraphCursor, OnCursorVisibilityChanged);
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Gets or sets the graph control to be hosting the cursor.
        /// </summary>
        /// <value>
        /// The <see cref="Graph"/> control.
        /// </value>
        public Graph Graph
        {
            get { return (Graph) GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        /// <summary>
        /// Moves the Loaded and Unloaded handlers to the new graph. The plot area is only looked up
        /// in OnGraphLoaded, so a graph that is already loaded shows no arrow until its next Loaded
        /// event.
        /// </summary>
        private static void OnGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow) d;
            Graph oldValue = (Graph) e.OldValue;
            Graph newValue = (Graph) e.NewValue;

            if (oldValue != null)
            {
                WeakEventManager<Graph, RoutedEventArgs>.RemoveHandler(oldValue, "Loaded", cursorArrow.OnGraphLoaded);
                WeakEventManager<Graph, RoutedEventArgs>.RemoveHandler(oldValue, "Unloaded", cursorArrow.OnGraphUnloaded);
                // The cached plot area belongs to the old graph, so it is dropped here or
                // UpdateArrow would keep measuring against it.
                if (cursorArrow._plotArea != null)
                {
                    WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(cursorArrow._plotArea, "SizeChanged",
                        cursorArrow.OnPlotAreaSizeChanged);
                    cursorArrow._plotArea = null;
                }
            }
            if (newValue != null)
            {
                // Weak handlers keep a long-lived graph from holding this control alive.
                WeakEventManager<Graph, RoutedEventArgs>.AddHandler(newValue, "Loaded", cursorArrow.OnGraphLoaded);
                WeakEventManager<Graph, RoutedEventArgs>.AddHandler(newValue, "Unloaded", cursorArrow.OnGraphUnloaded);
            }
        }

        /// <summary>
        /// Gets or sets the graph cursor.
        /// </summary>
        /// <value>
        /// The graph cursor.
        /// </value>
        public Cursor GraphCursor
        {
            get { return (Cursor) GetValue(GraphCursorProperty); }
            set { SetValue(GraphCursorProperty, value); }
        }

        /// <summary>
        /// Moves the mouse, position and visibility handlers from the old cursor to the new one,
        /// then redraws for the new cursor.
        /// </summary>
        private static void OnCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow)d;
            Cursor oldValue = (Cursor)e.OldValue;
            Cursor newValue = (Cursor)e.NewValue;

            if (oldValue != null)
            {
                WeakEventManager<Cursor, MouseButtonEventArgs>.RemoveHandler(oldValue, "PreviewMouseDown", cursorArrow.OnCursorPreviewMouseDown);
                WeakEventManager<Cursor, MouseButtonEventArgs>.RemoveHandler(oldValue, "PreviewMouseUp", cursorArrow.OnCursorPreviewMouseUp);
                WeakEventManager<Cursor, EventArgs>.RemoveHandler(oldValue, "PositionChanged", cursorArrow.OnCursorPositionChanged);

                // The visibility handler exists only while the control is loaded; without this
                // check the remove would be unbalanced and the add would duplicate the one made in
                // OnLoaded.
                if (cursorArrow.IsLoaded)
                {
                    _cursorVisibilityPropertyDescriptor.RemoveValueChanged(oldValue, cursorArrow.OnCursorVisibilityChanged);
                }
            }

            if (newValue != null)
            {
                WeakEventManager<Cursor, MouseButtonEventArgs>.AddHandler(newValue, "PreviewMouseDown", cursorArrow.OnCursorPreviewMouseDown);
                WeakEventManager<Cursor, MouseButtonEventArgs>.AddHandler(newValue, "PreviewMouseUp", cursorArrow.OnCursorPreviewMouseUp);
                WeakEventManager<Cursor, EventArgs>.AddHandler(newValue, "PositionChanged", cursorArrow.OnCursorPositionChanged);

                if (cursorArrow.IsLoaded)
                {
                    _cursorVisibilityPropertyDescriptor.AddValueChanged(newValue, cursorArrow.OnCursorVisibilityChanged);
                }
            }

            cursorArrow.UpdateArrow();
        }

        private void OnCursorVisibilityChanged(object sender, EventArgs e)
        {
            UpdateArrow();
        }

        private void OnCursorPositionChanged(object sender, EventArgs e)
        {
            UpdateArrow();
        }

        /// <summary>
        /// Only the left button ends a drag, which matches OnCursorPreviewMouseDown.
        /// </summary>
        private void OnCursorPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _cursorMouseMoving = false;
                UpdateArrow();
            }
        }

        private void OnCursorPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _cursorMouseMoving = true;
                UpdateArrow();
            }
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// A command set before the template is applied is not lost, because BuildCursorElement
        /// reads Command when it creates the button.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow) d;
            ICommand oldValue = (ICommand) e.OldValue;
            ICommand newValue = (ICommand) e.NewValue;

            if (cursorArrow._cursorButton != null)
            {
                cursorArrow._cursorButton.Command = newValue;
            }
        }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        /// <value>
        /// The command parameter.
        /// </value>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// The parameter is forwarded to a button that already exists. BuildCursorElement copies
        /// CommandParameter, so a value set earlier also reaches a newly built button.
        /// </summary>
        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow) d;
            object oldValue = e.OldValue;
            object newValue = e.NewValue;

            if (cursorArrow._cursorButton != null)
            {
                cursorArrow._cursorButton.CommandParameter = newValue;
            }
        }

        /// <summary>
        /// Gets or sets the arrow template.
        /// </summary>
        /// <value>
        /// The arrow template.
        /// </value>
        public DataTemplate ArrowTemplate
        {
            get { return (DataTemplate) GetValue(ArrowTemplateProperty); }
            set { SetValue(ArrowTemplateProperty, value); }
        }

        private static void OnArrowTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow) d;
            DataTemplate oldValue = (DataTemplate) e.OldValue;
            DataTemplate newValue = (DataTemplate) e.NewValue;
            cursorArrow.OnArrowTemplateChanged(oldValue, newValue);
        }

        /// <summary>
        /// Takes action when the arrow template dependency property is changed.
        /// </summary>
        /// <param name="oldArrowTemplate">The old arrow template.</param>
        /// <param name="newArrowTemplate">The new arrow template.</param>
        private void OnArrowTemplateChanged(DataTemplate oldArrowTemplate, DataTemplate newArrowTemplate)
        {
            BuildCursorElement();
        }


        /// <summary>
        /// Places or hides the button. It does nothing until the canvas, the plot area and the
        /// cursor are all present. Any _canvas that is set has also been through
        /// BuildCursorElement, so _cursorElement is not null from here on.
        /// </summary>
        private void UpdateArrow()
        {
            if (_canvas == null || _plotArea == null || GraphCursor == null)
            {
                return;
            }

            if (_cursorMouseMoving)
            {
                _cursorElement.Visibility = Visibility.Collapsed;
                return;
            }

            if (GraphCursor.Visibility == Visibility.Visible)
            {
                // The position is relative to the plot area: X from 0 to 1 is on screen, below 0
                // is off the left edge and above 1 is off the right edge.
                Point cursorPoint = GraphCursor.GetRelativePosition();

                if (cursorPoint.X < 0)
                {
                    _cursorElement.Visibility = Visibility.Visible;
                    Point upperLeft = _plotArea.TranslatePoint(new Point(0, 0), _canvas);
                    Point lowerRight = _plotArea.TranslatePoint(new Point(_plotArea.ActualWidth, _plotArea.ActualHeight), _canvas);
                    // The left arrow uses the template as drawn, arrow first and then text, so any
                    // earlier rotation is cleared.
                    _cursorArrow.RenderTransform = null;
                    Grid.SetColumn(_cursorArrow, 0);
                    Grid.SetColumn(_cursorText, 1);
                    double cursorHorizontalPosition = upperLeft.X + ARROW_PADDING;
                    Canvas.SetLeft(_cursorElement, cursorHorizontalPosition);
                    double cursorVerticalPosition = GetCursorTop(upperLeft);
                    Canvas.SetTop( _cursorElement, cursorVerticalPosition);
                }
                else if (cursorPoint.X > 1)
                {
                    _cursorElement.Visibility = Visibility.Visible;
                    Point upperLeft = _plotArea.TranslatePoint(new Point(0, 0), _canvas);
                    Point lowerRight = _plotArea.TranslatePoint(new Point(_plotArea.ActualWidth, _plotArea.ActualHeight), _canvas);
                    // The right arrow is the same template rotated 180 degrees about its centre,
                    // with the arrow moved after the text so it points outward.
                    _cursorArrow.RenderTransform = new RotateTransform(180, _cursorArrow.ActualWidth / 2, _cursorArrow.ActualHeight / 2);
                    Grid.SetColumn(_cursorArrow, 1);
                    Grid.SetColumn(_cursorText, 0);
                    // Right-aligns the button inside the plot area, which depends on a measured
                    // ActualWidth; before the first layout this is 0 and the button can overhang
                    // the edge.
                    double cursorHorizontalPosition = lowerRight.X - _cursorElement.ActualWidth - ARROW_PADDING;
                    Canvas.SetLeft(_cursorElement, cursorHorizontalPosition);
                    double cursorVerticalPosition = GetCursorTop(upperLeft);
                    Canvas.SetTop(_cursorElement, cursorVerticalPosition);
                }
                else
                {
                    _cursorElement.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _cursorElement.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Centres the button vertically at one third of the plot height for Top, or two thirds for
        /// Bottom. For example, a height of 300 at Y=10 with a 30-high button gives 100+10-15=95
        /// for Top.
        /// </summary>
        private double GetCursorTop(Point plotAreaUpperLeft)
        {
            double cursorVerticalPosition;
            if (Placement == Location.Top)
            {
                cursorVerticalPosition = ((_plotArea.ActualHeight/3) + plotAreaUpperLeft.Y) -
                                         (_cursorElement.ActualHeight/2);
            }
            else
            {
                cursorVerticalPosition = ((_plotArea.ActualHeight*2/3) + plotAreaUpperLeft.Y) -
                                         (_cursorElement.ActualHeight/2);
            }
            return cursorVerticalPosition;
        }

        /// <summary>
        /// Gets or sets the placement location of the cursor arrow.
        /// </summary>
        /// <value>
        /// The  <see cref="Location"/> of the cursor arrow.
        /// </value>
        public Location Placement
        {
            get { return (Location) GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow)d;
            Location oldValue = (Location)e.OldValue;
            Location newValue = (Location)e.NewValue;
            cursorArrow.UpdateArrow();
        }

        /// <summary>
        /// Gets or sets the cursor text.
        /// </summary>
        /// <value>
        /// The cursor text.
        /// </value>
        public string CursorText
        {
            get { return (string) GetValue(CursorTextProperty); }
            set { SetValue(CursorTextProperty, value); }
        }

        private static void OnCursorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow cursorArrow = (CursorArrow) d;
            cursorArrow.BuildCursorElement();
        }

        private void OnGraphLoaded(object sender, RoutedEventArgs e)
        {
            Graph graph = (Graph)sender;
            // Finds the plot area by its template part name. A null result would make the
            // SizeChanged registration below fail.
            _plotArea = ControlFinder.FindChild<CartesianPlotArea>(graph, plot => plot.Name == "PART_PlotArea");
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(_plotArea, "SizeChanged", OnPlotAreaSizeChanged);

            UpdateArrow();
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
            // Only real size changes reposition the button, because its placement depends on
            // ActualWidth and ActualHeight.
            if (e.PreviousSize.Height != e.NewSize.Height || e.PreviousSize.Width != e.NewSize.Width)
            {
                UpdateArrow();
            }
        }

        /// <summary>
        /// Replaces the button on the canvas with a new one built from the current template, text,
        /// style and command. It is called again whenever the template or text changes.
        /// </summary>
        private void BuildCursorElement()
        {
            if (_canvas == null) return;

            if(_cursorElement != null) _canvas.Children.Remove(_cursorElement);

            Grid innerGrid = new Grid();
            // A transparent background makes the whole grid, including the gaps, respond to
            // clicks.
            innerGrid.Background = Brushes.Transparent;

            innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            ContentPresenter arrow = new ContentPresenter();
            arrow.ContentTemplate = ArrowTemplate;
            arrow.VerticalAlignment = VerticalAlignment.Center;
            innerGrid.Children.Add(arrow);
            Grid.SetColumn(arrow, 0);

            TextBlock text = new TextBlock();
            text.Text = CursorText;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Margin = new Thickness(ARROW_PADDING);
            innerGrid.Children.Add(text);
            Grid.SetColumn(text, 1);

            Button button = new Button();
            button.Style = ButtonStyle;
            button.Content = innerGrid;
            button.Command = Command;
            button.CommandParameter = CommandParameter;
      
            _cursorElement = button;
            _cursorButton = button;
            _cursorArrow = arrow;
            _cursorText = text;
            _canvas.Children.Add(_cursorElement);
            UpdateArrow();
        }

        /// <summary>
        /// Gets or sets the button style.
        /// </summary>
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        private static void OnButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorArrow source = (CursorArrow)d;
            Style oldValue = (Style)e.OldValue;
            Style newValue = (Style)e.NewValue;

            // The style is only read in BuildCursorElement, so changing it later does not restyle
            // the existing button.
            source.UpdateArrow();
        }


        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The cast fails if PART_Canvas is not a Canvas; if the part is missing, _canvas is
            // null and no button is built.
            _canvas = (Canvas) GetTemplateChild("PART_Canvas");

            BuildCursorElement();
        }
        #endregion
    }
}
