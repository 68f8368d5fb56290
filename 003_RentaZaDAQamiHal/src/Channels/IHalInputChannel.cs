using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
    /// <summary>
    /// Defines a HAL input channel
    /// </summary>
    public interface IHalInputChannel : IHalChannel
    {
        /// <summary>
        /// Occurs when new data is available from the channel group to which this channel belongs.
        /// </summary>
        event EventHandler<NewDataAvailableEventArgs> NewDataAvailable;

        /// <summary>
        /// <para>
        /// Raises the event to send downstream units new data available in the channel group buffer.
        /// </para><para>
        /// Downstream units shall use the data beginning at index "startIndex" and assume the length
        /// of the data using the last known size of the .NET array. The original buffer shall never be
        /// passed as a single array to downstream listeners, as the driver will likely overwrite all or
        /// part of it at any time while an Acquisition is in progress. 
        /// </para>
        /// </summary>
        /// <param name="startIndex">Index in the channel group buffer where the new data is stored.</param>
        /// <param name="data">A subarray of the buffer containing new data.</param>
        /// <param name="channelGroup">The channel group to which this object belongs</param>
        void AddData(Int32 startIndex, IList<Double> data, IHalChannelGroup channelGroup);

        /// <summary>
        /// Overload that also passes timeStamps alongside data. As above, downstream units start at
        /// startIndex and must not keep the driver's buffer, which may be overwritten while an
        /// acquisition runs.
        /// </summary>
        void AddData(Int32 startIndex, IList<Double> data, IList<Double> timeStamps, IHalChannelGroup channelGroup);
    }
}
