using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// Turns the cells of a sheet into tables. A table starts at a tag row, whose first cell holds
    /// a "$" tag; each tag takes the cell right of it as its value, or "" when there is none, e.g.
    /// "$type | Array | $name | Kinetics | $info | Codelocation(Integrated)". The next row names the
    /// columns, from the tag row's first column on, with no gaps and no repeats. The rows below it,
    /// up to the next tag row, are the code lines: their cells keyed by column name, plus the
    /// table's tags and "$row". Rows above the first tag row are notes and are left out.
    /// </summary>
    public class SourceCodeParser
    {
        private const char TagMarker = '$';

        private readonly IPreProcess preProcessor;

        public SourceCodeParser() : this(new DefaultPreProcessor())
        {
        }

        public SourceCodeParser(IPreProcess preProcessor)
        {
            this.preProcessor = preProcessor;
        }

        /// <summary>
        /// Returns the first table of the cells, or an empty table when there is none.
        /// </summary>
        public SumoTable ExecuteTable(List<SumoCell> cells) => Execute(cells, null, true).FirstOrDefault() ?? new SumoTable();

        public IEnumerable<SumoTable> Execute(XlIRApi.ProcessUnitCellCatalog cellCatalog, string sheetName, bool includeBalancing)
        {
            var ci = cellCatalog.SheetCatalog[sheetName];
            return Execute(cellCatalog.Cells.GetRange(ci.Start, ci.Count), sheetName, includeBalancing);
        }

        /// <summary>
        /// Tables whose $info mentions "Balancing" are kept only when includeBalancing is set.
        /// </summary>
        public IEnumerable<SumoTable> Execute(IEnumerable<SumoCell> cells, string sheetName, bool includeBalancing)
        {
            var tables = new List<SumoTable>();
            SumoTable table = null;
            List<string> columns = null;
            int firstColumn = 0;
            int tagRow = 0;

            void close_table()
            {
                if (table != null && (includeBalancing || !(table.Header.GetProperty("$info") ?? "").Contains("Balancing")))
                {
                    tables.Add(table);
                }
            }

            var rows = cells.Where(c => !string.IsNullOrWhiteSpace(c.Value))
                            .GroupBy(c => c.Row)
                            .OrderBy(g => g.Key);

            foreach (var row in rows)
            {
                var rowCells = row.Select(c => (col: CellConversion.NumberFromExcelColumn(c.Column), value: preProcessor.Replace(c.Value).Trim()))
                                  .OrderBy(c => c.col)
                                  .ToList();

                if (rowCells[0].value[0] == TagMarker)
                {
                    close_table();
                    table = new SumoTable();
                    columns = null;
                    tagRow = row.Key;
                    firstColumn = rowCells[0].col;

                    for (int i = 0; i < rowCells.Count; i++)
                    {
                        if (rowCells[i].value[0] != TagMarker) continue;

                        bool hasValue = i + 1 < rowCells.Count && rowCells[i + 1].col == rowCells[i].col + 1 && rowCells[i + 1].value[0] != TagMarker;
                        table.Header.SetProperty(rowCells[i].value, hasValue ? rowCells[i + 1].value : "");
                    }

                    if (string.IsNullOrEmpty(table.Header.GetProperty("$name"))) throw Error(CallemexError.TableName, tagRow);
                }
                else if (table == null)
                {
                    continue;
                }
                else if (columns == null)
                {
                    columns = new List<string>(rowCells.Count);

                    foreach (var (col, value) in rowCells)
                    {
                        if (col != firstColumn + columns.Count) throw Error(CallemexError.HeaderGap, row.Key);
                        if (columns.Contains(value)) throw Error(CallemexError.HeaderDup, row.Key);
                        columns.Add(value);
                    }

                    var type = table.Header.GetProperty("$type");
                    if (type == "C++ Code" && !columns.Contains("Expression")) throw Error(CallemexError.CppExpression, tagRow);
                    if (columns.Any(c => c.StartsWith("Operator")) && type != "if block" && type != "Partial if block") throw Error(CallemexError.Ifblock, tagRow);
                }
                else
                {
                    var code = table.Header.Clone();
                    code.SetProperty("$row", row.Key.ToString());

                    foreach (var (col, value) in rowCells)
                    {
                        if (col >= firstColumn && col < firstColumn + columns.Count) code.SetProperty(columns[col - firstColumn], value);
                    }

                    table.AddCodeLine(code);
                }
            }

            close_table();

            return tables;
        }

        private static GUIFriendlyException Error(int code, int row)
        {
            var message = new CallemexError { Code = code, MessageArgs = new object[] { row } }.Error().Trim();
            return new GUIFriendlyException(message, "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode) { Data = { [ExDataKey.Row] = row } };
        }
    }
}
