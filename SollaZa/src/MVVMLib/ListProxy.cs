/*
 * Presents an ObservableCollection of source items as a list of proxy items made by a generator
 * delegate, and keeps that list in step with the source. Reads such as the indexer, Count,
 * IndexOf, Contains and enumeration use the private proxy list. Writes such as Add, Insert,
 * Remove, RemoveAt and Clear go to the source instead, and the source's CollectionChanged event
 * then updates the proxy list and raises a matching event from this object. After construction the
 * proxy list changes only in that handler, so its indexes must line up with the source's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SollaZa.MVVMLib
{
    public class ListProxy<SourceType, ProxyType> : IList<ProxyType>, INotifyCollectionChanged
    {
        ObservableCollection<SourceType> sourceCollection;
        /// <summary>
        /// Kept index-aligned with the source: newCollection[i] is the proxy generated for
        /// sourceCollection[i].
        /// </summary>
        List<ProxyType> newCollection = new List<ProxyType>();
        GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator;
        /// <summary>
        /// Turns a proxy back into a source item for the write methods; Remove works only if the
        /// returned value compares equal to an item held in the source.
        /// </summary>
        SourceFromProxyDelegate<SourceType, ProxyType> sourceFromProxy;


        public ListProxy(ObservableCollection<SourceType> sourceCollection, GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator, SourceFromProxyDelegate<SourceType, ProxyType> sourceFromProxy)
        {
            this.sourceCollection = sourceCollection;
            this.proxyGenerator = proxyGenerator;
            this.sourceFromProxy = sourceFromProxy;

            // The source's event now holds a reference to this proxy, so the proxy stays reachable
            // for as long as the source is.
            this.sourceCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(sourceCollection_CollectionChanged);

            foreach (SourceType source in sourceCollection)
            {
                newCollection.Add(proxyGenerator(source));
            }

        }

        private void OnCollectionChagned(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        private bool isModifyingSource = false;

        /// <summary>
        /// Applies each source change to newCollection at the same indexes, then raises the same
        /// kind of event carrying proxy items in place of source items.
        /// </summary>
        void sourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isModifyingSource)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var newItemsProxy = new List<ProxyType>();
                foreach (SourceType sourceItem in e.NewItems)
                {
                    var proxyItem = proxyGenerator(sourceItem);
                    newItemsProxy.Add(proxyItem);
                }
                // Example: the source inserts 2 items at index 3; their proxies are built in order
                // and inserted at 3, shifting the old proxies from 3 onward up by 2.
                newCollection.InsertRange(e.NewStartingIndex, newItemsProxy);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItemsProxy, e.NewStartingIndex));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var oldItemsProxy = new List<ProxyType>();

                // The outgoing proxies are collected before RemoveRange so the event can carry
                // them; removing 2 items at index 4 collects newCollection[4] and
                // newCollection[5].
                for (int x = 0; x < e.OldItems.Count; x++)
                {
                    oldItemsProxy.Add(newCollection[x + e.OldStartingIndex]);
                }
                newCollection.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItemsProxy, e.OldStartingIndex));
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                var oldItemsProxy = new List<ProxyType>();

                for (int x = 0; x < e.OldItems.Count; x++)
                {
                    oldItemsProxy.Add(newCollection[x + e.OldStartingIndex]);
                }
                // Removing first and then inserting at NewStartingIndex gives the final position:
                // moving index 1 to 3 turns [p0,p1,p2,p3] into [p0,p2,p3,p1], matching
                // ObservableCollection.Move.
                newCollection.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                newCollection.InsertRange(e.NewStartingIndex, oldItemsProxy);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, oldItemsProxy, e.NewStartingIndex, e.OldStartingIndex));

            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // The old proxies are copied out before removal so the Replace event reports both
                // the outgoing and the incoming proxies.
                var oldItemsProxy = newCollection.GetRange(e.OldStartingIndex, e.OldItems.Count);
                var newItemsProxy = new List<ProxyType>();
                foreach (SourceType sourceItem in e.NewItems)
                {
                    newItemsProxy.Add(proxyGenerator(sourceItem));
                }
                newCollection.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                newCollection.InsertRange(e.NewStartingIndex, newItemsProxy);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItemsProxy, oldItemsProxy, e.NewStartingIndex));
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clearing the source raises Reset; the proxy list is emptied, and it is refilled
                // only from e.NewItems when that is present.
                this.newCollection.Clear();

                if (e.NewItems != null)
                {
                    foreach (SourceType sourceItem in e.NewItems)
                    {
                        var proxyItem = proxyGenerator(sourceItem);
                        newCollection.Add(proxyItem);
                    }
                }

                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

        }

        #region IList<ProxyType> Members

        public int IndexOf(ProxyType item)
        {
            return newCollection.IndexOf(item);
        }

        public void Insert(int index, ProxyType item)
        {
            // Only the source is changed here; the resulting Add event inserts a fresh proxy from
            // proxyGenerator, which need not be the item passed in.
            sourceCollection.Insert(index, sourceFromProxy(item));
        }

        public void RemoveAt(int index)
        {
            sourceCollection.RemoveAt(index);
        }

        public ProxyType this[int index]
        {
            get
            {
                return newCollection[index];
            }
            set
            {
                // Setting by index throws, so changes must go through Insert, Add, Remove,
                // RemoveAt or Clear.
                throw new System.NotSupportedException();
            }
        }

        #endregion

        #region ICollection<ProxyType> Members

        public void Add(ProxyType item)
        {
            sourceCollection.Add(sourceFromProxy(item));
        }

        /// <summary>
        /// The source raises Reset, and the handler empties the proxy list.
        /// </summary>
        public void Clear()
        {
            sourceCollection.Clear();
        }

        public bool Contains(ProxyType item)
        {
           return newCollection.Contains(item);
        }

        public void CopyTo(ProxyType[] array, int arrayIndex)
        {
            this.newCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return newCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ProxyType item)
        {
            // Returns false, and no event is raised, when no source item equals the converted
            // proxy.
            return sourceCollection.Remove(sourceFromProxy(item));
        }

        #endregion

        #region IEnumerable<ProxyType> Members

        /// <summary>
        /// The List enumerator throws if the source changes during enumeration, because the handler
        /// edits newCollection.
        /// </summary>
        public IEnumerator<ProxyType> GetEnumerator()
        {
            return newCollection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return newCollection.GetEnumerator();
        }
        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion
    }
}
