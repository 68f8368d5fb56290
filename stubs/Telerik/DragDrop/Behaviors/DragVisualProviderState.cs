// Stand-in for Telerik.Windows.DragDrop.Behaviors.DragVisualProviderState (Telerik UI for WPF):
// what a drag visual provider is told about the drag being started.
using System.Collections;
using System.Windows;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class DragVisualProviderState
    {
        public DragVisualProviderState(Point relativeStartPoint, IEnumerable draggedItems, FrameworkElement host)
        {
            RelativeStartPoint = relativeStartPoint;
            DraggedItems = draggedItems;
            Host = host;
        }

        /// <summary>
        /// The press point relative to the list the drag started from.
        /// </summary>
        public Point RelativeStartPoint { get; private set; }

        public IEnumerable DraggedItems { get; private set; }

        /// <summary>
        /// The list the drag started from.
        /// </summary>
        public FrameworkElement Host { get; private set; }
    }
}
