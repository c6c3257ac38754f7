/*
 * Tests two collection types through their public members. The first is a fixed-capacity ring
 * buffer that overwrites its oldest item and raises DataAdded on every add. The second is an
 * observable collection whose range adds raise a single change notification, in a mode the caller
 * chooses.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using BelsaBex.Collections;
using Xunit;

namespace BelsaBex.Tests.Collections
{
    public class ThreadSafeCircularBufferTests
    {
        [Fact]
        public void AddWrapsOverTheOldestAndRaisesDataAdded()
        {
            // With capacity 3 and adds of 1 to 4, the fourth add overwrites 1, so the buffer reads
            // oldest first as 2, 3, 4. DataAdded still fired for all four adds, including the one
            // that pushed 1 out.
            IThreadSafeCircularBuffer<int> buffer = new ThreadSafeCircularBuffer<int>(3);
            var added = new List<int>();
            buffer.DataAdded += (s, item) => added.Add(item);

            for (var i = 1; i <= 4; i++)
            {
                buffer.Add(i);
            }

            Assert.Equal(new[] { 2, 3, 4 }, buffer.ToArray());
            Assert.Equal(new[] { 1, 2, 3, 4 }, added);
            Assert.Equal(2, buffer.First());
            Assert.Equal(4, buffer.Last());
            Assert.Equal(2, buffer.RemoveOldest());
            Assert.Equal(2, buffer.Count);
        }

        [Fact]
        public void SetNewCapacityEmptiesAndEmptyBufferRefusesReads()
        {
            var buffer = new ThreadSafeCircularBuffer<int>(2);
            buffer.Add(1);
            // Changing the capacity drops the item already held, so the reads that follow run
            // against an empty buffer. A capacity of zero is refused with ArgumentException.
            buffer.SetNewCapacity(5);

            Assert.Equal(5, buffer.Capacity);
            Assert.Empty(buffer);
            Assert.Throws<System.InvalidOperationException>(() => buffer.Last());
            Assert.Throws<System.ArgumentException>(() => buffer.SetNewCapacity(0));
        }
    }

    public class ObservableCollectionWithRangeTests
    {
        [Fact]
        public void AddRangeRaisesOneNotification()
        {
            var collection = new ObservableCollectionWithRange<int>(new List<int> { 1 });
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (s, e) => events.Add(e);

            collection.AddRange(new[] { 2, 3 });
            collection.AddRange(new[] { 4 }, ECollectionChangeNotificationMode.Reset);

            Assert.Equal(new[] { 1, 2, 3, 4 }, collection);
            // The first call uses the default mode and gives one Add event starting at index 1,
            // where 2 lands after the existing 1. The Reset call also gives one event, so two
            // calls yield two events.
            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(1, events[0].NewStartingIndex);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[1].Action);
        }
    }
}
