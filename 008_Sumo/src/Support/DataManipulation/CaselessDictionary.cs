/*
 * Wraps a string-keyed dictionary that lowercases every key with the invariant culture, so "Flow"
 * and "FLOW" reach one entry. Keys and enumeration yield the lowercased forms, and a null key
 * throws when lowercased.
 */
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
    class CaselessDictionary<V>
    {
        private Dictionary<string, V> _dict = new Dictionary<string, V>();

        public V this[string key]
        {
            get { return _dict[key.ToLowerInvariant()]; }
            set { _dict[key.ToLowerInvariant()] = value; }
        }

        public bool ContainsKey(string key) { return _dict.ContainsKey(key.ToLowerInvariant()); }

        public void Add(string key, V value) { _dict.Add(key.ToLowerInvariant(), value); }

        public Dictionary<string, V>.KeyCollection Keys { get { return _dict.Keys; } }

        public Dictionary<string, V>.ValueCollection Values { get { return _dict.Values; } }

        public void Remove(string key) { _dict.Remove(key.ToLowerInvariant()); }

        public void Clear() { _dict.Clear(); }

        /// <summary>
        /// Lets foreach run over the inner dictionary's pairs.
        /// </summary>
        public Dictionary<string, V>.Enumerator GetEnumerator() { return _dict.GetEnumerator(); }

        public int Count { get { return _dict.Count; } }
    }
}
