// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsChannelCollection
// (only the members this program calls): the channels of a group, in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public class TdmsChannelCollection : IEnumerable<TdmsChannel>
    {
        private readonly List<TdmsChannel> _channels = new List<TdmsChannel>();
        private readonly Dictionary<string, TdmsChannel> _byName = new Dictionary<string, TdmsChannel>();

        internal TdmsChannelCollection()
        {
        }

        public int Count
        {
            get { return _channels.Count; }
        }

        public TdmsChannel this[int index]
        {
            get { return _channels[index]; }
        }

        public TdmsChannel this[string name]
        {
            get { return _byName[name]; }
        }

        public bool TryGetValue(string name, out TdmsChannel channel)
        {
            return _byName.TryGetValue(name, out channel);
        }

        internal void Add(TdmsChannel channel)
        {
            if (_byName.ContainsKey(channel.Name))
                throw new ArgumentException("A channel named '" + channel.Name + "' already exists in the group.");
            _byName.Add(channel.Name, channel);
            _channels.Add(channel);
        }

        public IEnumerator<TdmsChannel> GetEnumerator()
        {
            return _channels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
