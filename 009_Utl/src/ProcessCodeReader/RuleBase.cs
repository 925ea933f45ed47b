/*
 * Splits a semicolon-separated rule string into a set of distinct trimmed parts, first pulling out
 * function calls so the separators inside their parentheses are not split. Bracketed parts can be
 * peeked or popped, and further sources merged in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProcessCodeReader
{
    public class RuleBase
    {
        public static Regex RegexArray = new Regex(@"\[[a-zA-Z][.\w]*\]", RegexOptions.Compiled);
        public static Regex RegexFunction = new Regex(@"\w[\w\d\s]*\([^\(\)]*\)\s*;?", RegexOptions.Compiled);
        public const char Separator = ';';
        public const string SeparatorString = ";";

        protected HashSet<string> multiArgFunctions;
        protected HashSet<string> parts = new HashSet<string>();

        public RuleBase(string source)
        {
            // Empty or null input leaves parts empty and multiArgFunctions null.
            if (string.IsNullOrEmpty(source)) return;

            //check for function values
            if (source.Contains('('))
            {
                MatchCollection mc = RegexFunction.Matches(source);
                multiArgFunctions = new HashSet<string>();

                foreach (Match m in mc)
                {
                    // For "f(a;b); x" the match is "f(a;b);", which is removed from source and
                    // stored trimmed as "f(a;b)", leaving " x" to become the part "x".
                    source = source.Replace(m.Value, "");
                    multiArgFunctions.Add(m.Value.Trim(new [] { ' ', RuleBase.Separator }));
                }
            }

            parts = new HashSet<string>();

            string[] temp = source.Split(new char[] { RuleBase.Separator });
            foreach (string item in temp)
            {
                string value = item.Trim();
                if (value!="") parts.Add(value);
            }
        }

        //find first result in the array set
        public string PeekFirstArrayRule()
        {
            foreach (string part in parts)
            {
                // Empty parts are never stored, so indexing the first character is safe; "first"
                // follows the set's enumeration order, and "" means no bracketed part exists.
                if (part[0] == '[' && part[part.Length - 1] == ']') return part;
            }

            return "";
        }

        public string PopFirstArrayRule()
        {
            string first = PeekFirstArrayRule();
            // When nothing was found, removing "" changes nothing.
            parts.Remove(first);
            return first;
        }

        public void ExtendWith(string source)
        {
            RuleBase newRB = new RuleBase(source);
            // Only plain parts are merged; function calls found in source stay out of this
            // instance.
            parts.UnionWith(newRB.parts);
        }

        public void Import(RuleBase source)
        {
            // Replaces parts with a copy of the other set; multiArgFunctions is left unchanged.
            parts = new HashSet<string>(source.parts);
        }
 
        public bool Contains(string part) => parts.Contains(part);

        public List<string> ToList() => parts.ToList();

        /// <summary>
        /// Parts are joined without spaces, and stored function calls are not included.
        /// </summary>
        public override string ToString() => string.Join(RuleBase.SeparatorString, parts);
    }
}
