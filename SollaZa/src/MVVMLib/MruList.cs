using System;
using System.Collections;
using System.Collections.Generic;

namespace SollaZa.MVVMLib
{
    /// <summary>
    /// Most recently used list: the newest item first, each item once, at most MaxCount items.
    /// </summary>
    public class MruList<T> : IEnumerable<T>
    {
        private List<T> items = new List<T>();

        public int MaxCount { get; private set; }

        public event EventHandler ListChanged;

        public MruList(int maxCount, IEnumerable<T> initialItems)
        {
            MaxCount = maxCount;
            foreach (T item in initialItems)
            {
                if (!items.Contains(item) && items.Count < maxCount)
                {
                    items.Add(item);
                }
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Puts the item first, dropping an earlier copy of it and the oldest items over MaxCount.
        /// </summary>
        public void Add(T item)
        {
            items.Remove(item);
            items.Insert(0, item);
            if (items.Count > MaxCount)
            {
                items.RemoveRange(MaxCount, items.Count - MaxCount);
            }
            OnListChanged();
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item))
            {
                return false;
            }
            OnListChanged();
            return true;
        }

        private void OnListChanged()
        {
            if (ListChanged != null)
            {
                ListChanged(this, EventArgs.Empty);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
