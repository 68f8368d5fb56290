namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
    /// <summary>
    /// Marks a channel group whose pacer can clock several subsystems together; while it does, the
    /// status bar shows one shared rate for the device.
    /// </summary>
    public interface ISharedClockGroup
    {
    }
}
