/*
 * Lists the functions a counter's gate can perform, including disabled.
 */
namespace RentaZa.DAQami.Hal.Enums
{
	public enum CounterGateFunction
	{
		Disabled,
		GateCounter,
		TriggerCounter,
		CountDirection,
		ClearCount
	}
}
