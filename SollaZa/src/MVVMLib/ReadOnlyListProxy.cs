/*
 * Keeps a read-only list of proxy items index-aligned with an ObservableCollection of source
 * items, making one proxy per source item through the generator delegate. After construction the
 * proxy list changes only in the source's CollectionChanged handler. That handler applies each
 * Add, Remove, Move, Replace or Reset at the same indexes and raises it again with proxy items.
 * ContainerForItem relies on this alignment to map a source item to its proxy by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

namespace SollaZa.MVVMLib
{
    public class ReadOnlyListProxy<SourceType, ProxyType> : IEnumerable<ProxyType>, INotifyCollectionChanged
    {
        ObservableCollection<SourceType> sourceCollection;
        /// <summary>
        /// newCollection[i] is the proxy for sourceCollection[i]; each handler branch keeps that
        /// pairing.
        /// </summary>
        List<ProxyType> newCollection = new List<ProxyType>();
        GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator;

        public ReadOnlyListProxy(ObservableCollection<SourceType> sourceCollection, GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator)
        {
            this.sourceCollection = sourceCollection;
            this.proxyGenerator = proxyGenerator;

            this.sourceCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(sourceCollection_CollectionChanged);

            // Existing items get their proxies in source order, so the alignment holds before the
            // first change event.
            foreach (SourceType source in sourceCollection)
            {
                newCollection.Add(proxyGenerator(source));
            }
        }

        public ProxyType ContainerForItem(SourceType item)
        {
            // IndexOf finds the first equal source item, so duplicates all map to the first one's
            // proxy; an item not in the source gives -1, and the List indexer then throws
            // ArgumentOutOfRangeException.
            return newCollection[sourceCollection.IndexOf(item)];
        }

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;


        private void OnCollectionChagned(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        #endregion

        #region IEnumerable<ProxyType> Members

        /// <summary>
        /// Enumerates the proxy list directly; a source change during enumeration makes the List
        /// enumerator throw.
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

        private bool isModifyingSource = false;

        /// <summary>
        /// Each branch edits newCollection before raising its event, so listeners that read this
        /// list from their handler already see the change.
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
                // Example: adding one item at index 0 inserts its new proxy at 0 and shifts every
                // existing proxy up by one.
                newCollection.InsertRange(e.NewStartingIndex, newItemsProxy);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItemsProxy, e.NewStartingIndex));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var oldItemsProxy = new List<ProxyType>();

                for (int x = 0; x < e.OldItems.Count; x++)
                {
                    // The outgoing proxies are collected before RemoveRange so the Remove event
                    // can carry them; removing 1 item at index 2 collects newCollection[2].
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
                // Remove-then-insert gives the final order: moving index 3 to 0 turns
                // [p0,p1,p2,p3] into [p3,p0,p1,p2], matching ObservableCollection.Move.
                newCollection.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                newCollection.InsertRange(e.NewStartingIndex, oldItemsProxy);
                OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, oldItemsProxy, e.NewStartingIndex, e.OldStartingIndex));

            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // The old proxies are copied before removal so the event reports both sides.
                // Setting source[2] yields one old and one new proxy, and ObservableCollection
                // sets both starting indexes to 2.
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
                // A Reset from clearing the source empties the proxy list; proxies are rebuilt
                // only from e.NewItems when it is present.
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
    }
}
