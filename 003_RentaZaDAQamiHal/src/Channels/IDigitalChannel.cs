namespace RentaZa.DAQami.Hal.Channels
{
    /// <summary>
    /// Defines a single digital bit channel of a port
    /// </summary>
    public interface IDigitalChannel : IHalInputOutputChannel
    {
    }
}
