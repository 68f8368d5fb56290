// Stand-in for Telerik.Windows.DragDrop.DragDropCompletedEventArgs (Telerik UI for WPF): raised on
// the drag source after the drop or cancel, with the effect the drop target chose.
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        internal DragDropCompletedEventArgs(RoutedEvent routedEvent, object source, DragDropEffects effects, object data)
            : base(routedEvent, source)
        {
            Effects = effects;
            Data = data;
        }

        /// <summary>
        /// The effect of the finished drag; None when it was cancelled or refused.
        /// </summary>
        public DragDropEffects Effects { get; private set; }

        public object Data { get; private set; }
    }
}
