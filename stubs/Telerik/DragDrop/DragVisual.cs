// Stand-in for Telerik.Windows.DragDrop.DragVisual (Telerik UI for WPF): a content control used as
// the picture that follows the mouse during a drag.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.DragDrop
{
    public class DragVisual : ContentControl
    {
        public static readonly DependencyProperty IsDraggingMultipleItemsProperty =
            DependencyProperty.Register("IsDraggingMultipleItems", typeof(bool), typeof(DragVisual), new PropertyMetadata(false));

        static DragVisual()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragVisual), new FrameworkPropertyMetadata(typeof(DragVisual)));
        }

        /// <summary>
        /// True when more than one item is dragged; the template then shows a stacked border.
        /// </summary>
        public bool IsDraggingMultipleItems
        {
            get { return (bool)GetValue(IsDraggingMultipleItemsProperty); }
            set { SetValue(IsDraggingMultipleItemsProperty, value); }
        }
    }
}
