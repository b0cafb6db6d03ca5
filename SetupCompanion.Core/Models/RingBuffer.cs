/*
 * Stores items in a fixed array read from a moving start index. Once the array is full, adding
 * overwrites the oldest slot instead of shifting the others. Enumeration copies the current order
 * into a snapshot under the same lock that Add uses, so callers can iterate while items keep
 * arriving. Every add raises a Reset change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SetupCompanion.Core.Models
{
    /// <summary>
    /// Keeps the last <c>capacity</c> items in the order they were added; a new item past the capacity
    /// drops the oldest.
    /// </summary>
    public class RingBuffer<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly T[] _items;
        private int _start;

        public RingBuffer(int capacity)
        {
            _items = new T[capacity];
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count { get; private set; }

        public void Add(T item)
        {
            lock (_items)
            {
                if (Count < _items.Length)
                {
                    // While the buffer is not full, the next slot is start plus count, wrapped.
                    // For example, with capacity 3, start 0 and count 2, the item goes to index 2.
                    _items[(_start + Count++) % _items.Length] = item;
                }
                else
                {
                    // When full, the slot at start holds the oldest item; overwriting it and then
                    // advancing start makes the next item the new oldest.
                    _items[_start] = item;
                    _start = (_start + 1) % _items.Length;
                }
            }
            // Raised after the lock is released, and always as Reset, because a wrap shifts every
            // item's position.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] snapshot;
            lock (_items)
            {
                snapshot = new T[Count];
                for (var i = 0; i < Count; i++)
                {
                    snapshot[i] = _items[(_start + i) % _items.Length];
                }
            }
            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
