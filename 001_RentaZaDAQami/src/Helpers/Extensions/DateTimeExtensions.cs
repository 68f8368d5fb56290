/*
 * Extension methods that test whether a timestamp equals its type's minimum or maximum value, for
 * DateTime and PrecisionDateTime.
 */
using System;
using NationalInstruments;

namespace RentaZa.DAQami.Helpers.Extensions
{
	public static class DateTimeExtensions
	{
		public static bool IsMinOrMax( this DateTime dateTime )
		{
			// DateTime equality compares ticks only, so the value's Kind does not affect the
			// result.
			return ( dateTime == DateTime.MinValue )
				|| ( dateTime == DateTime.MaxValue );
		}

		/// <summary>
		/// True for either sentinel value, PrecisionDateTime.MinValue or PrecisionDateTime.MaxValue.
		/// </summary>
		public static bool IsMinOrMax( this PrecisionDateTime dateTime )
		{
			return ( dateTime == PrecisionDateTime.MinValue )
				|| ( dateTime == PrecisionDateTime.MaxValue );
		}
	}
}
