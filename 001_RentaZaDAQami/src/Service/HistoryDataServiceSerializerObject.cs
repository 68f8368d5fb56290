/*
 * Wraps a map from integers to input channels so that it can be saved and restored through a
 * key/value property dictionary. One constructor takes the live map and the other reads it back
 * from a deserialization result. GetSerializableProperties and the restoring constructor must use
 * the same key.
 */
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;

namespace RentaZa.DAQami.Service
{
    public class HistoryDataServiceSerializerObject : IGalsarenSerializable
    {

        private class SerializerKeys
        {
            public const string ChannelMap = "ChannelMap";
        }
        
        public HistoryDataServiceSerializerObject(IDictionary<int, IHalInputChannel> channelMap)
        {
            ChannelMap = channelMap;
        }
        
        public HistoryDataServiceSerializerObject(DeserializationResult properties)
        {
            // The value is read under the same key that GetSerializableProperties writes, so both
            // sides change together.
            ChannelMap = properties.GetValue<IDictionary<int, IHalInputChannel>>(SerializerKeys.ChannelMap);
        }

        /// <summary>
        /// Returns the map itself under its key inside a new dictionary.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                {SerializerKeys.ChannelMap, ChannelMap}

            };
        }

        public IDictionary<int, IHalInputChannel> ChannelMap { get; private set; }
    }
}
