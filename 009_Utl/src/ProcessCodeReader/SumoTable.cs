using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// A table of a sheet: its header tags ($type, $name, $info, ...) and its code lines.
    /// </summary>
    public class SumoTableOf<T> where T : IClone<T>, new()
    {
        private List<T> codeLines = new List<T>();

        public T Header { get; } = new T();

        /// <summary>
        /// Copies of the lines, which the caller may change.
        /// </summary>
        public IList<T> GetCodeLines() => codeLines.Select(c => c.Clone()).ToList();

        /// <summary>
        /// The table's own lines, not copied.
        /// </summary>
        public IList<T> GetLightCodeLines() => codeLines;

        public void SetCodeLines(List<T> lines) => codeLines = lines;

        public void AddCodeLines(IList<T> lines) => codeLines.AddRange(lines);

        public void AddCodeLine(T line) => codeLines.Add(line);
    }

    public class SumoTable : SumoTableOf<SumoCode>
    {
    }
}
