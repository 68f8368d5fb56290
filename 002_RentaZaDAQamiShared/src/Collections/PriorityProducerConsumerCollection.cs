/*
 * Producer/consumer collection that keeps one first-in first-out queue per priority level and
 * hands out the oldest item of the lowest-numbered non-empty level. Every read and write takes the
 * same lock. Enumeration, copying and ToArray list the items level by level, lowest number first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    public class PriorityProducerConsumerCollection<T> : IProducerConsumerCollection<T> where T : IPriorityProducerConsumerCollectionItem
    {
        private readonly Queue<T>[] _queues;
        
        private readonly object _syncRoot = new object();

        public PriorityProducerConsumerCollection(int numLevels)
        {
            this._queues = new Queue<T>[numLevels];
            for (var i = 0; i < this._queues.Length; i++)
            {
                this._queues[i] = new Queue<T>();
            }
        }

        #region IProducerConsumerCollection<T>

        /// <inheritdoc />
        public bool TryAdd(T item)
        {
            lock (this.SyncRoot)
            {
                // Priorities at or beyond the last level all share the last queue; e.g. with 3
                // levels, priorities 2, 5 and 9 all go to queue 2. Adding never fails, so this
                // returns true.
                if (item.Priority < this._queues.Length - 1)
                {
                    this._queues[item.Priority].Enqueue(item);
                }
                else
                {
                    this._queues.Last().Enqueue(item);
                }
                return true;
            }
        }

        /// <inheritdoc />
        public bool TryTake(out T item)
        {
            lock (this.SyncRoot)
            {
                // Scans from level 0 upward, so higher-numbered levels wait until every lower
                // level is empty.
                var queue = this._queues.FirstOrDefault(q => q.Any());
                if (queue == null)
                {
                    item = default(T);
                    return false;
                }
                item = queue.Dequeue();
                return true;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Copies the items into a list under the lock and enumerates the copy, so the caller
            // sees a snapshot and holds no lock while enumerating.
            var list = new List<T>();
            lock (this.SyncRoot)
            {
                foreach (var queue in this._queues)
                {
                    list.AddRange(queue.ToArray());
                }
            }
            return list.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <inheritdoc />
        public void CopyTo(Array array, int index)
        {
            // Needs a T[]; an array of any other type fails the cast.
            this.CopyTo((T[])array, index);
        }

        /// <inheritdoc />
        public void CopyTo(T[] array, int index)
        {
            if (index < 0)
                throw new IndexOutOfRangeException("Index must be positive");

            lock (this.SyncRoot)
            {
                if (array.Length - index < this.Count)
                    throw new ArgumentException("array.Length - index < Count");

                // Each level is written right after the previous one, so the array holds the items
                // in the order TryTake would remove them.
                foreach (var queue in this._queues)
                {
                    queue.CopyTo(array, index);
                    index += queue.Count;
                }
            }
        }

        /// <inheritdoc />
        public T[] ToArray()
        {
            // The lock is reentrant, so Count and CopyTo can take it again inside this block, and
            // the count cannot change before the copy ends.
            lock (this.SyncRoot)
            {
                var array = new T[this.Count];
                this.CopyTo(array, 0);
                return array;
            }
        }

        /// <inheritdoc />
        public int Count
        {
            get
            {
                lock (this.SyncRoot)
                {
                    return this._queues.Sum(queue => queue.Count);
                }
            }
        }

        /// <inheritdoc />
        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <inheritdoc />
        public object SyncRoot
        {
            get
            {
                return this._syncRoot;
            }
        }
        #endregion
    }
}
