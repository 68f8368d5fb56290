/*
 * Defines an output signal with a maximum output scan rate, a reset method and a property-change
 * event.
 */
namespace RentaZa.DAQami.Hal.Channels
{
	public interface IOutputSignal
	{
		event System.EventHandler<SignalPropertyChangedEventArgs> SignalPropertyChanged;

		double MaxOutputScanRate { get; set; }

		void Reset();
	}
}
