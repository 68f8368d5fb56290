/*
 * Its DragDropCompleted is overridden to do nothing, so the base ListBoxDragDropBehavior
 * completion step is skipped for the source list.
 */
using Telerik.Windows.DragDrop.Behaviors;

namespace RentaZa.DAQami.Helpers
{
    public class ReadOnlyDragDropSourceBehavior : ListBoxDragDropBehavior
    {
        public override void DragDropCompleted(Telerik.Windows.DragDrop.Behaviors.DragDropState state)
        {
        }
    }
}
