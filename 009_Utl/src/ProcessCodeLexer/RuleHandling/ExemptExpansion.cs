/*
 * Rewrites a rule's parts so that Exempt and Only arguments naming a model expandable become one
 * part per matching code line: the model is found in the ExpansionSource by its id prefix, the
 * sheet and property come from the expandable's tokens, and all other parts pass through
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;

namespace ProcessCodeLexer.RuleHandling
{
    internal static class ExemptExpansion
    {
        /// <summary>
        /// Replaces each Exempt(...) or Only(...) part whose argument is an expandable by one part
        /// per symbol it expands to: Exempt(MODEL.G.SV) gives Exempt(G_1);Exempt(G_2).
        /// </summary>
        internal static Rule Expand(ExpansionSource source, Rule rule)
        {
            var parts = new List<string>();
            var filter = new CodeQueryFilter();
            // With NotEqual, a null Name filter keeps only the lines that have a Name value.
            filter.SetProperty(CodeQueryFilter.Name, null);

            foreach (var part in rule.Parts)
            {
                var arg = SourceCodeExtension.RegexArg.Match(part).Value;
                // Arguments containing ':' and parts of other functions are never expanded; a null
                // id keeps the part as it is.
                var modelId = (part.StartsWith("Exempt(") || part.StartsWith("Only(")) && !arg.Contains(':') ? source.ModelIdFrom(arg) : null;

                if (modelId == null)
                {
                    parts.Add(part);
                    continue;
                }

                var (sheetName, prop) = Expandable.ExtractInfo(arg, source.GetModelPattern(modelId));
                var codes = source.Get(modelId).GetTaggedCode<SumoCode>(sheetName, filter, SourceCodeExtension.NotEqual);

                if (arg.Contains("SV"))
                    codes = Expandable.GetSVSubset(codes, arg);

                var fn = RuleFunctionCatalog.ExtractFnName(part);
                // Without a property, each line's Symbol is used.
                parts.AddRange(codes.Select(c => $"{fn}({c.GetProperty(prop ?? "Symbol")})"));
            }

            return rule.CreateFrom(string.Join(RuleBase.SeparatorString, parts));
        }
    }
}
