using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// This class provides a collection where you can access the results
    /// using either the key, or the value. This helps in situation where you
    /// want to iterate over the collection but need to lookup the key given the
    /// value.
    /// </summary>
    /// <typeparam name="T1">Dictionary key</typeparam>
    /// <typeparam name="T2">Dictionary value</typeparam>
    public class TwoWayDictionary<T1, T2> : IDictionary, IDictionary<T1, T2>
    {
        /// <summary>
        /// Every mutating member writes both maps, so each T1 key in the forward map has its T2 as
        /// a key in the reverse map pointing back. T2 values must therefore be unique, just as the
        /// T1 keys are.
        /// </summary>
        private readonly Dictionary<T1, T2> _dictionaryT1T2 = new Dictionary<T1, T2>();
        /// <summary>
        /// This is the reverse map. Count, Keys, Values and enumeration read only the forward map.
        /// </summary>
        private readonly Dictionary<T2, T1> _dictionaryT2T1 = new Dictionary<T2, T1>();

        /// <summary>
        /// Creates a two way dictionary that works based on keys for both T1 and T2
        /// </summary>
        public TwoWayDictionary()
        {
            // When T1 and T2 are the same type, each T1/T2 overload pair has an identical
            // signature and calls could not pick a direction, so construction is refused.
            if (typeof (T1) == typeof (T2))
            {
                throw new InvalidOperationException("TwoWayDictionary will not work if both types are the same");
            }
        }

        /// <summary>
        /// Create a two-way dictionary with all the key/value pairs in the passed dictionary
        /// </summary>
        /// <param name="values">A dictionary with key/value pairs in it</param>
        public TwoWayDictionary(IDictionary<T1, T2> values)
        {
            if (typeof(T1) == typeof(T2))
            {
                throw new InvalidOperationException("TwoWayDictionary will not work if both types are the same");
            }

            // Entries go in one at a time through Add. A value repeated in the source dictionary
            // throws ArgumentException when the reverse map sees it a second time.
            AddRange(values);
        }

        /// <summary>
        /// Create a two-way dictionary with all the value/key pairs in the passed dictionary
        /// </summary>
        /// <param name="values">A dictionary with value/key pairs in it</param>
        public TwoWayDictionary(IDictionary<T2, T1> values)
        {
            if (typeof(T1) == typeof(T2))
            {
                throw new InvalidOperationException("TwoWayDictionary will not work if both types are the same");
            }

            // Each pair of this source is read as value/key and stored reversed in the forward
            // map.
            AddRange(values);
        }

        #region Additional APIs

        public void AddRange(IDictionary<T2, T1> values)
        {
            foreach (var kv in values)
            {
                Add(kv);
            }
        }

        public void AddRange(IDictionary<T1, T2> values)
        {
            foreach (var kv in values)
            {
                Add(kv);
            }
        }

        /// <summary>
        /// Returns a new Dictionary as Dictionary<T1, T2>
        /// </summary>
        /// <returns>A Dictionary<T1, T2></returns>
        public IDictionary<T1, T2> AsDictionaryT1T2()
        {
            // This is a copy. Changes to the returned dictionary do not touch this instance, and
            // later changes here do not show in it.
            return new Dictionary<T1, T2>(_dictionaryT1T2);
        }

        /// <summary>
        /// Returns a new Dictionary as Dictionary<T2, T1>
        /// </summary>
        /// <returns>A Dictionary<T2, T1></returns>
        public IDictionary<T2, T1> AsDictionaryT2T1()
        {
            return new Dictionary<T2, T1>(_dictionaryT2T1);
        }

        /// <summary>
        /// Adds an element with the specified keys to the Dictionary.
        /// </summary>
        /// <param name="key1">The key of the element to add.</param>
        /// <param name="key2">The value of the element to add.</param>
        public void Add(T1 key1, T2 key2)
        {
            // Dictionary.Add throws ArgumentException when key1 is already in the forward map or
            // key2 is already in the reverse map.
            _dictionaryT1T2.Add(key1, key2);
            try
            {
                _dictionaryT2T1.Add(key2, key1);
            }
            catch
            {
                _dictionaryT1T2.Remove(key1);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the Dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the Dictionary.</param>
        /// <returns>true if the Dictionary contains an element with the key; otherwise, false.</returns>
        public bool ContainsKey(T1 key)
        {
            return _dictionaryT1T2.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the Dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the Dictionary.</param>
        /// <returns>true if the Dictionary contains an element with the key; otherwise, false.</returns>
        public bool ContainsKey(T2 key)
        {
            return _dictionaryT2T1.ContainsKey(key);
        }

        /// <summary>
        /// Gets an ICollection containing the keys of the T1T2 Dictionary.
        /// </summary>
        public ICollection<T1> KeysT1
        {
            // This is a live view of the forward map, not a copy, and it changes as entries are
            // added or removed.
            get { return _dictionaryT1T2.Keys; }
        }

        /// <summary>
        /// Gets an ICollection containing the keys of the T2T1 Dictionary.
        /// </summary>
        public ICollection<T2> KeysT2
        {
            get { return _dictionaryT2T1.Keys; }
        }

        /// <summary>
        /// Removes the element with the specified key from the Dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        public bool Remove(T1 key)
        {
            if (!_dictionaryT1T2.ContainsKey(key))
            {
                return false;
            }

            // The paired value is read before removal because it is the key needed to clear the
            // reverse entry.
            var value = _dictionaryT1T2[key];
            _dictionaryT1T2.Remove(key);
            _dictionaryT2T1.Remove(value);
            return true;
        }

        /// <summary>
        /// Removes the element with the specified key from the Dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        public bool Remove(T2 key)
        {
            if (!_dictionaryT2T1.ContainsKey(key))
            {
                return false;
            }

            // The paired T1 is read first so that its forward entry can be removed too.
            var value = _dictionaryT2T1[key];
            _dictionaryT1T2.Remove(value);
            _dictionaryT2T1.Remove(key);
            return true;
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value.</param>
        /// <returns>True if the value is found; otherwise false</returns>
        public bool TryGetValue(T1 key, out T2 value)
        {
            return _dictionaryT1T2.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value.</param>
        /// <returns>True if the value is found; otherwise false</returns>
        public bool TryGetValue(T2 key, out T1 value)
        {
            return _dictionaryT2T1.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to get or set.</param>
        public T2 this[T1 key]
        {
            get
            {
                return _dictionaryT1T2[key];
            }

            set
            {
                // Drop the reverse entry of the T2 that key mapped to before, so the old value no
                // longer points back to key.
                if (_dictionaryT1T2.ContainsKey(key))
                {
                    var origional = _dictionaryT1T2[key];
                    _dictionaryT2T1.Remove(origional);
                }

                T1 other;
                if (_dictionaryT2T1.TryGetValue(value, out other))
                {
                    _dictionaryT1T2.Remove(other);
                }

                _dictionaryT1T2[key] = value;
                _dictionaryT2T1[value] = key;
            }
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to get or set.</param>
        public T1 this[T2 key]
        {
            get
            {
                return _dictionaryT2T1[key];
            }

            set
            {
                // Drop the forward entry of the T1 that key mapped to before, so the old T1 no
                // longer points to key.
                if (_dictionaryT2T1.ContainsKey(key))
                {
                    var origional = _dictionaryT2T1[key];
                    _dictionaryT1T2.Remove(origional);
                }

                T2 other;
                if (_dictionaryT1T2.TryGetValue(value, out other))
                {
                    _dictionaryT2T1.Remove(other);
                }

                _dictionaryT2T1[key] = value;
                _dictionaryT1T2[value] = key;
            }
        }

        #endregion

        #region IDictionary<T1, T2> Members

        /// <summary>
        /// Adds an element with the specified key/value pair to the Dictionary.
        /// </summary>
        /// <param name="item">The key/value pair of the element to add.</param>
        public void Add(KeyValuePair<T1, T2> item)
        {
            // The forward map is written first, so a duplicate T1 key throws before anything is
            // stored.
            _dictionaryT1T2.Add(item.Key, item.Value);
            try
            {
                _dictionaryT2T1.Add(item.Value, item.Key);
            }
            catch
            {
                _dictionaryT1T2.Remove(item.Key);
                throw;
            }
        }

        /// <summary>
        /// Adds an element with the specified key/value pair to the Dictionary.
        /// </summary>
        /// <param name="item">The key/value pair of the element to add.</param>
        public void Add(KeyValuePair<T2, T1> item)
        {
            // The reverse map is written first, so a duplicate T2 key throws before anything is
            // stored.
            _dictionaryT2T1.Add(item.Key, item.Value);
            try
            {
                _dictionaryT1T2.Add(item.Value, item.Key);
            }
            catch
            {
                _dictionaryT2T1.Remove(item.Key);
                throw;
            }
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        public void Clear()
        {
            _dictionaryT1T2.Clear();
            _dictionaryT2T1.Clear();
        }

        /// <summary>
        /// Determines whether the Collection contains an element with the specified key/value pair.
        /// </summary>
        /// <param name="item">The key/value pair to locate in the Collection.</param>
        /// <returns>True if the item is found; otherwise, false.</returns>
        public bool Contains(KeyValuePair<T1, T2> item)
        {
            // Returns true only when item.Key is present and its stored value equals item.Value.
            return _dictionaryT1T2.Contains(item);
        }

        /// <summary>
        /// Determines whether the Collection contains an element with the specified key/value pair.
        /// </summary>
        /// <param name="item">The key/value pair to locate in the Collection.</param>
        /// <returns>True if the item is found; otherwise, false.</returns>
        public bool Contains(KeyValuePair<T2, T1> item)
        {
            return _dictionaryT2T1.Contains(item);
        }

        /// <summary>
        /// Gets the number of key/value pairs contained in the Collection.
        /// </summary>
        public int Count
        {
            get { return _dictionaryT1T2.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the Collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the value with the specified key from the Collection.
        /// </summary>
        /// <param name="item">The key/value pair of the element to remove.</param>
        /// <returns>True if the item is found and successfully removed; otherwise, false.</returns>
        public bool Remove(KeyValuePair<T1, T2> item)
        {
            // Only a stored pair is removed; each map is then cleared by key and by value.
            if (!Contains(item))
            {
                return false;
            }

            var returnValue = _dictionaryT1T2.Remove(item.Key);
            _dictionaryT2T1.Remove(item.Value);
            return returnValue;
        }

        /// <summary>
        /// Removes the value with the specified key from the Collection.
        /// </summary>
        /// <param name="item">The key/value pair of the element to remove.</param>
        /// <returns>True if the item is found and successfully removed; otherwise, false.</returns>
        public bool Remove(KeyValuePair<T2, T1> item)
        {
            // Only a stored pair is removed.
            if (!Contains(item))
            {
                return false;
            }

            var returnValue = _dictionaryT2T1.Remove(item.Key);
            _dictionaryT1T2.Remove(item.Value);
            return returnValue;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An System.Collections.IEnumerator that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // AsEnumerable binds to this object's IEnumerable<KeyValuePair<T1, T2>> view, so
            // non-generic enumeration yields forward pairs.
            return this.AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An System.Collections.Generic.IEnumerator<KeyValuePair<T1, T2>> that can be used to iterate through the collection.</returns>
        IEnumerator<KeyValuePair<T1, T2>> IEnumerable<KeyValuePair<T1, T2>>.GetEnumerator()
        {
            return _dictionaryT1T2.GetEnumerator();
        }

        /// <summary>
        /// Gets an ICollection containing the keys of the T1T2 Dictionary.
        /// </summary>
        public ICollection<T1> Keys
        {
            get { return _dictionaryT1T2.Keys; }
        }

        /// <summary>
        /// Gets an ICollection containing the values of the T1T2 Dictionary.
        /// </summary>
        public ICollection<T2> Values
        {
            get { return _dictionaryT1T2.Values; }
        }

        /// <summary>
        /// Copies the elements of the Collection to an Array, starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from the Collection. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(KeyValuePair<T1, T2>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<T1, T2>>) _dictionaryT1T2).CopyTo(array, arrayIndex);
        }

        #endregion

        #region IDictionary Members

        /// <summary>
        /// Adds an element with the specified keys to the Collection.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        public void Add(object key, object value)
        {
            // A key that is not a T1 is taken as a reversed pair: value is cast to T1 and key to
            // T2. The casts throw if the objects are neither.
            if (key is T1)
            {
                Add((T1) key, (T2) value);
            }
            else
            {
                Add((T1) value, (T2) key);
            }
        }

        /// <summary>
        /// Determines whether the Collection contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the Collection.</param>
        /// <returns>true if the Collection contains an element with the key; otherwise, false.</returns>
        public bool Contains(object key)
        {
            // Pair types are tested before the bare key types. This way a pair is checked as an
            // entry even when T1 or T2 is a type a pair would also match, such as object.
            if (key is KeyValuePair<T1, T2>)
            {
                return Contains((KeyValuePair<T1, T2>) key);
            }
            if (key is KeyValuePair<T2, T1>)
            {
                return Contains((KeyValuePair<T2, T1>)key);
            }
            if (key is T1)
            {
                return ContainsKey((T1) key);
            }

            return key is T2 && ContainsKey((T2) key);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the Collection.
        /// </summary>
        /// <returns>An System.Collections.IDictionaryEnumerator that can be used to iterate through the collection.</returns>
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // This enumeration yields DictionaryEntry items from the forward map, with the T1 as
            // Key and the T2 as Value.
            return _dictionaryT1T2.GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether the Collection has a fixed size. Always returns false.
        /// </summary>
        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Gets an ICollection containing the keys of the Collection.
        /// </summary>
        ICollection IDictionary.Keys
        {
            get { return _dictionaryT1T2.Keys; }
        }

        /// <summary>
        /// Removes the element with the specified key from the Collection.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        public void Remove(object key)
        {
            // The tests are independent, not else-if. An object that is both a T1 and a T2, such
            // as a string when T1 is object, is removed in both directions.
            if (key is KeyValuePair<T1, T2>)
            {
                Remove((KeyValuePair<T1, T2>) key);
            }
            if (key is KeyValuePair<T2, T1>)
            {
                Remove((KeyValuePair<T2, T1>)key);
            }
            if (key is T1)
            {
                Remove((T1) key);
            }
            if (key is T2)
            {
                Remove((T2) key);
            }
        }

        /// <summary>
        /// Gets an ICollection containing the values of the Collection.
        /// </summary>
        ICollection IDictionary.Values
        {
            get { return _dictionaryT1T2.Values; }
        }

        /// <summary>
        /// Gets or sets the element with the specified key. The object can be of type T1 or T2.
        /// If the object is neither T1 nor T2, a KeyNotFoundException is raised on get and an InvalidCastException on set.
        /// </summary>
        /// <param name="key">The key of the element to get or set.</param>
        public object this[object key]
        {
            get
            {
                // T1 is tested first, so a key matching both types is looked up in the forward
                // map.
                if (key is T1)
                {
                    return this[(T1) key];
                }
                if (key is T2)
                {
                    return this[(T2)key];
                }

                throw new KeyNotFoundException(key.ToString());
            }
            
            set
            {
                // T1 is tested first here as well. The value must then cast to the opposite type.
                if (key is T1)
                {
                    this[(T1) key] = (T2) value;
                }
                else if (key is T2)
                {
                    this[(T2) key] = (T1) value;
                }
                else
                {
                    throw new InvalidCastException();
                }
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the elements of the Collection to an Array, starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from the Collection. The System.Array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            ((ICollection)_dictionaryT1T2).CopyTo(array, index);
        }

        /// <summary>
        /// Gets a value indicating whether access to the Collection is synchronized. Always returns false.
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public object SyncRoot
        {
            get { return null; }
        }

        #endregion
    }
}
