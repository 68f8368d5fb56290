// Stand-in for Telerik.Windows.DragDrop.Behaviors.DragDropState (Telerik UI for WPF): what a
// list drag-drop behavior is told when a drag it started has finished.
using System.Collections;
using System.Windows;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class DragDropState
    {
        public DragDropState(IList draggedItems, IEnumerable sourceItemsSource, DragDropEffects effects)
        {
            DraggedItems = draggedItems;
            SourceItemsSource = sourceItemsSource;
            Effects = effects;
        }

        public IList DraggedItems { get; private set; }

        /// <summary>
        /// The ItemsSource (or Items) of the list the drag started from.
        /// </summary>
        public IEnumerable SourceItemsSource { get; private set; }

        /// <summary>
        /// The effect the drop target chose; None when the drag was cancelled or refused.
        /// </summary>
        public DragDropEffects Effects { get; private set; }
    }
}
