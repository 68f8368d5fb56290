// Stand-in for Telerik.Windows.DragDrop.IDragPayload (Telerik UI for WPF): the data object of a
// drag, filled with SetData(typeof(X), value) and read back by format name typeof(X).FullName.
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public interface IDragPayload : IDataObject
    {
    }
}
