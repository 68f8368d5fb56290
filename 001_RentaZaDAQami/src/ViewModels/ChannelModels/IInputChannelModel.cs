using RentaZa.DAQami.ViewModels.ChannelModels.Data;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    /// <summary>
    /// Represents a view model for a single input channel.
    /// </summary>
    /// <seealso cref="IChannelModel" />
    public interface IInputChannelModel : IChannelModel
    {
        /// <summary>
        /// Gets a view model representing the data acquired by this channel.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        ChannelDataBase Data { get; }
    }
}
