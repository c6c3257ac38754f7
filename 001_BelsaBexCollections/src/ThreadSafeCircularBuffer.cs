/*
 * Keeps the most recent items in a fixed-size ring, and every public operation takes one shared
 * lock. Add writes at the end index and advances it. Once the ring is full, Add also advances the
 * start index, so the oldest item is overwritten. Reads and enumeration work from the start index
 * for count items. Setting a new capacity discards all contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelsaBex.Collections
{
    [System.Diagnostics.DebuggerDisplay("Count = {Count}, Capacity = {Capacity}")]
    [System.Diagnostics.DebuggerTypeProxy(typeof(ThreadSafeCircularBuffer<>.DebugView))]
    public sealed class ThreadSafeCircularBuffer<T> : IThreadSafeCircularBuffer<T>
    {
        private int _count;

        /// <summary>
        /// _end is the slot for the next write, and _start is the slot of the oldest held item.
        /// </summary>
        private int _end;
        private int _start;

        private readonly object _lock = new object();
        private T[] _buffer = Array.Empty<T>();

        public ThreadSafeCircularBuffer(int capacity)
        {
            SetNewCapacity(capacity);
        }

        public void SetNewCapacity(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentException("Capacity must be greater than zero.", nameof(capacity));
            }
            lock (_lock)
            {
                Capacity = capacity;
                _buffer = new T[Capacity];
                _start = 0;
                _end = 0;
                _count = 0;
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _count;
                }
            }
        }
        public int Capacity { get; private set; }

        public void Add(T item)
        {
            lock (_lock)
            {
                _buffer[_end] = item;
                // Handlers run while the lock is held, before the indices move.
                DataAdded?.Invoke(this, item);

                GetNewIndex(ref _end);
                
                
                // Example with capacity 3 holding a, b, c: adding d writes slot 0 and end becomes
                // 1, then start moves from 0 to 1, so b is now the oldest.
                if (_count == Capacity)
                {
                    GetNewIndex(ref _start);
                }
                else
                {
                    _count++;
                }
            }
        }
        public event EventHandler<T> DataAdded;

        public T RemoveOldest()
        {
            lock (_lock)
            {
                if (_count == 0)
                {
                    throw new InvalidOperationException("The buffer is empty.");
                }
                var result = _buffer[_start];
                // Only the index moves; the slot keeps its old value until it is overwritten.
                GetNewIndex(ref _start);

                _count--;
                return result;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                // The array contents stay in place, and resetting the counters is enough for every
                // read to treat the buffer as empty.
                _start = 0;
                _end = 0;
                _count = 0;
            }
        }

        public T First()
        {
            lock (_lock)
            {
                if (_count == 0)
                {
                    throw new InvalidOperationException("The buffer is empty.");
                }

                return _buffer[_start];
            }
        }

        public T Last()
        {
            lock (_lock)
            {
                if (_count == 0)
                {
                    throw new InvalidOperationException("The buffer is empty.");
                }

                // Adding Capacity before the modulo keeps the index non-negative: with end 0 and
                // capacity 3, (0 - 1 + 3) % 3 gives slot 2.
                return _buffer[(_end - 1 + Capacity) % Capacity];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_lock)
            {
                // The lock is taken on the first MoveNext and held until enumeration ends or the
                // enumerator is disposed.
                var count = _count;
                for (var i = 0; i < count; i++)
                {
                    yield return _buffer[(_start + i) % Capacity];
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Moves the index to the next.
        ///
        /// Also reseting it to the beginning, if neccesary.
        /// </summary>
        private void GetNewIndex(ref int index)
        {
            // Example with capacity 3: index 2 becomes 3, then wraps to 0. A single subtraction is
            // enough because the index is always below Capacity on entry.
            index++;
            if (index >= Capacity)
            {
                index -= Capacity;
            }
        }

            [System.Diagnostics.DebuggerNonUserCode]
        private sealed class DebugView
        {
            private readonly ThreadSafeCircularBuffer<T> _buffer;

            public DebugView(ThreadSafeCircularBuffer<T> buffer)
            {
                _buffer = buffer;
            }

            /// <summary>
            /// RootHidden shows the array elements directly under the buffer in the debugger, and
            /// the array is built by enumerating, oldest first.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
            public T[] Items => _buffer.ToArray();
        }
    }
}
