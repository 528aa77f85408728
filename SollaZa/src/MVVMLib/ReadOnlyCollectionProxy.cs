/*
 * Exposes any INotifyCollectionChanged source as a read-only, change-notifying sequence of
 * proxies, pairing each source item with its proxy in a BiDictionary. The constructor subscribes
 * to the source and then replays a Reset through its own handler, which builds the first pairs by
 * enumerating the sender. Proxies are enumerated in the mapping's key order, not by source index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SollaZa.MVVMLib
{
    public class ReadOnlyCollectionProxy<SourceType, ProxyType> : IEnumerable<ProxyType>, INotifyCollectionChanged
    {
        INotifyCollectionChanged sourceCollection;
        /// <summary>
        /// BiDictionary rejects duplicates, so an equal source item added twice, or a generator
        /// that returns an equal proxy twice, makes the handler throw.
        /// </summary>
        BiDictionary<SourceType, ProxyType> mapping = new BiDictionary<SourceType, ProxyType>();
        GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator;

        public ReadOnlyCollectionProxy(INotifyCollectionChanged sourceCollection, GenerateProxyDelegate<SourceType, ProxyType> proxyGenerator)
        {
            this.sourceCollection = sourceCollection;
            this.proxyGenerator = proxyGenerator;

            this.sourceCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(sourceCollection_CollectionChanged);

            // Passing the source as sender lets the Reset branch enumerate it, so the source must
            // also be an IEnumerable<SourceType>.
            this.sourceCollection_CollectionChanged(sourceCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<ProxyType> GetEnumerator()
        {
            return mapping.GetEnumeratorB();
        }



        IEnumerator IEnumerable.GetEnumerator()
        {
            return mapping.GetEnumeratorB();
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

        private ProxyType CreateProxy(SourceType sourceItem)
        {
            return proxyGenerator(sourceItem);
        }

        private void sourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // One Add event without an index is raised for each new proxy, not one event for
                // the batch.
                foreach (SourceType sourceItem in e.NewItems)
                {
                    ProxyType proxyItem = CreateProxy(sourceItem);
                    mapping.Add(sourceItem, proxyItem);

                    this.OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, proxyItem));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Reported indexes start at OldStartingIndex and rise by one for each item:
                // removing 2 items at index 5 reports the proxies at 5 and 6.
                int currentIndex = e.OldStartingIndex;

                foreach (SourceType sourceItem in e.OldItems)
                {
                    // The proxy is read before RemoveForA drops the pair, because the event needs
                    // it.
                    ProxyType proxyItem = mapping.LookupB(sourceItem);
                    mapping.RemoveForA(sourceItem);

                    this.OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, proxyItem, currentIndex));
                    currentIndex++;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                mapping.Clear();

                // The rebuild reads the current source contents from the sender rather than from
                // the event arguments.
                foreach (SourceType sourceItem in sender as IEnumerable<SourceType>)
                {
                    ProxyType proxyItem = CreateProxy(sourceItem);
                    mapping.Add(sourceItem, proxyItem);
                }

                this.OnCollectionChagned(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        #endregion
    }
}
