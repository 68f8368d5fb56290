// Stand-in for Telerik.Windows.DragDrop.QueryContinueDragEventArgs (Telerik UI for WPF): lets the
// drag source continue, drop or cancel; a view over WPF's System.Windows.QueryContinueDragEventArgs.
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public class QueryContinueDragEventArgs
    {
        private readonly System.Windows.QueryContinueDragEventArgs _inner;

        internal QueryContinueDragEventArgs(System.Windows.QueryContinueDragEventArgs inner)
        {
            _inner = inner;
        }

        public bool EscapePressed
        {
            get { return _inner.EscapePressed; }
        }

        public DragAction Action
        {
            get { return _inner.Action; }
            set { _inner.Action = value; }
        }

        public bool Handled
        {
            get { return _inner.Handled; }
            set { _inner.Handled = value; }
        }
    }
}
