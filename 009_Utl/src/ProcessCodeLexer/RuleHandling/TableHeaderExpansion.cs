using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;

namespace ProcessCodeLexer.RuleHandling
{
    internal static class TableHeaderExpansion
    {
        /// <summary>
        /// Rule functions named after a header tag, "name(Kinetics)" for "$name", select the tables
        /// whose tag has one of the values given for it, and leave the list. Returns copies of the
        /// selected tables' lines; none when no function names a tag.
        /// </summary>
        internal static IList<SumoCode> Expand(ref IList<string> ruleFunctions, IList<SumoTable> tables)
        {
            var headerFunctions = ruleFunctions.Where(f => tables.Any(t => t.Header.GetProperty(TagOf(f)) != null)).ToList();

            if (headerFunctions.Count == 0)
                return new List<SumoCode>();

            var selected = tables;

            foreach (var group in headerFunctions.GroupBy(TagOf))
            {
                var args = group.Select(f => SourceCodeExtension.RegexArg.Match(f).Value).ToList();
                selected = selected.Where(t => args.Contains(t.Header.GetProperty(group.Key))).ToList();
            }

            foreach (var f in headerFunctions)
                ruleFunctions.Remove(f);

            return selected.SelectMany(t => t.GetCodeLines()).ToList();
        }

        private static string TagOf(string ruleFunction) => "$" + RuleFunctionCatalog.ExtractFnName(ruleFunction);
    }
}
