using System;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// Holds the code tables of one file, grouped by sheet name.
    /// </summary>
    public sealed class SourceCode
    {
        private readonly GroupedList<SumoTable> codeSheets = new GroupedList<SumoTable>();
        private readonly IPreProcess preProcessor;

        public SourceCode(string fileName)
        {
            this.FileName = fileName;
            preProcessor = new DefaultPreProcessor();
        }
        public SourceCode(string fileName, IPreProcess preProcessor)
        {
            this.FileName = fileName;
            this.preProcessor = preProcessor;
        }

        public string FileName { get; private set; }
        public string Name { get; set; }
        public IEnumerable<string> SheetNames => codeSheets.GroupNames;

        public IPreProcess PreProcessor => preProcessor;

        public IList<SumoTable> GetTablesOf(string sheetName)
        {
            // An unknown sheet yields a shared empty list instead of null.
            return codeSheets.GetRange(sheetName) ?? Empty<SumoTable>.Elements;
        }

        public IList<SumoCode> GetCode(string sheetName)
        {
            return codeSheets
                .RangeTo(sheetName, t => t.GetCodeLines())
                .SelectMany(to => to.Select(o => o))
                .ToList();
        }

        /// <summary>
        /// Shortend version of <see cref="CreateTables()"/>
        /// </summary>
        internal void CreateTablesOf(string sheetName, IEnumerable<SumoCell> cells, bool includeBalancing)
        {
            if (string.IsNullOrEmpty(sheetName)) return;

            try
            {
                // A parse error is tagged with the sheet and file before it is rethrown, keeping
                // the original stack trace.
                codeSheets.AddRange(sheetName, new SourceCodeParser(preProcessor).Execute(cells, sheetName, includeBalancing));
            }
            catch (GUIFriendlyException ex)
            {
                ex.Data[ExDataKey.Sheet] = sheetName;
                ex.Data[ExDataKey.File] = FileName;
                throw;
            }
        }

        public void CreateTablesOf(string sheetName, XlIRApi.ProcessUnitCellCatalog cellCatalog, bool includeBalancing)
        {
            if (string.IsNullOrEmpty(sheetName)) return;

            try
            {
                codeSheets.AddRange(sheetName, new SourceCodeParser(preProcessor).Execute(cellCatalog, sheetName, includeBalancing));
            }
            catch (GUIFriendlyException ex)
            {
                ex.Data[ExDataKey.Sheet] = sheetName;
                ex.Data[ExDataKey.File] = FileName;
                throw;
            }
        }

        /// <summary>
        /// Convert the raw lines of the binary database to the internal SourceCodeTables format. New tables are added to the sheet.
        /// </summary>
        internal void CreateTables(string sheetName, List<SumoLine> rawLines, XlIRApi.CatalogInfo ci)
        {
            // Splits the lines from ci.Start up to ci.Count into tables, starting a new table
            // wherever the "$name" value changes.
            string tableName = "";
            List<SumoCode> codeLines = new List<SumoCode>();

            void add_table()
            {
                // prepare table
                SumoTable st = new SumoTable();
                // The table's type and info come from its first line only.
                SumoCode first = codeLines.First();
                string type = first.GetProperty("$type");
                string info = first.GetProperty("$info");

                st.Header.SetProperty("$type", type);
                st.Header.SetProperty("$name", tableName);
                st.Header.SetProperty("$info", info);
                st.SetCodeLines(codeLines);

                codeSheets.Add(sheetName, st);
            }

            // ci.Count is used as the end index, not as a count from ci.Start.
            for (int i = ci.Start; i < ci.Count; i++)
            {
                var line = rawLines[i];
                string ct = line.GetProperty("$name");

                if (ct != tableName && tableName != "")
                {
                    //new table, so push previous in database
                    add_table();

                    // and start new table
                    tableName = ct;
                    codeLines = new List<SumoCode>();
                }

                //append to sheetlist
                SumoCode sc = new SumoCode(line.Keys.Length);
                for (int i2 = 0; i2 < line.Keys.Length; i2++) sc.SetProperty(line.Keys[i2], line.Values[i2]);
                codeLines.Add(sc);

                // The first line sets the current table name, so it does not count as a change of
                // table.
                if (tableName == "") tableName = ct;
            }
            // The last table is added after the loop because no further name change triggers it.
            if (codeLines.Count > 0 && tableName != "") add_table();
        }

        /// <summary>
        /// Called by ProcessCode.MergeCode to aggregate all codelines to generated source code.
        /// </summary>
        internal void AddTable(string sheet, SumoTable st)
        {
            if (codeSheets.GroupNames.Contains(sheet))
            {
                // there is one or more sheets with codelines, check table
                var tables = codeSheets.GetRange(sheet);
                // Tables with no name are compared under the name "noname".
                var tableNames = tables.Select(xt => xt.Header.GetProperty("$name") ?? "noname").ToList();
                var newTableName = st.Header.GetProperty("$name") ?? "noname";

                if (tableNames.Contains(newTableName))
                {
                    var sourceTable = tables.FirstOrDefault(xt => (xt.Header.GetProperty("$name") ?? "noname") == newTableName);
                    // collect the symbols of the codelines
                    var sourceSymbols = sourceTable.GetLightCodeLines()
                                                   .Select(cl => cl.GetProperty("Symbol"))
                                                   .ToHashSet<string>();

                    // iterate the newTable and check for the symbol double/ triple etc.
                    var newList = st.GetLightCodeLines();

                    foreach (var newSymbol in newList.Select(cl => cl.GetProperty("Symbol")).ToHashSet<string>())
                    {
                        // A null symbol adds the whole new list once, in its order; each distinct
                        // symbol is checked, and adds its own line only when no line is without a
                        // symbol.
                        if (newSymbol == null)
                        {
                            // only 1 nesting level
                            sourceTable.AddCodeLines(newList);
                        }
                        else
                        {
                            // this is the merge
                            if( sourceSymbols.Contains(newSymbol))
                            {
                                // The same symbol in a table with the same name on the same sheet
                                // is a conflict; lines added before the throw remain.
                                throw new GUIFriendlyException("Duplicate systemcode entry", "@ERROR_CALLEMEX_DUPLICATESYSTEMCODE", ExceptionSource.ProcessCode)
                                {
                                    Data = {
                                        [ExDataKey.Sheet] = sheet ,
                                        [ExDataKey.PropertyName] = "Table name",
                                        [ExDataKey.PropertyValue] = newTableName,
                                        [ExDataKey.Symbol] = newSymbol
                                    }
                                };
                            }
                            // now select the right one of the new
                            var newCode = newList.FirstOrDefault(cl => cl.GetProperty("Symbol") == newSymbol);

                            // Only the first line with this symbol is added; later lines with the
                            // same symbol in the new table are dropped.
                            if (newList.All(cl => cl.GetProperty("Symbol") != null))
                            {
                                sourceTable.AddCodeLine(newCode);
                            }
                        }
                    }
                }
                else
                {
                    // simple update, because table does not exist
                    tables.Add(st);
                }
            }
            else
            {
                // simple update, because sheet does not have any code
                codeSheets.Add(sheet, st);
            }
        }
    }
}
