using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using Xunit;

namespace SollaZa.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Proxies are compared by source and as sets, so these checks don't depend on where the
        /// proxy puts each item.
        /// </summary>
        private static HashSet<SymbolInstance> Sources(IEnumerable<Tuple<SymbolInstance>> proxies)
        {
            return new HashSet<SymbolInstance>(proxies.Select(p => p.Item1));
        }

        /// <summary>
        /// MapViewModel shows a slide's symbols through a ReadOnlyCollectionProxy over
        /// Map.SymbolInstances; placing, undoing and redoing symbols through the command buffer
        /// and clearing the map must keep the proxies in step.
        /// </summary>
        [Fact]
        public void SymbolProxiesFollowTheMapsSymbolsThroughTheCommands()
        {
            var library = ModelFixtures.CreateSymbolLibrary();
            var map = new Map(ModelFixtures.CreateBackdrop("b", 32, 24, new System.Windows.Rect(0, 0, 32, 24)));
            var placed = new SymbolInstance(library.Find("Sun"));
            map.SymbolInstances.Add(placed);

            // The proxy is made after placed is already on the map, which tests the initial fill.
            var proxies = new ReadOnlyCollectionProxy<SymbolInstance, Tuple<SymbolInstance>>(map.SymbolInstances, s => Tuple.Create(s));
            var events = new List<NotifyCollectionChangedEventArgs>();
            proxies.CollectionChanged += (s, e) => events.Add(e);
            // Symbols already on the map get their proxies at once.
            Assert.True(Sources(proxies).SetEquals(new[] { placed }));

            var buffer = new CommandBuffer();
            var added = new SymbolInstance(library.Find("Temp C"));
            buffer.Apply(new AddSymbolCommand(map, added));
            Assert.True(Sources(proxies).SetEquals(new[] { placed, added }));
            Assert.Equal(NotifyCollectionChangedAction.Add, events.Last().Action);
            // The Remove event must hand back this same proxy object, so proxies are kept per
            // item, not rebuilt on each change.
            var addedProxy = (Tuple<SymbolInstance>)events.Last().NewItems[0];
            Assert.Same(added, addedProxy.Item1);

            buffer.Undo();
            Assert.True(Sources(proxies).SetEquals(new[] { placed }));
            Assert.Equal(NotifyCollectionChangedAction.Remove, events.Last().Action);
            Assert.Same(addedProxy, events.Last().OldItems[0]);
            // Index 1 is where added sat, after placed.
            Assert.Equal(1, events.Last().OldStartingIndex);

            buffer.Redo();
            Assert.True(Sources(proxies).SetEquals(new[] { placed, added }));

            map.SymbolInstances.Clear();
            Assert.Empty(proxies);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events.Last().Action);
            // The four events are Add, Remove, Add on redo and Reset on clear; the initial fill
            // raises no event.
            Assert.Equal(4, events.Count);
        }
    }
}
