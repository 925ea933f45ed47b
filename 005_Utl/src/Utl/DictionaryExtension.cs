/*
 * Builds a new T from the receiver's entries, then each argument's entries in order, so the last
 * dictionary wins on a duplicate key: {a:1} merged with {a:2} gives {a:2}.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
    public static class DictionaryExtension
    {
        public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others)
            where T : IDictionary<K, V>, new()
        {
            T newMap = new T();
            var dictList = new List<IDictionary<K, V>>() { me };
            foreach (IDictionary<K, V> src in dictList.Concat(others))
            {
                foreach (KeyValuePair<K, V> p in src)
                {
                    newMap[p.Key] = p.Value;
                }
            }
            return newMap;
        }
    }
}
