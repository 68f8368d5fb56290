/*
 * Code-behind for the main window, which opens and closes a device pane and controls how the
 * window shuts down. On construction it subscribes to the open and close device-panel events,
 * which are delivered on the UI thread. Each handler animates the first grid column's MaxWidth.
 * Opening grows it to the width recorded at load, and closing shrinks it to the expander's width.
 * Moving the window publishes ClosePopupsEvent. Closing is deferred to the view model, and the
 * window's placement is saved only on the confirmed second pass.
 */
namespace RentaZa.DAQami.Views
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using RentaZa.DAQami.ViewModels;
    using Microsoft.Practices.Prism.Events;
    using Telerik.Windows.Controls;
    using DragDrop;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const double STEP_BY_STEP_HEIGHT = 200.0;

        /// <summary>
        /// First column's width as laid out at load, used as the reopen target; it stays 0 when the
        /// grid has no columns.
        /// </summary>
        private double _devicePaneWidth;
        /// <summary>
        /// Set only after the view model approves closing, so the next Closing pass saves placement
        /// and lets the window close.
        /// </summary>
        private bool _closingConfirmed;
        private FileDropTarget _fileDropTarget;

        public MainWindow()
        {
            this.InitializeComponent();
            this.CompositeEventAggregator.GetEvent<OpenDevicePanelEvent>().Subscribe(this.OnOpenDevicePanel, ThreadOption.UIThread);
            this.CompositeEventAggregator.GetEvent<CloseDevicePanelEvent>().Subscribe(this.OnCloseDevicePanel, ThreadOption.UIThread);
            this._fileDropTarget = new FileDropTarget(this);
        }

        private CompositeEventAggregator CompositeEventAggregator { get { return CompositeEventAggregator.Instance; } }

        MainWindowViewModel ViewModel
        {
            get { return this.DataContext as MainWindowViewModel; }
        }

        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DeviceConfigDisplayGrid.ColumnDefinitions.Count > 0)
            {
                this._devicePaneWidth = this.DeviceConfigDisplayGrid.ColumnDefinitions[0].ActualWidth;
            }

            // Placement is restored before the view model is told the window has loaded.
            App.Services.Preferences.WindowLocation.Value.RestorePlacement(this);
            this.ViewModel.WindowLoaded();
        }

        private void OnMainWindowLocationChanged(object sender, EventArgs e)
        {
            this.CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Publish(null);
        }

        private async void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (this._closingConfirmed)
            {
                App.Services.Preferences.WindowLocation.Value.SavePlacement(this);
                return;
            }

            // Cancel synchronously, because the handler returns at the first await before the view
            // model has answered.
            e.Cancel = true;
            bool resume = await ViewModel.Close();
            if (resume)
            {
                this._closingConfirmed = true;
                // Yield so that Close runs after this Closing handler has returned, since WPF
                // rejects Close while the window is still closing.
                await Task.Yield();
                this.Close();
            }
        }

        private void OnOpenDevicePanel(object notUsed)
        {
            ColumnDefinition columnDefinition = this.DeviceConfigDisplayGrid.ColumnDefinitions[0];
            // Grows the column only when it is narrower than the recorded width, e.g. 40 to 300
            // over 0.4 seconds.
            if (columnDefinition != null && columnDefinition.ActualWidth < this._devicePaneWidth)
            {
                DoubleAnimation xAnim = new DoubleAnimation();
                xAnim.From = columnDefinition.ActualWidth;
                xAnim.To = this._devicePaneWidth;
                xAnim.Duration = new Duration(TimeSpan.FromSeconds(.4));
                xAnim.AutoReverse = false;
                // The animation holds its end value, so MaxWidth stays clamped until the next
                // animation replaces it.
                columnDefinition.BeginAnimation(ColumnDefinition.MaxWidthProperty, xAnim);
            }
        }

        private void OnCloseDevicePanel(object notUsed)
        {
            ColumnDefinition columnDefinition = this.DeviceConfigDisplayGrid.ColumnDefinitions[0];
            if (columnDefinition != null)
            {
                DoubleAnimation xAnim = new DoubleAnimation();
                xAnim.From = columnDefinition.ActualWidth;
                // Shrinks to the expander's width so the expander stays visible; this runs even if
                // the pane is already collapsed.
                xAnim.To = (double) this.DevicePanelExpander.ActualWidth;
                xAnim.Duration = new Duration(TimeSpan.FromSeconds(.4));
                xAnim.AutoReverse = false;
                columnDefinition.BeginAnimation(ColumnDefinition.MaxWidthProperty, xAnim);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        private static readonly bool _isDesignTime = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
