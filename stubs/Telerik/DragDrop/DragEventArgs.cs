// Stand-in for Telerik.Windows.DragDrop.DragEventArgs (Telerik UI for WPF): the drop-target event
// data (enter, over, leave, drop), a view over WPF's System.Windows.DragEventArgs.
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public class DragEventArgs
    {
        private readonly System.Windows.DragEventArgs _inner;

        internal DragEventArgs(System.Windows.DragEventArgs inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// The dragged data object (a WPF IDataObject); read it with DragDropPayloadManager.
        /// </summary>
        public object Data
        {
            get { return _inner.Data; }
        }

        public DragDropEffects Effects
        {
            get { return _inner.Effects; }
            set { _inner.Effects = value; }
        }

        public bool Handled
        {
            get { return _inner.Handled; }
            set { _inner.Handled = value; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return _inner.GetPosition(relativeTo);
        }
    }
}
