/*
 * Defines an output channel that offers a list of ranges and holds one selected range.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface IAnalogOutputChannel
	{
		IList<Range> SupportedRanges { get; }

		Range SelectedRange { get; set; }
	}
}
