/*
 * Wraps a Dictionary whose keys are stored lower-cased with the invariant culture. Every member
 * that takes a key lowers it before use, so 'Key', 'KEY' and 'key' all address the same entry.
 */
using System.Collections.Generic;

namespace AlriBex.Support
{
    /// <summary>
    /// Same as dictionary, but is caseless. As currently implemented, it sacrifices storage efficiency for ease of
    /// implementation, but it can be improved in the future.
    /// </summary>
    internal class CaselessDictionary<V>
    {
        private Dictionary<string, V> _dict = new Dictionary<string, V>();

        public V this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException as the inner dictionary does. A null
                // key throws in ToLowerInvariant before the lookup.
                return _dict[key.ToLowerInvariant()];
            }
            set
            {
                _dict[key.ToLowerInvariant()] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return _dict.ContainsKey(key.ToLowerInvariant());
        }

        public void Add(string key, V value)
        {
            // Adding a key that differs from an existing one only by case throws, as
            // Dictionary.Add does for a duplicate.
            _dict.Add(key.ToLowerInvariant(), value);
        }

        /// <summary>
        /// Returns the stored lower-cased keys, not the spelling a caller originally passed in.
        /// </summary>
        public Dictionary<string, V>.KeyCollection Keys
        {
            get
            {
                return _dict.Keys;
            }
        }

        public Dictionary<string, V>.ValueCollection Values
        {
            get
            {
                return _dict.Values;
            }
        }

        public void Remove(string key)
        {
            _dict.Remove(key.ToLowerInvariant());
        }

        public void Clear()
        {
            _dict.Clear();
        }

        public Dictionary<string, V>.Enumerator GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return _dict.Count;
            }
        }
    }
}
