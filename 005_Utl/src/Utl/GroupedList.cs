using System;
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
    /// <summary>
    /// Collects list of values of the same type in named groups.
    /// Works as a map with strings as keys and list of elements as values.
    /// Gets the total count of elements.
    /// </summary>
    /// <typeparam name="T">Any defined value type of elements.</typeparam>
    public class GroupedList<T>
    {
        /// <summary>
        /// Contains the groups.
        /// </summary>
        private Dictionary<string, List<T>> listGroups = new Dictionary<string, List<T>>();

        /// <summary>
        /// Gets a list of stored group names.
        /// </summary>
        public IEnumerable<string> GroupNames => listGroups.Keys;

        /// <summary>
        /// Gets the number of the groups.
        /// </summary>
        public int GroupCount => listGroups.Keys.Count;

        /// <summary>
        /// Gets the total number of elements in all groups.
        /// </summary>
        public int TotalListCount => listGroups.Sum(kvp => kvp.Value.Count);

        /// <summary>
        /// Append or create a group of elements.
        /// </summary>
        /// <param name="groupName">Required unique name</param>
        /// <param name="elements">Required</param>
        public void AddRange(string groupName, IEnumerable<T> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException();
            }

            if (listGroups.Keys.Contains(groupName))
            {
                listGroups[groupName].AddRange(elements);
            }
            else
            {
                // ToList copies, so the new group does not share storage with the passed sequence.
                // Copy relies on this to keep the groups of two instances apart.
                listGroups[groupName] = elements.ToList();
            }
        }

        /// <summary>
        /// Adds a single value to an existing group, or creates a new one.
        /// </summary>
        public void Add(string groupName, T element)
        {
            if (listGroups.Keys.Contains(groupName))
            {
                listGroups[groupName].Add(element);
            }
            else
            {
                listGroups[groupName] = new List<T>() { element };
            }
        }

        /// <summary>
        /// Copies data in range style from another GroupedList object of compatible element type.
        /// </summary>
        /// <param name="src">Required</param>
        public void Copy(GroupedList<T> src)
        {
            // Groups that already exist here are appended to, not replaced.
            foreach (string gr in src.GroupNames)
            {
                AddRange(gr, src.GetRange(gr));
            }
        }

        /// <summary>
        /// Gets all elements in groupName.
        /// </summary>
        /// <param name="groupName">If missing returns null</param>
        /// <returns>On mismatch returns null</returns>
        public IList<T> GetRange(string groupName)
        {
            if (!listGroups.Keys.Contains(groupName))
            {
                return null;
            }

            // The live internal list is returned, so changes made through it change the group.
            return listGroups[groupName];
        }

        /// <summary>
        /// Modifies the container element type to target type. Very flexible.
        /// </summary>
        /// <typeparam name="TTarget">Any valid type</typeparam>
        /// <param name="groupName">Required</param>
        /// <param name="factory">Required, a function to convert the element type by</param>
        public IEnumerable<TTarget> RangeTo<TTarget>(string groupName, Func<T, TTarget> factory)
        {
            if (!listGroups.Keys.Contains(groupName))
            {
                // A missing group gives the shared empty list rather than null, unlike GetRange.
                return Empty<TTarget>.Elements;
            }

            // Select is lazy, so factory runs on each enumeration and sees the group's contents at
            // that time.
            return listGroups[groupName].Select(element => factory(element));
        }

        /// <summary>
        /// Clears the groups and releases the container.
        /// </summary>
        public void Clear()
        {
            // Keys are copied first because assigning through the indexer while enumerating Keys
            // would invalidate the enumerator.
            foreach (string groupName in listGroups.Keys.ToList())
            {
                listGroups[groupName] = null;
            }
            // After this, the instance holds a fresh empty map and can be used again.
            listGroups = new Dictionary<string, List<T>>();
        }
    }
}
