using System.Collections.Generic;

namespace Utl
{
    /// <summary>
    /// A statically created instance of an empty array of elements for all types.
    /// </summary>
    /// <typeparam name="T">Any valid type</typeparam>
    public static class Empty<T>
    {
        /// <summary>
        /// There is one shared zero-length array per T, and because it is fixed-size, adding
        /// through either view throws.
        /// </summary>
        private static T[] elements = new T[] { };

        public static IList<T> Elements => elements;
        public static ICollection<T> ElementsColl => elements;
    }
}
