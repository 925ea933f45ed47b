/*
 * Extends List<T> so that adding, inserting, removing and clearing raise events after the base
 * list has changed. These methods hide the List<T> members rather than overriding them, so calls
 * made through a List<T> reference raise nothing.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation {
	class EventfulList<T> : List<T> {
		public class EventfulListEventArgs : EventArgs {
			public EventfulListEventArgs(T item, int index) {
				Item = item;
				Index = index;
			}

			public T Item { get; set; }

			public int Index { get; set; }

		}

		public AlriBex.Support.Event<EventfulListEventArgs> Event_Add = new AlriBex.Support.Event<EventfulListEventArgs>(true);

		public AlriBex.Support.Event<EventfulListEventArgs> Event_Remove = new AlriBex.Support.Event<EventfulListEventArgs>(true);

		public AlriBex.Support.Event Event_Clear = new AlriBex.Support.Event(true);

		public void Add(T item) {
			base.Add(item);
			// The appended item sits at Count - 1 once base.Add has run.
			Event_Add.Invoke(this, new EventfulListEventArgs(item, Count - 1));
		}

		public void Insert(int ix, T item) {
			base.Insert(ix, item);
			Event_Add.Invoke(this, new EventfulListEventArgs(item, ix));
		}

		public void RemoveAt(int ix) {
			// Read before removal so handlers still receive the removed item.
			T item = this[ix];
			base.RemoveAt(ix);
			Event_Remove.Invoke(this, new EventfulListEventArgs(item, ix));
		}

		public void Remove(T item) {
			base.Remove(item);
			Event_Remove.Invoke(this, new EventfulListEventArgs(item, -1));
		}

		public void Clear() {
			base.Clear();
			Event_Clear.Invoke(this, EventArgs.Empty);
		}
	}
}
