// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsChannelGroup
// (only the members this program calls): a named set of channels with properties.
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public class TdmsChannelGroup
    {
        private readonly TdmsPropertySet _properties;
        private readonly TdmsChannelCollection _channels = new TdmsChannelCollection();

        public TdmsChannelGroup(string name)
        {
            Name = name;
            _properties = new TdmsPropertySet(this);
        }

        public string Name { get; private set; }

        /// <summary>The file the group was added to; null before that.</summary>
        internal TdmsFile File { get; set; }

        public TdmsChannelCollection GetChannels()
        {
            return _channels;
        }

        /// <summary>Null when the group has no channel of that name.</summary>
        public TdmsChannel GetChannel(string name)
        {
            TdmsChannel channel;
            _channels.TryGetValue(name, out channel);
            return channel;
        }

        public void AddChannel(TdmsChannel channel)
        {
            _channels.Add(channel);
            channel.Group = this;
            if (File != null)
                File.WriteChannel(channel);
        }

        public void AddProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            TdmsProperty property = _properties.Set(name, dataType, value);
            if (File != null)
                File.WriteProperty(property);
        }

        /// <summary>Null when the group has no property of that name.</summary>
        public TdmsProperty GetProperty(string name)
        {
            return _properties.Get(name);
        }

        internal IEnumerable<TdmsProperty> Properties
        {
            get { return _properties.All; }
        }
    }
}
