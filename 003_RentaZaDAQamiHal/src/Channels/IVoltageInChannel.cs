/*
 * Defines a voltage input channel with supported and selected ranges plus a differential or
 * single-ended channel mode.
 */
using RentaZa.DAQami.Hal.Enums;
using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface IVoltageInChannel : IHalInputChannel
	{
		IList<Range> SupportedRanges { get; }

		Range SelectedRange { get; set; }

		ChannelMode ChannelMode { get; set; }
	}
}
