// Part of the stand-in for National Instruments Measurement Studio's TDMS library: the properties
// of one file, channel group or channel, in the order they were added.
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    internal class TdmsPropertySet
    {
        private readonly object _owner;
        private readonly List<TdmsProperty> _properties = new List<TdmsProperty>();

        public TdmsPropertySet(object owner)
        {
            _owner = owner;
        }

        public IEnumerable<TdmsProperty> All
        {
            get { return _properties; }
        }

        /// <summary>Null when there is no property of that name.</summary>
        public TdmsProperty Get(string name)
        {
            return _properties.Find(property => property.Name == name);
        }

        /// <summary>Adds the property, or replaces one of the same name; returns it.</summary>
        public TdmsProperty Set(string name, TdmsPropertyDataType dataType, object value)
        {
            TdmsProperty property = new TdmsProperty(name, dataType, value) { Owner = _owner };
            int index = _properties.FindIndex(existing => existing.Name == name);
            if (index >= 0)
                _properties[index] = property;
            else
                _properties.Add(property);
            return property;
        }
    }
}
