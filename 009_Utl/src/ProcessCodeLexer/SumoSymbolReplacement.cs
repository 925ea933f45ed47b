/*
 * Replaces symbols using the arguments of a rule's FromSumoSymbols and ToSumoSymbol parts, each
 * gathered by RuleFunctionCatalog only when the rule's matching flag is set. ReplaceExpression
 * substitutes expression text through a lookup dictionary. ReplaceSymbol swaps one argument inside
 * a symbol for a given sumo symbol. Rule creates one instance per non-empty rule and forwards
 * ApplySumoSymbolTo and ApplyExpressionSumoSymbolTo to it.
 */
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeLexer
{
    internal class SumoSymbolReplacement
    {
        private RuleFunctionCatalog expressionRuleFunctions;
        private RuleFunctionCatalog symbolRuleFunctions;

        internal SumoSymbolReplacement(Rule rule)
        {
            if (rule.HasExpressionSumoSymbol)
            {
                var ruleFunctions = rule.Parts.Where(p => p.Contains("FromSumoSymbols")).ToList();
                expressionRuleFunctions = new RuleFunctionCatalog(ruleFunctions);
            }

            if (rule.HasSumoSymbol)
            {
                var ruleFunctions = rule.Parts.Where(p => p.Contains("ToSumoSymbol")).ToList();
                symbolRuleFunctions = new RuleFunctionCatalog(ruleFunctions);
            }
        }

        /// <summary>
        /// Returns a new empty set when the rule had no ToSumoSymbol parts, and the catalog's own
        /// set otherwise.
        /// </summary>
        public ISet<string> ToSumoSymbols
        {
            get
            {
                return symbolRuleFunctions == null ? new HashSet<string>() : symbolRuleFunctions.Args;
            }
        }

        public ISet<string> FromSumoSymbols
        {
            get
            {
                return expressionRuleFunctions == null ? new HashSet<string>() : expressionRuleFunctions.Args;
            }
        }

        /// <summary>
        /// Each FromSumoSymbols argument that appears in the text and is present in the dictionary
        /// has all its occurrences replaced; arguments missing from the dictionary stay. For
        /// example, "a+X" with X→Y gives "a+Y". Replacements apply in set order, so later ones also
        /// see text inserted earlier.
        /// </summary>
        internal string ReplaceExpression(string source, Dictionary<string, string> toSumoSymbols)
        {
            foreach (var sumoSymbol in FromSumoSymbols)
            {
                var subsitute = "";
                if (source.Contains(sumoSymbol) && toSumoSymbols.TryGetValue(sumoSymbol, out subsitute))
                    source = source.Replace(sumoSymbol, subsitute);
            }

            return source;
        }

        /// <summary>
        /// Only the first ToSumoSymbols argument contained in the symbol is replaced, with all its
        /// occurrences; e.g. "Wall_T" with argument "T" and sumo symbol "R" gives "Wall_R".
        /// </summary>
        internal string ReplaceSymbol(string source, string sumoSymbol)
        {
            foreach (var replaceSymbol in ToSumoSymbols)
            {
                if (source.Contains(replaceSymbol))
                {
                    source = source.Replace(replaceSymbol, sumoSymbol);
                    break;
                }
            }

            return source;
        }
    }
}
