/*
 * Looks up a generic symbol's name and ASCII symbol, returning an empty string for an unknown
 * symbol instead of throwing.
 */
using System.Collections.Generic;

namespace Sumo.Logic.SystemCodes
{
    class VariablesNames
    {
        /// <summary>
        /// The dictionary is kept as given, so later changes made by the caller are seen here.
        /// </summary>
        readonly Dictionary<string, KeyValuePair<string,string>> variablesNames;
        /// <summary>
        /// (generic symbol, name ; symbol ASCII)
        /// </summary>
        public VariablesNames(Dictionary<string, KeyValuePair<string, string>> data) { variablesNames = data; }
        /// <summary>
        /// Returns the Key part of the pair.
        /// </summary>
        public string Name(string genericSymbol)
        {
            string res = string.Empty;
            if (variablesNames.ContainsKey(genericSymbol)) res = variablesNames[genericSymbol].Key;
            return res;
        }
        /// <summary>
        /// Returns the Value part of the pair.
        /// </summary>
        public string Symbol(string genericSymbol)
        {
            string res = string.Empty;
            if (variablesNames.ContainsKey(genericSymbol)) res = variablesNames[genericSymbol].Value;
            return res;
        }
    }

}
