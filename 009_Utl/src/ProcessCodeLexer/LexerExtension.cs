using System.Text.RegularExpressions;
using ProcessCodeReader;

namespace ProcessCodeLexer
{
    public static class LexerExtension
    {
        private static readonly Regex RegexIndexSymbol = new Regex(@"\[([a-zA-Z]\w*)\]$", RegexOptions.Compiled);

        /// <summary>
        /// The loop index a line's Symbol names, "j" in "A[j]"; "" when it names none.
        /// </summary>
        public static string ExtractIndexSymbol(SumoCode codeLine)
        {
            return RegexIndexSymbol.Match(codeLine.GetProperty("Symbol") ?? "").Groups[1].Value;
        }
    }
}
