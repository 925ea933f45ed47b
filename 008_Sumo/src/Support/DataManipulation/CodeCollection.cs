/*
 * Indexes CodePiece items both by their symbol and by its ASCII translation with "_" as the
 * replacement text, so either form finds the same piece.
 */
using System.Collections.Generic;

using static Sumo.GSE;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// This class contains Code pieces and provides methods to accelerate the
    /// lookup of symbols.
    /// </summary>
    class CodeCollection
    {
        public Dictionary<string, CodePiece> CodeBySymbol { get; private set; }

        public Dictionary<string, CodePiece> CodeByCppSymbol { get; private set; }

        public CodeCollection()
        {
            CodeBySymbol = new Dictionary<string, CodePiece>();
            CodeByCppSymbol = new Dictionary<string, CodePiece>();
        }

        public void Clear()
        {
            CodeBySymbol.Clear();
            CodeByCppSymbol.Clear();
        }

        public void Add(CodePiece cp)
        {
            // Adding a piece whose symbol is already present replaces the old entry.
            CodeBySymbol[cp.Symbol] = cp;
            // Two symbols that translate to the same ASCII name share one entry, and the one added
            // last wins.
            CodeByCppSymbol[Sumo.Support.Conversion.HumanToAsciiConversion.Translate(cp.Symbol, "_")] = cp;
            // Any symbol ending in [] marks the piece as an array.
            cp.IsArray = cp.Symbol.EndsWith("[]");
        }
    }
}
