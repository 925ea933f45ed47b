/*
 * Splits rule function calls into their names, their ';'-separated arguments and one
 * single-argument call per argument, all held in sets so duplicates collapse. Rule adds the
 * single-argument calls to its parts, and SumoSymbolReplacement and TableColumnExpansion read the
 * names and arguments.
 */
using ProcessCodeReader;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Utl;

namespace ProcessCodeLexer
{
    public class RuleFunctionCatalog
    {
        /// <summary>
        /// Matches each run of characters between ';' separators, so empty segments are skipped.
        /// </summary>
        public static Regex RegexSumoArg = new Regex("[^;]+", RegexOptions.Compiled);

        private readonly HashSet<string> fnNames = new HashSet<string>();
        private readonly HashSet<string> fnArgs = new HashSet<string>();
        private readonly HashSet<string> functions = new HashSet<string>();

        public ISet<string> FunctionNames => fnNames;
        public ISet<string> Args => fnArgs;
        public ISet<string> Functions => functions;

        public RuleFunctionCatalog(string ruleFunction)
        {
            ProcessOne(ruleFunction);
        }

        public RuleFunctionCatalog(IEnumerable<string> ruleFunctions)
        {
            foreach(var f in ruleFunctions)
                ProcessOne(f);
        }

        /// <summary>
        /// Returns the text before the first '(', or empty text when there is none, e.g. "Only(A)"
        /// gives "Only".
        /// </summary>
        public static string ExtractFnName(string source)
        {
            var idx = source.IndexOf('(');
            return idx < 0 ? "" : source.Substring(0, idx);
        }

        /// <summary>
        /// For a call f with argument text "A; B", this adds the name f, the trimmed arguments A
        /// and B, and the calls f(A) and f(B). A call without '(' is recorded under the empty name.
        /// </summary>
        private void ProcessOne(string ruleFunction)
        {
            var functionName = ExtractFnName(ruleFunction);
            fnNames.Add(functionName);

            var args = SourceCodeExtension.RegexArg.Match(ruleFunction).Value;

            foreach (Match match in RegexSumoArg.Matches(args))
            {
                var value = match.Value.Trim();
                fnArgs.Add(value);
                functions.Add(functionName + value.WrapIn('(', ')'));
            }
        }
    }
}
