/*
 * Filters code lines by column values named after rule functions. Function calls are grouped by
 * name, each keeping its argument text. A line passes when, for every function whose name is a
 * non-empty property on it, some argument appears among that property's ';'-separated values or is
 * "Non-X" with X absent. The static Expand runs the filter, then removes from the caller's list,
 * in place, each entry equal to a function name that matched a column.
 */
using ProcessCodeReader;
using System.Collections.Generic;
using System.Linq;

namespace ProcessCodeLexer
{
    internal class TableColumnExpansion
    {
        /// <summary>
        /// Maps each function name to the argument texts of all its calls, e.g. Type(A) and Type(B)
        /// give Type → [A, B].
        /// </summary>
        private readonly Dictionary<string, List<string>> ruleFunctions = new Dictionary<string, List<string>>();
        /// <summary>
        /// Names found as non-empty properties on at least one line.
        /// </summary>
        private readonly HashSet<string> columnFunctionsIdentified = new HashSet<string>();

        private TableColumnExpansion(IList<string> ruleFunctions)
        {
            foreach (var rule in ruleFunctions)
            {
                var fn = RuleFunctionCatalog.ExtractFnName(rule);
                var args = SourceCodeExtension.RegexArg.Match(rule).Value;

                if (!this.ruleFunctions.Keys.Contains(fn))
                    this.ruleFunctions[fn] = new List<string>();

                this.ruleFunctions[fn].Add(args);
            }
        }

        public static IList<SumoCode> Expand(IList<string> ruleFunctions, IList<SumoCode> source)
        {
            var generator = new TableColumnExpansion(ruleFunctions);
            var results = generator.Expand(source);
            
            foreach(var cmnProcessed in generator.columnFunctionsIdentified)
                ruleFunctions.Remove(cmnProcessed);

            return results;
        }

        private IList<SumoCode> Expand(IList<SumoCode> expansion)
        {
            const bool delObjValid = true;
            var results = new List<SumoCode>();

            foreach (var code in expansion)
            {
                // A line with no matching columns stays valid and is kept.
                var objectValid = true;
                foreach (var tcf in ruleFunctions.Keys)
                {
                    var value = code.GetProperty(tcf);
                    if (string.IsNullOrEmpty(value)) continue;

                    columnFunctionsIdentified.Add(tcf);

                    var columnIsValid = false;
                    var functionArgs = ruleFunctions[tcf];

                    // Column values are split on ';' and trimmed, so "Roof; Wall" gives {Roof,
                    // Wall}. Type(Wall) matches it, while Type(Non-Wall) alone does not and drops
                    // the line.
                    var refables = new HashSet<string>(value.Split(';').Select(s => s.Trim()));

                    foreach (var fnArg in functionArgs)
                    {
                        if(refables.Contains(fnArg))
                            columnIsValid |= delObjValid;

                        if (fnArg.StartsWith("Non-") && !refables.Contains(fnArg.Substring("Non-".Length)))
                            columnIsValid |= delObjValid;

                        if (columnIsValid)
                            break;
                    }

                    objectValid &= columnIsValid;
                }

                if (objectValid)
                    results.Add(code);
            }

            return results;
        }
    }
}
