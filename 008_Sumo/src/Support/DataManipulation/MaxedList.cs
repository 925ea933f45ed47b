/*
 * IList<T> over an internal list that holds at most MaxCount items. Add and Insert silently ignore
 * new items once Count has reached the cap, lowering MaxCount trims items from the end, and all
 * other members pass straight through to the list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation {
    class MaxedList<T> : IList<T> {
        private int _maxcount;
        private List<T> _lst = new List<T>();
        public MaxedList(int maxcount) {
            _maxcount = maxcount;
        }

        public int MaxCount {
            get {
                return _maxcount;
            }
            // Example: five items and a new MaxCount of 3 remove the last two; zero or a negative
            // value empties the list, and the Count > 0 check ends the loop there.
            set {
                _maxcount = value;
                while(_lst.Count > 0 && _lst.Count > _maxcount)
                    _lst.RemoveAt(_lst.Count - 1);
            }
        }

        public T this[int index] {
            get {
                return _lst[index];
            }
            set {
                _lst[index] = value;
            }
        }

        public int Count {
            get { return _lst.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// No exception or return value tells the caller the item was dropped; with MaxCount zero
        /// or below, nothing is ever added.
        /// </summary>
        public void Add(T item) {
            if(_maxcount > _lst.Count)
                _lst.Add(item);
        }

        public void Clear() {
            _lst.Clear();
        }

        public bool Contains(T item) {
            return _lst.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            _lst.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator() {
            return _lst.GetEnumerator();
        }

        public int IndexOf(T item) {
            return _lst.IndexOf(item);
        }

        /// <summary>
        /// When the list is full, even a valid index is ignored; below the cap, List.Insert checks
        /// the index.
        /// </summary>
        public void Insert(int index, T item) {
            if(_maxcount > _lst.Count)
                _lst.Insert(index, item);
        }

        public bool Remove(T item) {
            return _lst.Remove(item);
        }

        public void RemoveAt(int index) {
            _lst.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _lst.GetEnumerator();
        }
    }
}
