using System.Collections.Generic;
using ProcessCodeReader;

namespace ProcessCodeLexer.RuleHandling
{
    internal static class ExpansionSymbol
    {
        /// <summary>
        /// True when an Exempt(...) names the line's Symbol or $sumoSymbol.
        /// </summary>
        internal static bool SkipExemptMatch(SumoCode code, ISet<string> exempts) => exempts.Count > 0 && Matches(code, exempts);

        /// <summary>
        /// True when there are Only(...) parts and none names the line.
        /// </summary>
        internal static bool SkipNonExemptMatch(SumoCode code, ISet<string> nonExempts) => nonExempts.Count > 0 && !Matches(code, nonExempts);

        private static bool Matches(SumoCode code, ISet<string> symbols) => symbols.Contains(code.GetProperty("Symbol")) || symbols.Contains(code.GetProperty("$sumoSymbol"));
    }
}
