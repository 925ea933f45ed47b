using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;

namespace ProcessCodeLexer.RuleHandling
{
    internal static class Expandable
    {
        /// <summary>
        /// The sheet and property an expandable names: "MODEL.PAR.Name" gives ("Parameters",
        /// "Name") and "MODEL.G.SV" gives ("Components", null). A name that is no short name is
        /// taken as the sheet's own name.
        /// </summary>
        internal static (string, string) ExtractInfo(string expandable, IReadOnlyDictionary<string, string> pattern)
        {
            var tokens = expandable.Split('.');

            for (int i = 1; i < tokens.Length; i++)
            {
                if (pattern.TryGetValue(tokens[i], out var sheet))
                {
                    return (sheet, i + 1 < tokens.Length ? string.Join(".", tokens, i + 1, tokens.Length - i - 1) : null);
                }
            }

            return (tokens.Length > 1 ? tokens[1] : null, tokens.Length > 2 ? string.Join(".", tokens, 2, tokens.Length - 2) : null);
        }

        /// <summary>
        /// Keeps the state variables of the phase named before "SV", "G" in "MODEL.G.SV" (their
        /// Phase column); all of them when no phase is named.
        /// </summary>
        internal static IList<SumoCode> GetSVSubset(IList<SumoCode> expansion, string expandable)
        {
            var tokens = expandable.Split('.');
            int i = Array.IndexOf(tokens, "SV");

            return i < 2 ? expansion : expansion.Where(c => c.GetProperty("Phase") == tokens[i - 1]).ToList();
        }
    }
}
