/*
 * Lets a detected device be dragged out of the device list as a move. Loaded attaches four Telerik
 * drag handlers to DetectedDeviceListBox, and Unloaded detaches the same four. Drag start packs
 * the item's DeviceInfoModel into a payload and shows it through the DeviceDragTemplate resource
 * in the list's theme. Escape cancels the drag, and a drop that a target accepts closes the menu
 * through the view model.
 */
namespace RentaZa.DAQami.Views.DeviceMenuViews {
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using RentaZa.DAQami.ViewModels;
    using RentaZa.DAQami.ViewModels.DeviceInfoModels;
    using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;
    using QueryContinueDragEventArgs = Telerik.Windows.DragDrop.QueryContinueDragEventArgs;

    public partial class DeviceMenu {
        public DeviceMenu() {
            InitializeComponent();
        }

        /// <summary>
        /// Yields null when the DataContext is not a DeviceMenuViewModel.
        /// </summary>
        private DeviceMenuViewModel ViewModel { get { return DataContext as DeviceMenuViewModel; } }

        private void OnDeviceMenuLoaded(object sender, RoutedEventArgs e) {
            // Adding on Loaded and removing on Unloaded keeps registrations paired, so a view that
            // is loaded again does not stack a second set of handlers.
            DragDropManager.AddDragInitializeHandler(DetectedDeviceListBox, OnDragInitialize);
            DragDropManager.AddGiveFeedbackHandler(DetectedDeviceListBox, OnGiveFeedback);
            DragDropManager.AddQueryContinueDragHandler(DetectedDeviceListBox, OnQueryContinueDrag);
            DragDropManager.AddDragDropCompletedHandler(DetectedDeviceListBox, OnDragDropCompleted);
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e) {
            // With the default cursors off, the DragVisual built in OnDragInitialize is the only
            // drag feedback.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        private void OnDragDropCompleted(object sender, DragDropCompletedEventArgs e) {
            // Only a drop that a target accepted, with any effect but None, closes the menu; a
            // cancelled drag leaves it open.
            if (e.Effects != DragDropEffects.None)
                ViewModel.IsOpen = false;
        }

        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
            // Only Escape forces a cancel; in every other case the drag manager's own decision
            // stands.
            if (e.EscapePressed) {
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        private void OnDragInitialize(object sender, DragInitializeEventArgs e) {
            var source = (FrameworkElement)e.OriginalSource;
            // Only Move is offered, so a target cannot take the device as a copy.
            e.AllowedEffects = DragDropEffects.Move;

            var payload = DragDropPayloadManager.GeneratePayload(null);
            // The element under the pointer carries the list item's DeviceInfoModel as its
            // DataContext, and the cast throws if it holds anything else. Drop targets read the
            // item back by the typeof(DeviceInfoModel) key.
            var deviceInfoModel = (DeviceInfoModel)((FrameworkElement)e.OriginalSource).DataContext;
            payload.SetData(typeof(DeviceInfoModel), deviceInfoModel);

            e.Data = payload;

            var template = this.Resources["DeviceDragTemplate"] as DataTemplate;
            if (template == null)
                throw new InvalidOperationException("Couldn't find DeviceDragTemplate");
            var visual = new DragVisual() { ContentTemplate = template, Content = deviceInfoModel, BorderBrush = Brushes.Transparent, Background = Brushes.Transparent };
            // Copying the source's theme makes the floating visual look like the list it came
            // from.
            var theme = StyleManager.GetTheme(source);
            if (theme != null)
                StyleManager.SetTheme(visual, theme);
            e.DragVisual = visual;
            // The offset is the press point shifted 10 units along X, so a press at (5, 8) gives
            // (15, 8).
            e.DragVisualOffset = new Point(e.RelativeStartPoint.X + 10, e.RelativeStartPoint.Y);

            e.Handled = true;
        }

        private void OnDeviceMenuUnloaded(object sender, RoutedEventArgs e) {
            // Mirrors the four registrations in OnDeviceMenuLoaded.
            DragDropManager.RemoveDragInitializeHandler(DetectedDeviceListBox, OnDragInitialize);
            DragDropManager.RemoveGiveFeedbackHandler(DetectedDeviceListBox, OnGiveFeedback);
            DragDropManager.RemoveQueryContinueDragHandler(DetectedDeviceListBox, OnQueryContinueDrag);
            DragDropManager.RemoveDragDropCompletedHandler(DetectedDeviceListBox, OnDragDropCompleted);
        }
    }
}
