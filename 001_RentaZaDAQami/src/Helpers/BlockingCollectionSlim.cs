/*
 * A bounded producer-consumer queue built on a ConcurrentQueue and two auto-reset events: one
 * wakes takers after an add or on completion, the other wakes producers after a take. Add blocks
 * while the queue is at capacity. TryTakeWait blocks while the queue is empty, until an item
 * arrives or adding completes. TryTakeNoWait never blocks. After CompleteAdding, further adds
 * throw, and takers drain what is left before returning false.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RentaZa.DAQami.Helpers
{
    public class BlockingCollectionSlim<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        /// <summary>
        /// Signalled after each enqueue and on completion. Because it auto-resets, each Set
        /// releases at most one waiting taker.
        /// </summary>
        private readonly AutoResetEvent _addEvent = new AutoResetEvent(false);
        /// <summary>
        /// Signalled after each successful take, so a producer blocked at capacity rechecks the
        /// count.
        /// </summary>
        private readonly AutoResetEvent _takeEvent = new AutoResetEvent(false);

        /// <summary>
        /// A capacity of int.MaxValue means Add in practice never waits.
        /// </summary>
        public BlockingCollectionSlim()
            : this(int.MaxValue)
        {
        }

        public BlockingCollectionSlim(int capacity)
        {
            Capacity = capacity;
        }

        public bool IsAddingCompleted
        {
            get;
            private set;
        }

        public void CompleteAdding()
        {
            IsAddingCompleted = true;
            _addEvent.Set();
        }

        public int Count
        {
            get { return _queue.Count; }
        }

        public bool IsEmpty
        {
            get { return _queue.IsEmpty; }
        }

        public int Capacity
        {
            get;
            private set;
        }

        public void Add(T value)
        {
            if (IsAddingCompleted)
            {
                throw new InvalidOperationException();
            }

            // A loop rather than an if, because a wake does not promise room; the count is
            // rechecked after every wake.
            while (_queue.Count >= Capacity)
            {
                _takeEvent.WaitOne();
            }

            _queue.Enqueue(value);
            _addEvent.Set();
        }

        public bool TryTakeWait(out T value)
        {
            while (!_queue.TryDequeue(out value))
            {
                if (IsAddingCompleted)
                {
                    // Passes the wake on so every other waiting taker also sees completion.
                    _addEvent.Set();
                    return false;
                }

                _addEvent.WaitOne();
            }

            _takeEvent.Set();
            // While completion is set, each taker that gets an item signals again, so the next
            // waiting taker also wakes to drain or finish.
            if (IsAddingCompleted)
            {
                _addEvent.Set();
            }
            return true;
        }

        public bool TryTakeNoWait(out T value)
        {
            if (_queue.TryDequeue(out value))
            {
                _takeEvent.Set();
                return true;
            }
            return false;
        }
    }
}
