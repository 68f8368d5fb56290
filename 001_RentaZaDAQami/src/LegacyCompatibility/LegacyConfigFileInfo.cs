/*
 * Wraps the two-way map between channel GUIDs and channel numbers, which the legacy data reader
 * uses to number each channel it finds in a file.
 */
using System;

using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.LegacyCompatibility
{
    public class LegacyConfigFileInfo
    {
        TwoWayDictionary<Guid,int> _channelNumDictionary = null;

        public LegacyConfigFileInfo(TwoWayDictionary<Guid,int> channelNumDictionary)
        {
            _channelNumDictionary = channelNumDictionary;
        }

        public TwoWayDictionary<Guid,int> ChannelNumDictionary
        {
            get { return _channelNumDictionary; }
        }
    }
}
