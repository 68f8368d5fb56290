// Stand-in for Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior (Telerik UI for WPF):
// the drag-source behavior of a list. After a moving drop it takes the dragged items out of the
// source list; a subclass can override that step.
using System.Collections;
using System.Windows;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class ListBoxDragDropBehavior
    {
        public virtual void DragDropCompleted(DragDropState state)
        {
            IList source = state.SourceItemsSource as IList;
            if ((state.Effects & DragDropEffects.Move) == 0 || source == null || source.IsReadOnly || source.IsFixedSize)
            {
                return;
            }

            foreach (object item in state.DraggedItems)
            {
                source.Remove(item);
            }
        }
    }
}
