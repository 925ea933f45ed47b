using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;

namespace ProcessCodeLexer
{
    /// <summary>
    /// The models that expandables refer to, by model id (e.g. "MODEL"). An expandable is
    /// "id.[phase.]sheet[.property]", the sheet by its short name (Constants.Expansion.SheetAliases)
    /// or its own name: "MODEL.PAR.Name", "MODEL.G.SV".
    /// </summary>
    public sealed class ExpansionSource
    {
        private readonly Dictionary<string, SourceCode> models = new Dictionary<string, SourceCode>();

        public void Add(string modelId, SourceCode model) => models[modelId] = model;

        public SourceCode Get(string modelId) => models.TryGetValue(modelId, out var model) ? model : null;

        /// <summary>
        /// Returns the id the expandable starts with, or null.
        /// </summary>
        public string ModelIdFrom(string expandable) => models.Keys.FirstOrDefault(id => expandable.StartsWith(id + "."));

        public IReadOnlyDictionary<string, string> GetModelPattern(string modelId) => Constants.Expansion.SheetAliases;
    }
}
