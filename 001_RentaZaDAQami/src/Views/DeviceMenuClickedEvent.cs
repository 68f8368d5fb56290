namespace RentaZa.DAQami.Views
{
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Published with a null payload when a device menu button is clicked; the device panel opens.
    /// </summary>
    public class DeviceMenuClickedEvent : CompositePresentationEvent<object>
    {
    }
}
