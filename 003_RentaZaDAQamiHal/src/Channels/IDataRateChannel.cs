/*
 * Defines an input channel with a list of supported data rates, one selected rate, and a
 * rate-change event.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface IDataRateChannel : IHalInputChannel
	{
		event System.EventHandler<System.EventArgs> SelectedDataRateChanged;

		IList<double> SupportedDataRates { get; }

		double SelectedDataRate { get; set; }
	}
}
