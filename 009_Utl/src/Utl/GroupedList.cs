/*
 * Keeps lists of elements under string group names, creating a group on the first add and
 * appending to it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
	public class GroupedList<T>
	{
		private Dictionary<string, List<T>> listGroups = new Dictionary<string, List<T>>();

		public IEnumerable<string> GroupNames { get { return listGroups.Keys; } }

		public int GroupCount { get { return listGroups.Keys.Count; } }

		public int TotalListCount { get { return listGroups.Sum(kvp => kvp.Value.Count); } }

		public void AddRange(string groupName, IEnumerable<T> elements)
		{
			if (elements == null)
				throw new ArgumentNullException();

			// An existing group is appended to; a new group gets its own copy of the elements.
			if (listGroups.ContainsKey(groupName))
			{
				listGroups[groupName].AddRange(elements);
				return;
			}

			listGroups[groupName] = elements.ToList();
		}

		public void Add(string groupName, T element)
		{
			if (listGroups.ContainsKey(groupName))
			{
				listGroups[groupName].Add(element);
				return;
			}

			listGroups[groupName] = new List<T> { element };
		}

		public void Copy(GroupedList<T> src)
		{
			// A group present in both lists ends with this list's elements followed by src's.
			foreach (string groupName in src.GroupNames)
				AddRange(groupName, src.GetRange(groupName));
		}

		/// <summary>
		/// Returns the group's own list, so changes made through it change the group; returns null
		/// for an unknown name.
		/// </summary>
		public IList<T> GetRange(string groupName)
		{
			if (!listGroups.ContainsKey(groupName))
				return null;

			return listGroups[groupName];
		}

		public IEnumerable<TTarget> RangeTo<TTarget>(string groupName, Func<T, TTarget> factory)
		{
			if (!listGroups.ContainsKey(groupName))
				return Empty<TTarget>.Elements;

			// Select is deferred, so factory runs only when the result is enumerated and sees the
			// group's content at that time.
			return listGroups[groupName].Select(element => factory(element));
		}

		/// <summary>
		/// Also drops the dictionary itself, so after Clear every other member throws
		/// NullReferenceException.
		/// </summary>
		public void Clear()
		{
			foreach (string groupName in listGroups.Keys.ToList())
				listGroups[groupName] = null;

			listGroups = null;
		}
	}
}
