using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SollaZa.MVVMLib;
using Xunit;

namespace SollaZa.Tests
{
    public class MvvmLibTests
    {
        [Fact]
        public void MediatorDeliversToEveryColleagueOfTheMessageOnly()
        {
            var mediator = new Mediator();
            var received = new List<string>();
            // Colleagues of one message are called in the order they registered.
            mediator.Register("WatermarkChanged", a => received.Add("first:" + a));
            mediator.Register("WatermarkChanged", a => received.Add("second:" + a));
            mediator.Register("TimestampChanged", a => received.Add("timestamp:" + a));

            mediator.NotifyColleagues("WatermarkChanged", "x");
            // A message nobody registered for is ignored.
            mediator.NotifyColleagues("BackdropImported", "y");

            Assert.Equal(new[] { "first:x", "second:x" }, received);
        }

        [Fact]
        public void MultiDictionaryKeepsValuesPerKeyInOrder()
        {
            var dictionary = new MultiDictionary<string, int>();
            dictionary.AddValue("a", 1);
            dictionary.AddValue("b", 2);
            dictionary.AddValue("a", 3);

            Assert.True(dictionary.ContainsKey("a"));
            Assert.False(dictionary.ContainsKey("c"));
            Assert.Equal(new[] { 1, 3 }, dictionary["a"]);
            Assert.Equal(new[] { 2 }, dictionary["b"]);
        }

        [Fact]
        public void MediatorCallbackMayRegisterWhileBeingNotified()
        {
            var mediator = new Mediator();
            int calls = 0;
            // A colleague registered during a notification is not called in that same round. The
            // next round calls both: 1, then 1 + 1 + 10 = 12.
            mediator.Register("m", a =>
            {
                calls++;
                mediator.Register("m", b => calls += 10);
            });

            mediator.NotifyColleagues("m", null);
            Assert.Equal(1, calls);
            mediator.NotifyColleagues("m", null);
            Assert.Equal(12, calls);
        }

        [Fact]
        public void MruListPutsNewestFirstOnceAndDropsOldestOverCapacity()
        {
            // Duplicates passed to the constructor keep only their first place, and the
            // constructor raises no ListChanged.
            var mru = new MruList<string>(3, new[] { "b.ksicp", "a.ksicp", "b.ksicp" });
            Assert.Equal(new[] { "b.ksicp", "a.ksicp" }, mru.ToArray());

            int changes = 0;
            mru.ListChanged += (s, e) => changes++;
            mru.Add("c.ksicp");
            // Adding an item already in the list moves it to the front instead of adding it twice.
            mru.Add("a.ksicp");
            Assert.Equal(new[] { "a.ksicp", "c.ksicp", "b.ksicp" }, mru.ToArray());

            // A fourth item over a capacity of 3 drops the oldest, "b".
            mru.Add("d.ksicp");
            Assert.Equal(3, mru.Count);
            Assert.Equal("d.ksicp", mru[0]);
            Assert.Equal(new[] { "d.ksicp", "a.ksicp", "c.ksicp" }, mru.ToArray());
            // One ListChanged for each Add, including the one that only moved "a".
            Assert.Equal(3, changes);
        }

        [Fact]
        public void MruListRemoveDropsTheItemAndTellsOnlyOnARealChange()
        {
            var mru = new MruList<string>(5, new[] { "a", "b", "c" });
            int changes = 0;
            mru.ListChanged += (s, e) => changes++;

            Assert.True(mru.Remove("b"));
            Assert.Equal(new[] { "a", "c" }, mru.ToArray());
            Assert.False(mru.Remove("missing"));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ListProxiesFollowAMoveAndAReplaceInTheSource()
        {
            var source = new ObservableCollection<string>(new[] { "a", "b", "c", "d" });
            // The third delegate maps a container back to its item, which the read-only proxy does
            // not take.
            var proxy = new ListProxy<string, Tuple<string>>(source, s => Tuple.Create(s), p => p.Item1);
            var readOnlyProxy = new ReadOnlyListProxy<string, Tuple<string>>(source, s => Tuple.Create(s));
            var proxyOfB = proxy[1];

            source.Move(1, 3);
            Assert.Equal(new[] { "a", "c", "d", "b" }, proxy.Select(p => p.Item1));
            // A move keeps the existing container instance rather than building a new one.
            Assert.Same(proxyOfB, proxy[3]);
            Assert.Equal(new[] { "a", "c", "d", "b" }, readOnlyProxy.Select(p => p.Item1));

            // A replace in the source must reach both proxies.
            source[2] = "x";
            Assert.Equal(new[] { "a", "c", "x", "b" }, proxy.Select(p => p.Item1));
            Assert.Equal(new[] { "a", "c", "x", "b" }, readOnlyProxy.Select(p => p.Item1));
            Assert.Equal("x", readOnlyProxy.ContainerForItem("x").Item1);
        }
    }
}
