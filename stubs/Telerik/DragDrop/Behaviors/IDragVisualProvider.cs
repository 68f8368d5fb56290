// Stand-in for Telerik.Windows.DragDrop.Behaviors.IDragVisualProvider (Telerik UI for WPF): makes
// the drag visual for a list drag.
using System.Windows;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public interface IDragVisualProvider
    {
        FrameworkElement CreateDragVisual(DragVisualProviderState state);

        Point GetDragVisualOffset(DragVisualProviderState state);

        bool UseDefaultCursors { get; set; }
    }
}
