using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Channels
{
    /// <summary>
    /// Defines an input/output channel
    /// </summary>
    public interface IHalInputOutputChannel : IHalInputChannel, IHalOutputChannel
    {
        /// <summary>
        /// Occurs when the direction has changed.
        /// </summary>
        event System.EventHandler<System.EventArgs> DirectionChanged;

        /// <summary>
        /// Gets or sets the value for the IODirection
        /// </summary>
        IODirection Direction { get; set; }

        /// <summary>
        /// Gets a list of available IODirections
        /// </summary>
        IList<IODirection> SupportedDirections { get; }
    }
}
