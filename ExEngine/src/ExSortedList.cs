using System;
using System.Collections.Generic;

namespace ExEngine
{
    /// <summary>
    /// List kept in CompareTo order; an item goes after the items that compare equal to it.
    /// </summary>
    public class ExSortedList<T> where T : IComparable<T>
    {
        private List<T> items = new List<T>();

        public int Count { get { return items.Count; } }

        public T this[int index] { get { return items[index]; } }

        public void Add(T item)
        {
            Insert(item);
        }

        /// <summary>
        /// Inserts item at its sorted place and returns that index.
        /// </summary>
        public int Insert(T item)
        {
            int low = 0, high = items.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (items[mid].CompareTo(item) <= 0)
                    low = mid + 1;
                else
                    high = mid;
            }
            items.Insert(low, item);
            return low;
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// The key of the item at index has changed: moves it to its sorted place and returns the new index.
        /// </summary>
        public int UpdateItem(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            return Insert(item);
        }
    }
}
