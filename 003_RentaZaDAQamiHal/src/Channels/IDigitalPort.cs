/*
 * Defines a port that is both an input and an output channel and a read-only list of digital
 * channels, with a lookup of a channel's position.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
    public interface IDigitalPort : IHalOutputChannel, IHalInputChannel, IReadOnlyList<IDigitalChannel>
    {
        int IndexOf(IHalInputChannel channel);
    }
}
