/*
 * Extends an input channel with the counter measurement subtypes it supports and the one currently
 * selected.
 */
using RentaZa.DAQami.Hal.Enums;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
	public interface ICounterChannel : IHalInputChannel
	{
		IList<CounterMeasurementSubType> SupportedCounterMeasurementSubTypes { get; }

		CounterMeasurementSubType SelectedCounterMeasurementSubType { get; set; }
	}
}
