using System;
using System.Text;

namespace Utl
{
    /// <summary>
    /// Keeps one released StringBuilder per thread for reuse.
    /// </summary>
    public static class SumoStringBuilderCache
    {
        [ThreadStatic]
        private static StringBuilder cached;

        public static StringBuilder Acquire(int capacity)
        {
            var sb = cached;

            if (sb == null)
            {
                return new StringBuilder(capacity);
            }

            cached = null;
            return sb.Clear();
        }

        /// <summary>
        /// The builder must not be used after this call.
        /// </summary>
        public static string GetStringAndRelease(StringBuilder sb)
        {
            var result = sb.ToString();
            cached = sb;
            return result;
        }
    }
}
