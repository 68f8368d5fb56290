// Stand-in for the drag-and-drop handler delegates of Telerik UI for WPF (Telerik.Windows.DragDrop).
namespace Telerik.Windows.DragDrop
{
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void GiveFeedbackEventHandler(object sender, GiveFeedbackEventArgs e);

    public delegate void QueryContinueDragEventHandler(object sender, QueryContinueDragEventArgs e);
}
