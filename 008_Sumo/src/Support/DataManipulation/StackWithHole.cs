/*
 * Fixed-size ring of history entries with a cursor that moves back and forward; adding at the
 * cursor drops the entries ahead of it, and a full ring overwrites the oldest entry.
 */
namespace Sumo.Support.DataManipulation {
	internal class StackWithHole<T> where T:class {
		private T[] data;

		private int bottom;
		private int count;

		private int index;

		public StackWithHole(int size) {
			data = new T[size];
			count = 0;
			bottom = 0;
			index = -1;

		}

		private int Inc(int indexer, int add) {
			return ((indexer + add) + data.Length)%data.Length;	//Ensure positive value
		}

		/// <summary>
		/// With size 3 and index 2, bottom moves on one slot and the new item takes the old
		/// bottom's place.
		/// </summary>
		public void Add(T item) {
			if (index < data.Length - 1) {
				index++;
			}
			else {
				bottom = Inc(bottom, +1);
			}

			count = index + 1;
			data[Inc(bottom, index)] = item;
		}

		public T Pop() {
			if (index < 0) {
				return default(T);
			}
			T ret = data[Inc(bottom, index)];
			index--;
			count = index + 1;
			return ret;
		}

		/// <summary>
		/// Count is kept, so Forward can step back to the entries passed over.
		/// </summary>
		public T Back() {
			if (index <= 0) {
				return default(T);
			}
			index--;
			return data[Inc(bottom, index)];
		}

		public T Forward() {
			if (index >= count - 1) {
				return default(T);
			}
			index++;
			return data[Inc(bottom, index)];
		}

		public void Clear() {
			count = 0;
			index = -1;
			bottom = 0;
		}

		public bool CanBack() {
			return index > 0;
		}

		public bool CanForward() {
			return index < count - 1;
		}
	}
}
