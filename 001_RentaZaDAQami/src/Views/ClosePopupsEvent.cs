/*
 * Prism event that the main window publishes, with null, whenever it moves.
 */
namespace RentaZa.DAQami.Views
{
    using Microsoft.Practices.Prism.Events;

    public class ClosePopupsEvent : CompositePresentationEvent<object>
    {
    }
}
