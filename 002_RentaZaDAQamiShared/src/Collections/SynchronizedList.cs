/*
 * Wraps a List<T> so that each member that touches the list makes its one list call while holding
 * a lock on a single private object, which is exposed as SyncRoot. Each call is atomic by itself,
 * but a sequence such as reading Count and then an index is not. Callers that need such a sequence
 * lock SyncRoot around it themselves. Enumeration copies the items under the lock and then walks
 * the copy, so a foreach sees a snapshot that later changes do not affect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// A thread-safe version of List(T).
    /// </summary>
    /// <typeparam name="T">The type of elements in the list.</typeparam>
    public class SynchronizedList<T> : IList<T>
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Only GetRange replaces this list, and only on the new instance it builds; every other
        /// access goes through the lock.
        /// </summary>
        private List<T> _internalList = new List<T>();

        public SynchronizedList()
        {
        }

        public object SyncRoot
        {
            get { return _syncRoot; }            
        }

        public void AddRange(IEnumerable<T> collection)
        {
            lock (SyncRoot)
            {
                _internalList.AddRange(collection);
            }
        }

        public SynchronizedList<T> GetRange(int index, int count)
        {
            SynchronizedList<T> returnValue;
            lock (SyncRoot)
            {
                // The returned list holds a shallow copy of the range and has its own separate
                // lock. If index or count is out of range, List.GetRange throws, and the lock
                // statement still releases the lock.
                returnValue = new SynchronizedList<T> {_internalList = _internalList.GetRange(index, count)};
            }

            return returnValue;
        }

        public int IndexOf(T item)
        {
            int returnValue;
            lock (SyncRoot)
            {
                returnValue = _internalList.IndexOf(item);
            }

            return returnValue;
        }

        public void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                _internalList.RemoveAt(index);
            }
        }

        public T this[int index]
        {
            get
            {
                T returnValue;
                lock (SyncRoot)
                {
                    returnValue = _internalList[index];
                }

                return returnValue;
            }
            set
            {
                lock (SyncRoot)
                {
                    _internalList[index] = value;
                }
            }
        }

        public void Add(T item)
        {
            lock (SyncRoot)
            {
                _internalList.Add(item);
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                _internalList.Clear();
            }
        }

        public bool Contains(T item)
        {
            bool returnValue;
            lock (SyncRoot)
            {
                returnValue = _internalList.Contains(item);
            }

            return returnValue;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot)
            {
                _internalList.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                int returnValue;
                lock (SyncRoot)
                {
                    returnValue = _internalList.Count;
                }
                    
                return returnValue;
            }
        }

        public void Insert(int index, T item)
        {
            lock (SyncRoot)
            {
                _internalList.Insert(index, item);
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            bool returnValue;
            lock (SyncRoot)
            {
                returnValue = _internalList.Remove(item);
            }

            return returnValue;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] arr;
            lock (SyncRoot)
            {
                // Because the copy is made under the lock, the enumerator never sees a change
                // partway through. With three items and an Add running on another thread, the
                // enumeration yields exactly the three items copied here.
                arr = _internalList.ToArray();
            }
            return arr.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
