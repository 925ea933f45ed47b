using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcessCodeLexer.Constants
{
    public class Rule
    {
        /// <summary>
        /// A sum over an expandable, e.g. "sum(MODEL.SV)"; a bare "sum" is the array sum.
        /// </summary>
        public static Regex RegexSum = new Regex(@"^sum\(.+\)$", RegexOptions.Compiled);

        public static Regex RegexMul = new Regex(@"^mul\(.+\)$", RegexOptions.Compiled);

        /// <summary>
        /// An array distributed over a dimension, e.g. "sum[N]", also as the line property "$sum[N]".
        /// </summary>
        public static Regex RegexSumN = new Regex(@"^\$?sum\[[a-zA-Z][.\w]*\]$", RegexOptions.Compiled);

        /// <summary>
        /// How a distributed array is handled; the first entry is the default.
        /// </summary>
        public static ICollection<string> SumNhandlings = new List<string> { "one", "PlusOne", "Damping" };
    }

    public class Expansion
    {
        public static char[] ArrayNotationChars = { '[', ']' };

        /// <summary>
        /// An indexed Expression or Default column name, e.g. "Expression [2..N]"; group 3 holds the
        /// bounds.
        /// </summary>
        public static Regex RegexArrayExpressionIndexer = new Regex(@"^((Expression|Default)\s*)\[(.+)\]$", RegexOptions.Compiled);

        /// <summary>
        /// Array bounds "from..to"; group 2 is the first index and group 4 the last.
        /// </summary>
        public static Regex RegexArrayBoundaries = new Regex(@"^\s*((\S+?)\s*)(\.\.)\s*(\S+)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Short names of the model sheets that expandables such as "MODEL.PAR.Name" name.
        /// </summary>
        public static IReadOnlyDictionary<string, string> SheetAliases = new Dictionary<string, string>
        {
            { "PAR", "Parameters" },
            { "SV", "Components" },
            { "CVAR", "Calculated variables" }
        };
    }
}
