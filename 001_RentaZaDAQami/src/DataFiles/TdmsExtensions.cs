using System;
using NationalInstruments.Tdms;

namespace RentaZa.DAQami.DataFiles
{
    /// <summary>
    /// Searching and end values of a data-file channel's sorted samples.
    /// </summary>
    public static class TdmsExtensions
    {
        /// <summary>
        /// Searches a channel whose samples are in ascending order. An exact match gives its index;
        /// otherwise <paramref name="roundUp"/> picks the next higher sample, else the next lower
        /// one, and a value outside the samples gives the first or last index. An empty or
        /// one-sample channel gives 0.
        /// </summary>
        public static long BinarySearch<T>(this TdmsChannel channel, T value, bool roundUp) where T : IComparable<T>
        {
            long count = channel.DataCount;
            if (count <= 1)
                return 0;

            long low = 0;
            long high = count - 1;
            while (low <= high)
            {
                long middle = low + (high - low) / 2;
                int comparison = value.CompareTo(channel.GetData<T>(middle, 1)[0]);
                if (comparison == 0)
                    return middle;
                if (comparison > 0)
                    low = middle + 1;
                else
                    high = middle - 1;
            }

            // low is now the index of the first sample above the value.
            if (low == 0)
                return 0;
            if (low >= count)
                return count - 1;
            return roundUp ? low : low - 1;
        }

        public static T First<T>(TdmsChannel channel)
        {
            if (channel.DataCount == 0)
                throw new InvalidOperationException("The channel '" + channel.Name + "' has no data.");
            return channel.GetData<T>(0, 1)[0];
        }

        public static T Last<T>(TdmsChannel channel)
        {
            if (channel.DataCount == 0)
                throw new InvalidOperationException("The channel '" + channel.Name + "' has no data.");
            return channel.GetData<T>(channel.DataCount - 1, 1)[0];
        }
    }
}
