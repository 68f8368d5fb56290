/*
 * Lets a display type be dragged from the menu list as a copy. Loaded registers drag-initialize
 * and query-continue handlers on _displayMenuListBox, and Unloaded removes them. Starting a drag
 * closes the menu at once and puts the item's DataContext in the payload under the DisplayType
 * key.
 */
namespace RentaZa.DAQami.Views {
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using RentaZa.DAQami.ViewModels;
    using RentaZa.DAQami.ViewModels.Displays;
    using QueryContinueDragEventArgs = Telerik.Windows.DragDrop.QueryContinueDragEventArgs;

    public partial class DisplayMenu {
        public DisplayMenu() {
            InitializeComponent();
        }

        private void OnDisplayMenuLoaded(object sender, RoutedEventArgs e) {
            var listBox = _displayMenuListBox;
            // Passing true runs the handler even for events the list box has already marked
            // handled.
            DragDropManager.AddDragInitializeHandler(listBox, OnDragInitialize, true);
            DragDropManager.AddQueryContinueDragHandler(listBox, OnQueryContinueDrag);
        }

        private void OnDisplayMenuUnloaded(object sender, RoutedEventArgs e) {
            var listBox = _displayMenuListBox;
            DragDropManager.RemoveDragInitializeHandler(listBox, OnDragInitialize);
            DragDropManager.RemoveQueryContinueDragHandler(listBox, OnQueryContinueDrag);
        }

        private DisplayMenuViewModel ViewModel { get { return DataContext as DisplayMenuViewModel; } }

        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
            if (e.EscapePressed) {
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        private void OnDragInitialize(object sender, DragInitializeEventArgs e) {
            // The menu closes as soon as a drag starts, before any drop happens.
            ViewModel.IsOpen = false;

            // Copy leaves the display type in the menu, so it can be dragged out again.
            e.AllowedEffects = DragDropEffects.Copy;

            var data = DragDropPayloadManager.GeneratePayload(null);
            // The DataContext is stored without a cast, so the DisplayType key names what targets
            // ask for, not a checked type.
            var displayType = ((FrameworkElement)e.OriginalSource).DataContext;
            data.SetData(typeof(DisplayType), displayType);

            e.Data = data;

            e.Handled = true;
        }
    }
}
