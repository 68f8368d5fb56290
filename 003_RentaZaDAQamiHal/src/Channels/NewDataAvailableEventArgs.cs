using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.Hal.Channels
{
    public class NewDataAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments are stored as given, not copied, so later changes to the lists are visible to
        /// handlers.
        /// </summary>
        public NewDataAvailableEventArgs(int startIndex, IList<double> newData, IList<double> timeStamps, IHalChannelGroup channelGroup, IHalDevice device)
        {
            StartIndex = startIndex;
            NewData = newData;
            TimeStamps = timeStamps;
            ChannelGroup = channelGroup;
            Device = device;
        }

        /// <summary>
        /// NewData represents a 1-D array per channel. For example, 1 channel + 4 samples = 4 points of data.
        /// </summary>
        public IList<double> NewData { get; private set; }
        public IList<double> TimeStamps { get; private set; }
        /// <summary>
        /// A null TimeStamps list means samples are evenly spaced at the scan rate; any list, even
        /// empty, marks irregular timing.
        /// </summary>
        public bool IsIrregularTiming { get { return TimeStamps != null; } }

        /// <summary>
        /// StartIndex represents the index of the first value contained within NewData.
        /// </summary>
        public int StartIndex { get; private set; }
        /// <summary>
        /// Identifies the group and device the samples came from, so one handler can serve several
        /// sources.
        /// </summary>
        public IHalChannelGroup ChannelGroup { get; private set; }
        public IHalDevice Device { get; private set; }
    }
}
