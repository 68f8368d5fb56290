namespace RentaZa.DAQami.ViewModels.ChannelGroups
{
    /// <summary>
    /// Marks a channel group that scans on its own clock, so its actual scan rate is shown in the
    /// status bar.
    /// </summary>
    public interface IScannableChannelGroup
    {
    }
}
