using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utl
{
    /// <summary>
    /// As an intermediate step the token replacer hides the words inside expressions to avoid
    /// the possibility of incorrect token mapping.
    /// </summary>
    internal class TokenReplacer
    {
        /// <summary>
        /// Never reset, so markers stay unique across all Replace calls on one instance; a repeated
        /// marker would make literalCatalog.Add throw.
        /// </summary>
        private int index;

        /// <summary>
        /// Contains the mapping between an original full identifier (literal) and a unique marker
        /// string that represents it during expression evaluation.
        /// </summary>
        private readonly Dictionary<string, string> literalCatalog = new Dictionary<string, string>();

        internal string Replace(string original, Regex method)
        {
            string newExpression = "";

            int lastDelPos = 0;

            foreach (Match m in method.Matches(original))
            {
                // The closing '@' keeps "@1@" from matching inside "@10@" in Restore. Example: the
                // words in "a+b" become "@0@+@1@".
                string markerString = '@' + index.ToString() + '@';

                newExpression += original.Substring(lastDelPos, (m.Index - lastDelPos));
                newExpression += markerString;

                this.literalCatalog.Add(markerString, m.Value);
                lastDelPos = m.Index + m.Length;
                ++index;
            }

            // When nothing matched, lastDelPos is still 0 and the input is returned as is.
            if (lastDelPos == 0)
            {
                return original;
            }

            if (lastDelPos < original.Length)
            {
                newExpression += original.Substring(lastDelPos, original.Length - lastDelPos);
            }

            return newExpression;
        }

        internal string Restore(string source)
        {
            string expr = source;

            foreach (string markerkey in this.literalCatalog.Keys)
            {
                expr = expr.Replace(markerkey, this.literalCatalog[markerkey]);
            }

            return expr;
        }
    }
}
