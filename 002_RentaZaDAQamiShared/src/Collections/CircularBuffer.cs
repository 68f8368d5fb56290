/*
 * Fixed-capacity first-in first-out ring over one array, with item and block enqueue and dequeue,
 * and index access counted from the oldest item. Block operations copy in at most two pieces,
 * split at the end of the array. _head is the oldest item and _tail the next free slot; _count
 * tells full from empty, because head equals tail in both cases. The array is never resized and
 * nothing is locked. The binary-search extensions assume the items are in ascending order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    public class CircularBuffer<T> : IEnumerable<T>, ICollection where T : IComparable
    {
        private int _head;
        private int _tail;
        private T[] _buffer;
        private int _count;

        public CircularBuffer(int capacity)
        {
            // Zero is allowed, but Enqueue on such a buffer always throws because the buffer is
            // full.
            if (capacity < 0)
                throw new ArgumentException("capacity");

            _buffer = new T[capacity];
        }

        public void Clear()
        {
            // Only the positions are reset; old elements stay referenced in the array until they
            // are overwritten.
            _head = 0;
            _tail = 0;
            _count = 0;
        }

        public void Enqueue(T value)
        {
            if (_count >= _buffer.Length)
                throw new InvalidOperationException("The buffer is full");
            _buffer[_tail] = value;
            if (_tail == _buffer.Length - 1)
                _tail = 0;
            else
                _tail++;
            _count++;
        }

        public void EnqueueAll(IEnumerable<T> values)
        {
            // Arrays are passed straight through; any other sequence is first copied to an array
            // so its length is known before anything is written.
            if (values is T[])
            {
                EnqueueAll((T[])values);
            }
            else
            {
                EnqueueAll(values.ToArray());
            }
        }

        public void EnqueueAll(T[] values)
        {
            var valuesCount = values.Length;
            // The whole batch is rejected if it would overflow, so nothing is written when this
            // throws.
            if (_count + values.Length > _buffer.Length)
                throw new ArgumentException();
            // The batch fits before the end of the array, so one copy is enough. E.g. capacity 8,
            // tail 5, 3 values: slots 5 to 7 are filled and the tail wraps to 0.
            if (_tail + valuesCount <= _buffer.Length)
            {
                Array.Copy(values, 0, _buffer, _tail, valuesCount);
                _tail += valuesCount;
                if (_tail == _buffer.Length)
                {
                    _tail = 0;
                }
            }
            else
            {
                // The batch wraps, so the end of the array is filled first and the rest goes from
                // slot 0. E.g. capacity 8, tail 6, 5 values: 2 go to slots 6-7, 3 go to slots 0-2,
                // and the tail becomes 3.
                var copyCount1 = _buffer.Length - _tail;
                Array.Copy(values, 0, _buffer, _tail, copyCount1);
                var copyCount2 = valuesCount - copyCount1;
                if (copyCount2 > 0)
                {
                    Array.Copy(values, copyCount1, _buffer, 0, copyCount2);
                }
                _tail = copyCount2;
            }
            _count += valuesCount;
        }

        public T this[int index]
        {
            get
            {
                if (index >= _count)
                    throw new IndexOutOfRangeException();
                // Maps a logical index to a slot by subtracting the capacity once. E.g. capacity
                // 8, head 6, index 3 gives 9, so slot 1. One subtraction suffices because head <
                // capacity and index < count <= capacity.
                var i = _head + index;
                if (i >= _buffer.Length)
                    return _buffer[i - _buffer.Length];
                return _buffer[i];
            }
            set
            {
                if (index >= _count)
                    throw new IndexOutOfRangeException();
                var i = _head + index;
                if (_head + index >= _buffer.Length)
                    _buffer[i - _buffer.Length] = value;
                else
                    _buffer[i] = value;
            }
        }

        public T Dequeue()
        {
            if (_count < 1)
                throw new InvalidOperationException("The buffer is empty");
            // The slot is not cleared, so the dequeued value stays referenced in the array.
            var value = _buffer[_head];
            if (_head == _buffer.Length - 1)
                _head = 0;
            else
                _head++;
            _count--;
            return value;
        }

        public IEnumerable<T> DequeueAll(int count)
        {
            if (count > _count)
                throw new ArgumentOutOfRangeException("count");
            var result = new T[count];
            // Strictly less than capacity means the block stops before the end of the array, so no
            // wrap occurs. When head + count equals capacity, the else branch copies everything as
            // its first piece and zero items as its second.
            if (_head + count < _buffer.Length)
            {
                Array.Copy(_buffer, _head, result, 0, count);
                _head += count;
                if (_head >= _buffer.Length)
                    _head -= _buffer.Length;
            }
            else
            {
                var copyCount1 = _buffer.Length - _head;
                Array.Copy(_buffer, _head, result, 0, copyCount1);
                var copyCount2 = count - copyCount1;
                Array.Copy(_buffer, 0, result, copyCount1, copyCount2);
                // E.g. capacity 8, head 6, count 4: slots 6-7 and then 0-1 are copied, and the
                // head becomes 10 - 8 = 2.
                _head += count;
                if (_head >= _buffer.Length)
                    _head -= _buffer.Length;
            }
            _count -= count;
            return result;
        }

        public void DequeueAllThrowAway(int count)
        {
            if (count > _count)
                throw new ArgumentOutOfRangeException("count");
            // Drops the oldest count items without copying anything; only the head and the count
            // move.
            if (_head + count < _buffer.Length)
            {
                _head += count;
                if (_head >= _buffer.Length)
                    _head -= _buffer.Length;
            }
            else
            {
                _head += count;
                if (_head >= _buffer.Length)
                    _head -= _buffer.Length;
            }
            _count -= count;
        }

        public IList<T> GetRange(int startIndex, int count)
        {
            if (startIndex + count > _count)
                throw new ArgumentException();
            // The modulo turns the logical start into a slot. E.g. capacity 8, head 6, startIndex
            // 3 gives slot 1. The result is a new array, not a view into the buffer.
            var absoluteStart = (_head + startIndex) % _buffer.Length;
            var first = new T[count];
            if (absoluteStart + count < _buffer.Length)
            {
                Array.Copy(_buffer, absoluteStart, first, 0, count);
            }
            else
            {
                var firstSize = _buffer.Length - absoluteStart;
                Array.Copy(_buffer, absoluteStart, first, 0, firstSize);
                var secondSize = count - firstSize;
                Array.Copy(_buffer, 0, first, firstSize, secondSize);
            }
            return first;
        }

        public int Capacity => _buffer.Length;

        public int Count => _count;

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator<T>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator<T>(this);
        }

        public void CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException();
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (array.Length - index < _count)
                throw new ArgumentException();

            // Uses the same two-piece copy as DequeueAll, writing the items oldest first from
            // index on, without changing the head or the count.
            if (_head + _count < _buffer.Length)
                Array.Copy(_buffer, _head, array, index, _count);
            else
            {
                var copyCount1 = _buffer.Length - _head;
                Array.Copy(_buffer, _head, array, index, copyCount1);
                var copyCount2 = _count - copyCount1;
                Array.Copy(_buffer, 0, array, index + copyCount1, copyCount2);
            }
        }

        public bool IsSynchronized => false;

        public object SyncRoot => null;

        /// <summary>
        /// Steps through logical indices 0 to count - 1 using the indexer on the live buffer, not a
        /// snapshot, so items come out in queue order.
        /// </summary>
        private class Enumerator<TBuffer> : IEnumerator<TBuffer> where TBuffer : IComparable
        {
            private CircularBuffer<TBuffer> _buffer;
            private int _index = -1;

            public Enumerator(CircularBuffer<TBuffer> buffer)
            {
                _buffer = buffer;
            }

            public object Current => _buffer[_index];

            public bool MoveNext()
            {
                // The count is read on every call, and enumeration stops once the index reaches
                // the last item.
                if (_index == _buffer._count - 1)
                    return false;
                _index++;
                return true;
            }

            public void Reset()
            {
                _index = -1;
            }

            TBuffer IEnumerator<TBuffer>.Current => _buffer[_index];

            public void Dispose()
            {
                _buffer = null;
            }
        }
    }

    public static class CircularBufferExtensions
    {
        /// <summary>
        /// On a hit this returns the matching index; on a miss it returns the bitwise complement of
        /// the insertion point. E.g. items 1, 3, 5 and value 4: m=1 (3 &lt; 4) gives start 2, m=2
        /// (5 &gt; 4) gives end 1, the loop ends, and ~2 = -3 is returned.
        /// </summary>
        public static int BinarySearch<T>(this CircularBuffer<T> buffer, T value) where T : IComparable
        {
            if (buffer.Count == 1)
                return 0;
            var start = 0;
            var end = buffer.Count - 1;
            while (start <= end)
            {
                var m = (start + end) / 2;
                var item = buffer[m];
                var cmp = value.CompareTo(item);
                if (cmp == 0)
                    return m;
                if (cmp > 0)
                    start = m + 1;
                else
                    end = m - 1;
            }
            return ~start;
        }

        /// <summary>
        /// Turns a miss into an existing index: the item above the value when roundUp is true,
        /// otherwise the item below, clamped to 0 and Count - 1. With 1, 3, 5 and value 4, roundUp
        /// gives 2 and otherwise 1; value 9 gives 2 either way.
        /// </summary>
        public static int BinarySearch<T>(this CircularBuffer<T> buffer, T value, bool roundUp) where T : IComparable
        {
            var index = buffer.BinarySearch<T>(value);
            if (index >= 0)
                return index;
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= buffer.Count)
                return buffer.Count - 1;
            return roundUp ? index : index-1;
        }

        public static int BinarySearchNearest(this CircularBuffer<double> buffer, double value)
        {
            int index = buffer.BinarySearch(value);
            if (index >= 0)
                return index;
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= buffer.Count)
                return buffer.Count - 1;
            // Picks the closer of the two neighbours, and an exact tie goes to the higher index.
            // E.g. 1, 3, 5 and value 4: dhigh 1 and dlow 1, so the result is 2.
            var dhigh = buffer[index] - value;
            var dlow = value - buffer[index - 1];
            return (dhigh > dlow) ? index - 1 : index;
        }
    }
}
