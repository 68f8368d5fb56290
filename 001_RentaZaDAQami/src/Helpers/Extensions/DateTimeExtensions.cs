using System;

namespace RentaZa.DAQami.Helpers.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// True for either sentinel value, e.g. DateTime.MinValue or DateTime.MaxValue.
		/// </summary>
		public static bool IsMinOrMax( this DateTime dateTime )
		{
			return ( dateTime == DateTime.MinValue )
				|| ( dateTime == DateTime.MaxValue );
		}
	}
}
