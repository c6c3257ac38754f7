/*
 * An observable list for one kind of view: only the diagram's assembly can add and remove items,
 * and each change raises Added or Removed for the renderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelsaBex.Collections;

namespace BelsaBex.Ots.BlockDiagram.Views
{
    /// <summary>
    /// The views of one kind on a diagram; renderers follow it through Added and Removed.
    /// </summary>
    public class ViewCollection<T> : IReadOnlyList<T>
    {
        private readonly List<T> _items = new List<T>();

        public event EventHandler<ItemAddedEventArgs<T>> Added;
        public event EventHandler<ItemRemovedEventArgs<T>> Removed;

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        internal void Add(T item)
        {
            _items.Add(item);
            Added?.Invoke(this, new ItemAddedEventArgs<T>(item));
        }

        internal void Remove(T item)
        {
            // Removes the first matching item; an item that is absent raises no Removed.
            if (_items.Remove(item))
            {
                Removed?.Invoke(this, new ItemRemovedEventArgs<T>(item));
            }
        }

        internal void Clear()
        {
            // A copy is walked because Remove changes the list, and removing one by one raises
            // Removed for each item in order.
            foreach (var item in _items.ToArray())
            {
                Remove(item);
            }
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
