using System;
using System.Collections.Generic;

namespace BelsaBex.Collections
{
    /// <summary>
    /// Fixed-size, thread-safe ring buffer that raises DataAdded for every item added.
    /// </summary>
    public interface IThreadSafeCircularBuffer<T> : IEnumerable<T>
    {
        int Count { get; }

        int Capacity { get; }

        void Add(T item);

        event EventHandler<T> DataAdded;

        T RemoveOldest();

        void Clear();

        T First();

        T Last();

        void SetNewCapacity(int capacity);
    }
}
