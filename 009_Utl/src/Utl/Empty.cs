/*
 * Shares one zero-length array per element type; because it is an array, adding to it throws
 * NotSupportedException.
 */
using System.Collections.Generic;

namespace Utl
{
	public static class Empty<T>
	{
		private static T[] elements = new T[0];
		public static IList<T> Elements { get { return elements; } }
		public static ICollection<T> ElementsColl { get { return elements; } }
	}
}
