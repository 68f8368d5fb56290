/*
 * Lets an object hand out the DisplayModel it carries.
 */
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.DragDrop
{
    public interface IDisplayModelSource
    {
        DisplayModel ViewModel { get; }
    }
}
