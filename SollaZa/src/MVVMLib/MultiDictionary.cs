using System.Collections.Generic;

namespace SollaZa.MVVMLib
{
    /// <summary>
    /// A dictionary holding a list of values per key, in the order they were added.
    /// </summary>
    public class MultiDictionary<TKey, TValue>
    {
        private Dictionary<TKey, List<TValue>> values = new Dictionary<TKey, List<TValue>>();

        public void AddValue(TKey key, TValue value)
        {
            List<TValue> list;
            if (!values.TryGetValue(key, out list))
            {
                list = new List<TValue>();
                values.Add(key, list);
            }
            list.Add(value);
        }

        public bool ContainsKey(TKey key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// A copy of the key's values, so a callback may register more while they are delivered.
        /// </summary>
        public IEnumerable<TValue> this[TKey key]
        {
            get { return values[key].ToArray(); }
        }
    }
}
