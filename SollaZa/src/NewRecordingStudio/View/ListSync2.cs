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
    public static class ListSync2 {
        private static IEnumerable<UICollectionItem<TKey, TValue>> CurrentItems<TKey, TValue>(Selector selector) {
            return selector.Items.OfType<UICollectionItem<TKey, TValue>>();
        }

        /// <summary>
        /// Sets the state of the contents of the list control
        /// </summary>
        public static void SetState<TKey, TValue>(Selector selector, IEnumerable<Tuple<TKey, TValue>> newState, Maybe<TKey> selectedKey) {
            // remove old items
            var orphanedKeys = CurrentItems<TKey, TValue>(selector).Select(x => x.Key).Except(newState.Select(x => x.Item1))
                .ToList();
            // Both key sets are computed before any change so that removing items does not affect
            // which keys count as missing.
            var missingKeys = newState.Select(x => x.Item1).Except(CurrentItems<TKey, TValue>(selector).Select(x => x.Key))
                .ToList();

            foreach (var key in orphanedKeys) {
                selector.Items.Remove(CurrentItems<TKey, TValue>(selector).First(x => x.Key.Equals(key)));
            }
            // add missing items
            foreach (var key in missingKeys) {
                var stateForKey = newState.First(x => x.Item1.Equals(key));
                selector.Items.Add(new UICollectionItem<TKey, TValue>(stateForKey.Item1, stateForKey.Item2));
            }
            // replace items whose value changed, in place
            foreach (var state in newState) {
                var item = CurrentItems<TKey, TValue>(selector).First(x => x.Key.Equals(state.Item1));
                if (!object.Equals(item.Value, state.Item2)) {
                    selector.Items[selector.Items.IndexOf(item)] = new UICollectionItem<TKey, TValue>(state.Item1, state.Item2);
                }
            }
            // select an item
            if (!selectedKey.HasValue) {
                selector.SelectedItem = null;
            } else {
                // A selected key that is not in the list leaves nothing selected instead of
                // throwing.
                selector.SelectedItem = CurrentItems<TKey, TValue>(selector).FirstOrDefault(x => x.Key.Equals(selectedKey.Value));
            }
        }
    }
}
