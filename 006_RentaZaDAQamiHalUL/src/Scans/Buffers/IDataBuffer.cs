using RentaZa.DAQami.Shared;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
    /// <summary>
    /// Provides storage for high volume data with timestamps.
    /// </summary>
    /// <remarks>
    /// Optimized for appending new data and binary search of timestamps.
    /// </remarks>
    internal interface IDataBuffer
    {
        /// <summary>
        /// Append new data with a constant delta between timestamps.
        /// </summary>
        /// <param name="addedData">The new data. Each row is a set of samples collected at the same time. Each column is the data from one channel</param>
        void AppendData(IList<IList<double>> addedData);

        /// <summary>
        /// Append new data with a specified timestamp.
        /// </summary>
        void AppendData(double timeStamp, IList<double> addedData);

        /// <summary>
        /// Search for the nearest index to a timestamp difference.
        /// </summary>
        /// <param name="startTriggerTimeDiff">Timestamp difference from start of buffer.</param>
        /// <param name="roundUp">If true, always return an index to data later than the timestamp difference. If false, may return an earlier time.</param>
        /// <returns>A zero-based index at or near to whts specified requested start relative to the start of the buffer.</returns>
        long BinarySearchTimeStamps(double startTriggerTimeDiff, bool roundUp);

        /// <summary>
        /// The number of samples in the buffer
        /// </summary>
        long Count { get; }

        /// <summary>
        /// Gets data starting at a specified sample index.
        /// </summary>
        IList<IList<double>> GetData(long startIndex, int numPoints);

        /// <summary>
        /// Get the timestamp of the sample at a given index.
        /// </summary>
        double GetTimestamp(long index);

        /// <summary>
        /// Gets timestamps starting at a specified sample index.
        /// </summary>
        IList<double> GetTimestamps(long startIndex, int numPoints, double startTimeDiff);
    }
}
