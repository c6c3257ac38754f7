/*
 * Extends the framework's observable collection so that many items can be appended at once and
 * reported by one change notification instead of one per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelsaBex.Collections
{
    public class ObservableCollectionWithRange<T> : ObservableCollection<T>
    {
        public ObservableCollectionWithRange()
        {
        }

        public ObservableCollectionWithRange(List<T> list) : base(list)
        {
        }

        public ObservableCollectionWithRange(IEnumerable<T> collection) : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> itemsToAdd, ECollectionChangeNotificationMode notificationMode = ECollectionChangeNotificationMode.Add)
        {
            if (itemsToAdd == null)
            {
                throw new ArgumentNullException("itemsToAdd");
            }
            // Throws if a collection-changed handler tries to modify the collection while it is
            // being notified.
            CheckReentrancy();
            // The count before adding is the index of the first new item, which the Add
            // notification uses as its starting index.
            var count = this.Count;

            // A List argument is used as it is; any other sequence is copied once, so it is
            // enumerated only once.
            var addedItems = itemsToAdd as List<T> ?? new List<T>(itemsToAdd);

            foreach (var item in addedItems)
            {
                // Adding through Items skips the base class's per-item events, leaving the single
                // notification below.
                this.Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            

            if (notificationMode == ECollectionChangeNotificationMode.Reset)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems, count));
            }
        }
    }
    
    public enum ECollectionChangeNotificationMode
    {
        Add,
        Reset,
    }
}
