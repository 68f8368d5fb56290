/*
 * Defines a channel group whose channels are arranged in digital ports.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;

namespace RentaZa.DAQami.Hal
{
	public interface IPortBasedChannelGroup : IHalChannelGroup
	{
		IList<IDigitalPort> Ports { get; }
	}
}
