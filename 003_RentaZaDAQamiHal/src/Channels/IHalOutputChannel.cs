/*
 * Defines an output channel that offers output signals, holds the selected signal and raises an
 * event when it changes, and carries a maximum output scan rate.
 */
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface IHalOutputChannel : IHalChannel
	{
		event System.EventHandler<SelectedSignalChangedEventArgs> SelectedSignalChanged;

		IList<IOutputSignal> AvailableSignals { get; }

		IOutputSignal SelectedSignal { get; set; }

		double MaxOutputScanRate { get; set; }
	}
}
