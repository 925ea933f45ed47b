/*
 * Read-only view of a List<T> as items of the base type I; the list is shared, so later changes to
 * it show through.
 */
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation {
    class ListInterface<I, T> where T: I {
        List<T> _data;

        public ListInterface(List<T> data) {
            _data = data;
        }

        public int Count {
            get { return _data.Count; }
        }

        public I this[int index] {
            get { return _data[index]; }
        }
    }
}
