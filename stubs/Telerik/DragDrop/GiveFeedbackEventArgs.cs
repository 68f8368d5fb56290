// Stand-in for Telerik.Windows.DragDrop.GiveFeedbackEventArgs (Telerik UI for WPF): the drag
// source's feedback event data, a view over WPF's System.Windows.GiveFeedbackEventArgs.
namespace Telerik.Windows.DragDrop
{
    public class GiveFeedbackEventArgs
    {
        private readonly System.Windows.GiveFeedbackEventArgs _inner;

        internal GiveFeedbackEventArgs(System.Windows.GiveFeedbackEventArgs inner)
        {
            _inner = inner;
        }

        public bool UseDefaultCursors
        {
            get { return _inner.UseDefaultCursors; }
            set { _inner.UseDefaultCursors = value; }
        }

        public bool Handled
        {
            get { return _inner.Handled; }
            set { _inner.Handled = value; }
        }
    }
}
