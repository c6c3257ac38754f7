/*
 * Carries the single item that was removed, for handlers of removal events.
 */
using System;

namespace BelsaBex.Collections
{
    public class ItemRemovedEventArgs<T> : EventArgs
    {
        public T Item { get; }

        public ItemRemovedEventArgs(T item)
        {
            Item = item;
        }
    }
}
