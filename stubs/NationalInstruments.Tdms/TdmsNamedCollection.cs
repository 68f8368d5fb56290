// Stand-in for the named collections of National Instruments Measurement Studio's TDMS library
// (only the members this program calls): items in the order they were added, found by index or name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public abstract class TdmsNamedCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly Dictionary<string, T> _byName = new Dictionary<string, T>();
        private readonly Func<T, string> _nameOf;

        internal TdmsNamedCollection(Func<T, string> nameOf)
        {
            _nameOf = nameOf;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public bool TryGetValue(string name, out T item)
        {
            return _byName.TryGetValue(name, out item);
        }

        internal void Add(T item)
        {
            string name = _nameOf(item);
            if (_byName.ContainsKey(name))
                throw new ArgumentException("An item named '" + name + "' already exists.");
            _byName.Add(name, item);
            _items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
