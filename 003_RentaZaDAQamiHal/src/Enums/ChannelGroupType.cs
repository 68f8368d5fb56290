/*
 * Lists the kinds of channel group; IHalDevice.ChannelGroups is keyed by these values.
 */
namespace RentaZa.DAQami.Hal.Enums
{
	public enum ChannelGroupType
	{
		AnalogIn,
		DigitalIn,
		CounterIn,
		AnalogOut,
		CounterOut,
		CompositeIn,
		CompositeOut

	}
}
