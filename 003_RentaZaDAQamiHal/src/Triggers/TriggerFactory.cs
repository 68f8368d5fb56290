/*
 * Creates a new trigger for the given trigger type, matched by exact type, and binds the device to
 * it when the trigger type takes one.
 */
using System;

namespace RentaZa.DAQami.Hal.Triggers
{
	public static class TriggerFactory
	{
		public static Trigger GetTrigger(Type trigType, IHalDevice device)
		{
			if (trigType == typeof(AnalogTrigger))
				return new AnalogTrigger(device);

			if (trigType == typeof(DigitalTrigger))
				return new DigitalTrigger(device);

			if (trigType == typeof(SampleCountStopTrigger))
				return new SampleCountStopTrigger(device);

			// A manual trigger takes no device, so the device argument is ignored.
			if (trigType == typeof(ManualTrigger))
				return new ManualTrigger();

			// Any other type, including null or a subclass of a listed trigger, throws here.
			throw new InvalidOperationException("Unsupported Trigger Type for TriggerFactory");
		}
	}
}
