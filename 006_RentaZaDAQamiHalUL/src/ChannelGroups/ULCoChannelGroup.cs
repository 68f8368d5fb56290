using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.Channels;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
	/// <summary>
	/// Counter output group that adds no scan-rate handling, so it keeps whatever limits the base
	/// class sets.
	/// </summary>
	public class ULCoChannelGroup : ULChannelGroup
	{
		#region Constructors
		/// <summary>
		/// A new counter output channel group that will contain the specified channels.
		/// </summary>
		/// <param name="channels">The channels that will comprise the group</param>
		/// <param name="device">The device that will produce output from the channels in this CO group</param>
		public ULCoChannelGroup(IList<IHalChannel> channels, ULDevice device)
			: base(ChannelGroupType.CounterOut, channels, device)
		{
		}

		/// <summary>
		/// Initialize a new instance of the ULCoChannelGroup class from persisted properties
		/// </summary>
		/// <param name="properties">The persisted properties</param>
		public ULCoChannelGroup(DeserializationResult properties)
			: base(properties)
		{
		}
		#endregion
	}
}
