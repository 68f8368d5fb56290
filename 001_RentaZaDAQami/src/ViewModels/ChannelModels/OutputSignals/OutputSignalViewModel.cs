/*
 * Base for output signal view models: holds the hardware signal that OutputChannelModel matches
 * on, and a display name each subclass supplies.
 */
using RentaZa.DAQami.Hal.Channels;

namespace RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals
{
	public abstract class OutputSignalViewModel : ViewModel
	{

		public OutputSignalViewModel(IOutputSignal signal)
		{
			HalSignal = signal;
		}

		public IOutputSignal HalSignal { get; set; }

		public abstract string LocalizedName { get; }
	}
}
