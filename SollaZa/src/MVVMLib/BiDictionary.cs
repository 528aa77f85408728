/*
 * Holds a one-to-one pairing of A and B values in two mirrored dictionaries, so either side can be
 * looked up directly. Add, Clear and both Remove methods change the two dictionaries together to
 * keep them mirrored.
 */
using System;
using System.Collections.Generic;

namespace SollaZa.MVVMLib
{
    public class BiDictionary<A, B>
    {
        public IEnumerator<A> GetEnumeratorA()
        {
            return atob.Keys.GetEnumerator();
        }

        public IEnumerator<B> GetEnumeratorB()
        {
            return btoa.Keys.GetEnumerator();
        }

        public void Add(A a, B b)
        {
            // Checking both sides keeps the pairing one-to-one: adding (a2, b1) after (a1, b1)
            // throws instead of repointing b1 and leaving a1 stale.
            if (atob.ContainsKey(a) || btoa.ContainsKey(b))
            {
                throw new ArgumentException("At least one item is already in the collection");
            }
            atob[a] = b;
            btoa[b] = a;
        }
        public void Clear()
        {
            atob.Clear();
            btoa.Clear();
        }

        public void RemoveForA(A a)
        {
            // An unknown key makes this indexer throw before either dictionary is touched, so a
            // failed remove changes nothing.
            var b = atob[a];
            atob.Remove(a);
            btoa.Remove(b);
        }

        public void RemoveForB(B b)
        {
            var a = btoa[b];
            btoa.Remove(b);
            atob.Remove(a);
        }

        public B LookupB(A a)
        {
            return atob[a];
        }

        public A LookupA(B b)
        {
            return btoa[b];
        }

        private Dictionary<A, B> atob = new Dictionary<A, B>();
        private Dictionary<B, A> btoa = new Dictionary<B, A>();
    }
}
