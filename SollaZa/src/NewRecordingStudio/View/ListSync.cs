using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SollaZa.NewRecordingStudio.View {
    /// <summary>
    /// Allows a selector's items to be initialized all at once, rather than one after the other. This
    /// is easier to use in retained mode programming, and replaces the idea of sending deltas to update
    /// a WPF control.
    /// </summary>
    public static class ListSync {
        private static IEnumerable<UICollectionItem<TKey, TValue>> CurrentItems<TKey, TValue>(Selector selector) {
            return selector.Items.OfType<UICollectionItem<TKey, TValue>>();
        }

        /// <summary>
        /// Sets the state of the contents of the list control
        /// </summary>
        public static void FullRefreshState<TKey, TValue>(Selector selector, IEnumerable<Tuple<TKey, TValue, bool>> newState) {
            // remove all items
            selector.Items.Clear();
            // add all items
            foreach (var item in newState) {
                // Items are compared by their key; with duplicate keys the selection goes to the
                // first match.
                selector.Items.Add(new UICollectionItem<TKey, TValue>(item.Item1, item.Item2));
            }
            // select an item
            if (!newState.Any(x => x.Item3)) {
                selector.SelectedItem = null;
            } else {
                var selectionKey = newState.First(x => x.Item3).Item1;
                selector.SelectedItem = CurrentItems<TKey, TValue>(selector).First(x => x.Key.Equals(selectionKey));
            }
        }
        /// <summary>
        /// Gets the key of the item with which it is represented in the list.
        /// </summary>
        public static Maybe<TKey> GetSelectedKey<TKey, TValue>(Selector selector) {
            if (selector.SelectedItem == null) {
                return Maybe<TKey>.Empty;
            }
            // Returns an empty Maybe when nothing is selected.
            return (selector.SelectedItem as UICollectionItem<TKey, TValue>).Key.ToMaybe();
        }
    }
}
