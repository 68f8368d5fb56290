// Stand-in for the channel group collection of National Instruments Measurement Studio's TDMS
// library (only the members this program calls): the groups of a file, in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public class TdmsChannelGroupCollection : IEnumerable<TdmsChannelGroup>
    {
        private readonly List<TdmsChannelGroup> _groups = new List<TdmsChannelGroup>();
        private readonly Dictionary<string, TdmsChannelGroup> _byName = new Dictionary<string, TdmsChannelGroup>();

        internal TdmsChannelGroupCollection()
        {
        }

        public int Count
        {
            get { return _groups.Count; }
        }

        public TdmsChannelGroup this[int index]
        {
            get { return _groups[index]; }
        }

        public TdmsChannelGroup this[string name]
        {
            get { return _byName[name]; }
        }

        public bool TryGetValue(string name, out TdmsChannelGroup group)
        {
            return _byName.TryGetValue(name, out group);
        }

        internal void Add(TdmsChannelGroup group)
        {
            if (_byName.ContainsKey(group.Name))
                throw new ArgumentException("A channel group named '" + group.Name + "' already exists in the file.");
            _byName.Add(group.Name, group);
            _groups.Add(group);
        }

        public IEnumerator<TdmsChannelGroup> GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
