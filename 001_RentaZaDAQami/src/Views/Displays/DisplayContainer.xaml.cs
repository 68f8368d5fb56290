/*
 * Hosts one display and gives its view model two things: a delegate that renders this control to a
 * bitmap at the monitor's pixel scale, and the remove command bound to this control. Drag handles
 * resize it. A mouse press captures the mouse on the handle, each move while captured sets a
 * clamped size from the cursor position, and releasing the button frees the capture. The edge and
 * corner handles also raise OnManualResize when a drag starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Views.Displays
{
    /// <summary>
    /// Interaction logic for DisplayContainer.xaml
    /// </summary>
    public partial class DisplayContainer
    {
        #region Static Fields/Properties

        /// <summary>
        /// Added to the cursor position while dragging, so the edge lands just past the pointer by
        /// the border width; for example, cursor X 300 gives Width 305.
        /// </summary>
        public static readonly Thickness BorderMargin = new Thickness(5);

        #endregion

        #region Constructors

        public DisplayContainer()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders the whole control into a bitmap sized in device pixels. The control has to be in
        /// a shown window, because PresentationSource.FromVisual gives null for a visual that is
        /// not connected to one.
        /// </summary>
        public BitmapSource GetDisplayAsBitmapSource()
        {
            //  I couldn't find any other way to obtain the DPI of the monitor the form is displayed on.
            PresentationSource source = PresentationSource.FromVisual(this);

            //  Determine scaling applied by the PresentationSource (consider system DPI)
            Matrix m = source.CompositionTarget.TransformToDevice;
            // TransformToDevice maps device-independent units to pixels; at 150% scaling M11 and
            // M22 are 1.5, so a 400 x 300 control becomes 600 x 450 pixels.
            Size size = (Size)m.Transform(new Vector(this.ActualWidth, this.ActualHeight));

            //  size may be out of bounds of integer range for images that could be captured
            //  Constrain values to acceptable integer ranges
            int width = (int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (size.Width)));
            int height = (int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (size.Height)));

            // Scaling the 96 DPI base by the same factor (1.5 gives 144 DPI) makes
            // RenderTargetBitmap draw the visual at device scale, so the content fills the pixel
            // size computed above.
            double dpiAdjustedX = PIXEL_DPI_MULTIPLIER * source.CompositionTarget.TransformToDevice.M11;
            double dpiAdjustedY = PIXEL_DPI_MULTIPLIER * source.CompositionTarget.TransformToDevice.M22;

            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, dpiAdjustedX, dpiAdjustedY, PixelFormats.Default);

            rtb.Render(this);
            return rtb;
        }

        /// <summary>
        /// Whenever a DisplayModel becomes the data context, this hands it the capture method as a
        /// delegate and the current remove command, so the view model can trigger both without
        /// holding the view.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.GetDisplayAsBitmapSource = GetDisplayAsBitmapSource;
                ViewModel.RemoveDisplayCommand = RemoveDisplayCommand;
            }
        }

        /// <summary>
        /// Null when the data context is missing or is not a DisplayModel, so every caller checks
        /// it first.
        /// </summary>
        private DisplayModel ViewModel
        {
            get { return DataContext as DisplayModel; }
        }

        #endregion

        #region Additional Event Handlers

        /// <summary>
        /// Starts as a no-op delegate, so it can be invoked with no subscribers, and removing every
        /// added handler still leaves it non-null.
        /// </summary>
        private EventHandler _onManualResize = (param0, param1) => { };

        public event EventHandler OnManualResize
        {
            add { _onManualResize += value; }
            remove { _onManualResize -= value; }
        }

        /// <summary>
        /// Capturing the mouse on the handle keeps move and release events coming to it even when
        /// the pointer outruns the handle. Marking the press handled stops it reaching controls
        /// beneath.
        /// </summary>
        private void OnDisplayResizerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            fe.CaptureMouse();

            _onManualResize(this, EventArgs.Empty);

            e.Handled = true;
        }

        private void OnDisplayResizerPreviewMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            if (fe.IsMouseCaptured)
            {
                // Width follows the cursor within MinWidth and MaxWidth; only the width changes
                // here.
                Width = MathUtils.Clamp(e.GetPosition(this).X + BorderMargin.Right, MinWidth, MaxWidth);
                e.Handled = true;
            }
        }

        private void OnDisplayResizerPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //  End Resize
            FrameworkElement fe = (FrameworkElement)sender;
            // Capture is released only if this handle holds it; any other mouse-up is left
            // unhandled.
            if (fe.IsMouseCaptured)
            {
                fe.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void OnDisplayCornerResizerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            fe.CaptureMouse();

            _onManualResize(this, EventArgs.Empty);

            e.Handled = true;
        }

        /// <summary>
        /// Extra amount added to both width and height during a corner drag, on top of the border
        /// margin; for example, cursor X 300 gives Width 310.
        /// </summary>
        private double CORNER_ADJUSTER_OFFSET = 5;

        private void OnDisplayCornerResizerPreviewMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            if (fe.IsMouseCaptured)
            {
                Width = MathUtils.Clamp(e.GetPosition(this).X + BorderMargin.Right + CORNER_ADJUSTER_OFFSET, MinWidth, MaxWidth);

                // Height goes to the enclosing ListBox rather than this control, with Y measured
                // relative to that ListBox, so a corner drag sizes this display's width and the
                // list's height together.
                ListBox displaysListBox = ControlFinder.FindParent<ListBox>(fe);
                displaysListBox.Height = MathUtils.Clamp(e.GetPosition(displaysListBox).Y + BorderMargin.Bottom + CORNER_ADJUSTER_OFFSET, displaysListBox.MinHeight, displaysListBox.MaxHeight);

                e.Handled = true;
            }
        }

        private void OnDisplayCornerResizerPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //  End Resize
            FrameworkElement fe = (FrameworkElement)sender;
            if (fe.IsMouseCaptured)
            {
                fe.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The row handle starts a drag without raising OnManualResize.
        /// </summary>
        private void OnDisplayRowResizerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            fe.CaptureMouse();

            e.Handled = true;
        }

        private void OnDisplayRowResizerPreviewMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            if (fe.IsMouseCaptured)
            {
                ListBox displaysListBox = ControlFinder.FindParent<ListBox>(fe);

                double heightPosition = e.GetPosition(displaysListBox).Y + BorderMargin.Bottom;
                // The lower bound is 1 rather than the ListBox's MinHeight, unlike the corner
                // handle, which clamps to MinHeight.
                displaysListBox.Height = MathUtils.Clamp(heightPosition, 1, displaysListBox.MaxHeight);

                e.Handled = true;
            }
        }

        private void OnDisplayRowResizerPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //  End Resize
            FrameworkElement fe = (FrameworkElement)sender;
            if (fe.IsMouseCaptured)
            {
                fe.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        #endregion

        #region Event Handler Functions

        public ICommand RemoveDisplayCommand
        {
            get { return (ICommand)GetValue(RemoveDisplayCommandProperty); }
            set { SetValue(RemoveDisplayCommandProperty, value); }
        }

        /// <summary>
        /// A change to this property runs the callback below, which forwards the new command to the
        /// current view model.
        /// </summary>
        private static readonly DependencyProperty RemoveDisplayCommandProperty = DependencyProperty.Register("RemoveDisplayCommand", typeof(ICommand), typeof(DisplayContainer), new PropertyMetadata(OnRemoveDisplayCommandChanged));

        private static void OnRemoveDisplayCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayContainer control = (DisplayContainer)d;
            if (control.ViewModel != null)
                control.ViewModel.RemoveDisplayCommand = (ICommand)e.NewValue;
        }
    #endregion

        #region Constants
        private const double PIXEL_DPI_MULTIPLIER = 96;
        #endregion

        /// <summary>
        /// Pushes the command again once loaded; if the command was set before a DisplayModel was
        /// the data context, the change callback had no view model to update.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.RemoveDisplayCommand = RemoveDisplayCommand;
        }


    }
}
