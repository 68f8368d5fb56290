namespace RentaZa.DAQami.Views.Displays
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using RentaZa.DAQami.Helpers;
    using RentaZa.DAQami.ViewModels;
    using RentaZa.DAQami.ViewModels.Displays;
    using Telerik.Windows.DragDrop;

    /// <summary>
    /// The displays of one tab, row by row. DataContext is the DisplayPanelViewModel.
    /// It takes the display types dragged from the display menu (a new display) and the displays
    /// dragged by their title bar (a move): dropped on a display, the display goes into that
    /// display's row at its place; dropped elsewhere, it goes into a new last row.
    /// </summary>
    public partial class DisplayPanel : UserControl
    {
        public DisplayPanel()
        {
            InitializeComponent();
        }

        private DisplayPanelViewModel ViewModel
        {
            get { return DataContext as DisplayPanelViewModel; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DragDropManager.AddDragInitializeHandler(this, OnDragInitialize);
            DragDropManager.AddDragEnterHandler(this, OnDragOver, true);
            DragDropManager.AddDragOverHandler(this, OnDragOver, true);
            DragDropManager.AddDropHandler(this, OnDrop);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DragDropManager.RemoveDragInitializeHandler(this, OnDragInitialize);
            DragDropManager.RemoveDragEnterHandler(this, OnDragOver);
            DragDropManager.RemoveDragOverHandler(this, OnDragOver);
            DragDropManager.RemoveDropHandler(this, OnDrop);
        }

        /// <summary>
        /// A display is dragged by its title bar (DisplayContainer's DragBorder).
        /// </summary>
        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            for (var element = e.OriginalSource as DependencyObject; element != null && !(element is DisplayContainer); element = VisualTreeHelper.GetParent(element))
            {
                var border = element as FrameworkElement;
                if (border != null && border.Name == "DragBorder" && border.DataContext is DisplayModel)
                {
                    var displayModel = (DisplayModel)border.DataContext;
                    displayModel.UpdateDragImage();

                    var data = DragDropPayloadManager.GeneratePayload(null);
                    data.SetData(typeof(DisplayModel), displayModel);
                    e.Data = data;
                    e.DragVisual = new Image { Source = displayModel.DragImage, Width = 120, Opacity = 0.7 };
                    e.AllowedEffects = DragDropEffects.Move;
                    e.Handled = true;
                    return;
                }
            }
        }

        private void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            if (HasFormat(e.Data, typeof(DisplayType)))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else if (HasFormat(e.Data, typeof(DisplayModel)))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            DisplayModel displayModel;
            if (HasFormat(e.Data, typeof(DisplayType)))
            {
                // A new display, named as the display menu names it.
                var displayType = (DisplayType)DragDropPayloadManager.GetDataFromObject(e.Data, typeof(DisplayType));
                displayModel = displayType.CreateDisplayModel();
                displayModel.Name = DisplayMenuViewModel.CreateInstanceName(displayType.Name, ViewModel.DisplayRows);
            }
            else if (HasFormat(e.Data, typeof(DisplayModel)))
            {
                displayModel = (DisplayModel)DragDropPayloadManager.GetDataFromObject(e.Data, typeof(DisplayModel));
            }
            else
            {
                return;
            }

            // The display under the pointer gives the row and column; elsewhere a new last row.
            int rowIndex = ViewModel.DisplayRows.Count, columnIndex = -1;
            var target = ControlFinder.FindParent<DisplayContainer>(InputHitTest(e.GetPosition(this)) as DependencyObject);
            if (target != null && target.DataContext is DisplayModel)
            {
                ViewModel.GetRowAndColumnIndex((DisplayModel)target.DataContext, out rowIndex, out columnIndex);
                if (rowIndex < 0)
                {
                    rowIndex = ViewModel.DisplayRows.Count;
                    columnIndex = -1;
                }
            }

            // MoveDisplay also adds a display that is in no row yet.
            ViewModel.MoveDisplay(rowIndex, columnIndex, displayModel);
            e.Handled = true;
        }

        /// <summary>
        /// Auto-sizing rows share their width out among their displays.
        /// </summary>
        private void OnRowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                ((DisplayRowViewModel)((FrameworkElement)sender).DataContext).UpdateAutoSize(e.NewSize.Width);
            }
        }

        /// <summary>
        /// A display resized by hand keeps its width: its row stops auto-sizing.
        /// </summary>
        private void OnDisplayManualResize(object sender, System.EventArgs e)
        {
            ((DisplayRowViewModel)ControlFinder.FindParent<ListBox>((DisplayContainer)sender).DataContext).IsAutoSizing = false;
        }

        private static bool HasFormat(object data, System.Type type)
        {
            return DragDropPayloadManager.GetFormats(data, true).Contains(type.FullName);
        }
    }
}
