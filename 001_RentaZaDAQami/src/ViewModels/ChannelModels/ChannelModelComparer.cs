/*
 * Orders channel models for sorting by a fixed rank for each model type, then by channel number.
 * Numbers sort ascending, except for digital channels when the comparer is built with
 * reverseDigitalChannels set, in which case they sort descending.
 */
using System.Collections;
using System.Collections.Generic;

using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
	/// <summary>
	/// used to sort lists of IChannelModels.
	/// sorted by physical type:  AI, AO, DigitalPort, CI, CO, Unknown type
	/// then by channel number
	/// </summary>
	public class ChannelModelComparer : System.Collections.Generic.Comparer<ChannelModel>
	{
		private bool _reverseDigitalChannels;

		public ChannelModelComparer() : this(false) {}

        public ChannelModelComparer(bool reverseDigitalChannels)
        {
			_reverseDigitalChannels = reverseDigitalChannels;
        }

        public override int Compare(ChannelModel x, ChannelModel y)
        {
			int typeResult = CompareChannelTypes(x, y);
			if (typeResult != 0)
			{
				return typeResult;
			}
			// Reversal applies only when both ranks match and x is a DigitalChannelModel. For
			// channel numbers 3 and 5 it returns 5 - 3 = 2, so 5 sorts before 3.
			if (x is DigitalChannelModel && _reverseDigitalChannels)
			{
				return y.ChannelNumber - x.ChannelNumber;
			}
			return x.ChannelNumber - y.ChannelNumber;
        }

		private int CompareChannelTypes(ChannelModel x, ChannelModel y)
		{
			return GetTypeValue(x) - GetTypeValue(y);	
		}

		/// <summary>
		/// Types are tested in this order and the first match wins. Any other type gets rank 5 and
		/// sorts last.
		/// </summary>
		private int GetTypeValue(ChannelModel channel)
		{
			if (channel is AiChannelModel)
			{
				return 0;
			}
			else if (channel is AoChannelModel)
			{
				return 1;
			}
			else if (channel is DigitalPortModel)
			{
				return 2;
			}
			else if (channel is CiChannelModel)
			{
				return 3;
			}
			else if (channel is CoChannelModel)
			{
				return 4;
			}
			else
			{
				return 5;
			}
		}
	}
}
