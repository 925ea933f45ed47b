/*
 * Merges any number of dictionaries into a new one of the receiver's type, leaving all inputs
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
	// overview is here: http://codereview.stackexchange.com/questions/36748/left-dominant-merging-for-dictionary-instances
	public static class DictionaryExtension
	{
		public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others) where T : IDictionary<K, V>, new()
		{
			T result = new T();
			// The receiver is copied first and the others in order, so a key in a later dictionary
			// overwrites the value from an earlier one.
			foreach (IDictionary<K, V> dict in new IDictionary<K, V>[] { me }.Concat(others))
				foreach (KeyValuePair<K, V> item in dict)
					result[item.Key] = item.Value;
			return result;
		}
	}
}
