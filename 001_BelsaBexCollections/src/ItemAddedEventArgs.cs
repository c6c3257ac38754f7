/*
 * Carries the single item that was added to event handlers.
 */
using System;

namespace BelsaBex.Collections
{
    public class ItemAddedEventArgs<T> : EventArgs
    {
        public T Item { get; }

        public ItemAddedEventArgs(T item)
        {
            Item = item;
        }
    }
}
