using System.Linq;

namespace ProcessCodeLexer.RuleHandling
{
    internal static class MinMaxExpansion
    {
        /// <summary>
        /// A "Min" or "Max" part turns the ';'-separated terms of the expression into nested C++
        /// calls: "a;b;c" gives "min(a, min(b, c))". Returns that part, or null when there is none.
        /// </summary>
        internal static string Expand(Rule rule, string expression, out string min)
        {
            var part = rule.Parts.FirstOrDefault(p => p == "Min" || p == "Max");
            var fn = part?.ToLowerInvariant();

            min = part == null ? expression : expression.Split(';').Select(t => t.Trim()).Reverse().Aggregate((acc, t) => $"{fn}({t}, {acc})");

            return part;
        }
    }
}
