/*
 * Tests the ProcessCodeReader library on the unit.xlsx and model.xlsm workbooks and on cell lists
 * built in code. ProcessCode reads a workbook into sheets of tables. Each table has a header of
 * $-properties and code lines keyed by column title. Reads go through a cache folder owned by each
 * test, which Dispose removes along with its log, and a second cache can be given whose files are
 * reused. Further tests cover sheet exemptions, errors raised as GUIFriendlyException, merging
 * workbooks into system code, SourceCodeParser header checks, and if-block and Balancing tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriBex.Support;
using ProcessCodeReader;
using Utl;
using Xunit;

namespace Tests.CALLEMEX
{
    public class ProcessCodeReaderTests : IDisposable
    {
        internal static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(ProcessCodeReaderTests).Assembly.Location), "CALLEMEX");
        internal static readonly string Unit = Path.Combine(Data, "unit.xlsx");
        internal static readonly string Model = Path.Combine(Data, "model.xlsm");

        /// <summary>
        /// This path names both a cache folder and, with .log appended, a log file beside it.
        /// Neither has to exist: Dispose checks the folder first, and File.Delete does nothing for
        /// a missing file.
        /// </summary>
        private readonly string cache = Path.Combine(Path.GetTempPath(), "callemex-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            File.Delete(cache + ".log");
        }

        /// <summary>
        /// Lines without a Symbol column give null, which the if-block test uses to tell operator
        /// lines apart from assignments.
        /// </summary>
        private static string[] Symbols(IEnumerable<SumoCode> lines) => lines.Select(l => l.GetProperty("Symbol")).ToArray();

        [Fact]
        public void ReadsUnitWorkbookIntoTables()
        {
            // With a logger the read writes a "[CODE" entry. The logger is disposed before the log
            // file is read.
            using (var logger = new SumoLogger(cache + ".log"))
            {
                new ProcessCode(logger, false, cache, null).GetSourceCode(Unit);
            }
            Assert.Contains("[CODE", File.ReadAllText(cache + ".log"));

            // The second read, without a logger, uses the same cache folder.
            var code = new ProcessCode(null, false, cache, null).GetSourceCode(Unit);

            Assert.Equal(new[] { "Parameters", "Code" }, code.SheetNames);
            // The Parameters sheet holds one table, and its header row supplies $type, $name and
            // $info.
            var table = Assert.Single(code.GetTablesOf("Parameters"));
            Assert.Equal("Parameters", table.Header.GetProperty("$type"));
            Assert.Equal("Unit parameters", table.Header.GetProperty("$name"));
            Assert.Equal("Codelocation(LoadBlock)", table.Header.GetProperty("$info"));
            var v = table.GetCodeLines()[0];
            // A code line repeats its table's header properties and adds $row, the workbook row
            // number (4 here), plus one entry per column title.
            Assert.Equal(new SumoCode { { "$type", "Parameters" }, { "$name", "Unit parameters" }, { "$info", "Codelocation(LoadBlock)" }, { "$row", "4" },
                { "Symbol", "V" }, { "Name", "Volume" }, { "Default", "1000" }, { "Unit", "m3" } }, v);
            Assert.Equal("Aeration", table.GetCodeLines()[1].GetProperty("Rule"));
            Assert.Equal(new[] { "Mass balances", "Arrays" }, code.GetTablesOf("Code").Select(t => t.Header.GetProperty("$name")));
            // GetCode returns the lines of both Code tables in order: Total from Mass balances,
            // then C from Arrays.
            Assert.Equal(new[] { "Total", "C" }, Symbols(code.GetCode("Code")));
        }

        [Fact]
        public void SheetExemptsAndCellCache()
        {
            var reader = new ProcessCode(null, false, cache, null);
            // With Code exempted, the sheet list becomes Parameters and Help.
            reader.SetSheetExempts(new[] { "Code" });

            Assert.Equal(new[] { "Parameters", "Help" }, reader.GetSourceCode(Unit).SheetNames);
            // Exactly one .xlc cell cache is written for the workbook.
            Assert.Single(Directory.GetFiles(cache, "*.xlc"));

            // Read again from the first cache, now as the install cache: nothing new is written.
            string userCache = Path.Combine(cache, "user");
            // The earlier cache is now the second folder. This reader has no exemptions, so Code
            // is back, and the user cache folder is never created.
            var cached = new ProcessCode(null, false, userCache, cache).GetSourceCode(Unit);
            Assert.Equal(new[] { "Parameters", "Code" }, cached.SheetNames);
            Assert.Equal(new[] { "V", "KLa" }, Symbols(cached.GetCode("Parameters")));
            Assert.False(Directory.Exists(userCache));
        }

        [Fact]
        public void UnreadableInputIsReported()
        {
            // Passing no cache folders at all is refused with its own message.
            var noCache = Assert.Throws<GUIFriendlyException>(() => new ProcessCode(null, false, null, null).GetSourceCode(Unit));
            Assert.Equal("Missing file name or cache directories.", noCache.Message);

            string missing = Path.Combine(cache, "missing.xlsx");
            var notFound = Assert.Throws<GUIFriendlyException>(() => new ProcessCode(null, false, cache, null).GetSourceCode(missing));
            // The message is compared after trimming, since only its text matters.
            Assert.Equal($"File missing: {missing}.", notFound.Message.Trim());

            Directory.CreateDirectory(cache);
            string epc = Path.Combine(cache, "unit.epc");
            // A .epc file holding plain text is rejected as the wrong format and carries its own
            // LangEntry key.
            File.WriteAllText(epc, "not a package");
            var bad = Assert.Throws<GUIFriendlyException>(() => new ProcessCode(null, false, cache, null).GetSourceCode(epc));
            Assert.Equal($"Incorrect file format of {epc}.", bad.Message.Trim());
            Assert.Equal("@ERROR_PROCESSCODE_SMTERROR", bad.LangEntry);
        }

        [Fact]
        public void MergesSystemCode()
        {
            var reader = new ProcessCode(null, false, cache, null);
            // Merging puts unit.xlsx first. As a result, Unit parameters comes before Kinetic
            // parameters, and the model's Components sheet follows the unit's sheets.
            reader.MergeCode(new List<string> { Unit, Model });

            var tables = reader.GetSystemCode().GetTablesOf("Parameters");
            Assert.Equal(new[] { "Unit parameters", "Kinetic parameters" }, tables.Select(t => t.Header.GetProperty("$name")));
            // Y is not among the unit workbook's own parameters (V and KLa, as read above), yet it
            // ends up in the first merged table.
            Assert.Equal(new[] { "V", "KLa", "Y" }, Symbols(tables[0].GetLightCodeLines()));
            Assert.Equal(new[] { "Parameters", "Code", "Components" }, reader.GetSystemCode().SheetNames);

            // Merging the same workbook twice fails on its first symbol, V, and the exception's
            // Data records both the file and the symbol.
            var dup = Assert.Throws<GUIFriendlyException>(() => reader.MergeCode(new List<string> { Unit, Unit }));
            Assert.Equal("@ERROR_CALLEMEX_DUPLICATESYSTEMCODE", dup.LangEntry);
            Assert.Equal(Unit, dup.Data[ExDataKey.File]);
            Assert.Equal("V", dup.Data[ExDataKey.Symbol]);
        }

        /// <summary>
        /// '|' only separates groups of cells. Each cell keeps the row and column that its
        /// reference gives, so rows may be skipped, as with row 4 in the Balancing test.
        /// </summary>
        private static List<SumoCell> Cells(string rows)
        {
            // "A1=$type;B1=x|A2=Symbol" : rows split by '|', cells by ';'.
            return rows.Split('|').SelectMany(r => r.Split(';')).Select(c => c.Split('='))
                .Select(c => SumoCell.Create(CellConversion.GetRowFromCellReference(c[0]), CellConversion.GetColumnFromCellReference(c[0]), c[1]))
                .ToList();
        }

        /// <summary>
        /// The reported row is the $type row for a missing name, a missing Expression column or a
        /// missing if-block type. It is the column-title row for gaps and duplicates.
        /// </summary>
        [Theory]
        [InlineData("A1=$type;B1=Equation;C1=$name;D1=T|A2=Symbol;C2=Expression", "Gap in table header in row: 2.")]
        [InlineData("A1=$type;B1=Equation;C1=$name;D1=T|A2=Symbol;B2=Expression;C2=Symbol", "Duplicates in table header in row: 2.")]
        [InlineData("A1=$type;B1=Equation;C1=$info;D1=Codelocation(Final)|A2=Symbol", "Missing table name in row: 1.")]
        [InlineData("A1=$type;B1=C++ Code;C1=$name;D1=T|A2=Inputs;B2=Outputs", "Missing Expression column in row: 1.")]
        [InlineData("A3=$type;B3=Equation;C3=$name;D3=T|A4=Operator;B4=Condition", "Missing 'if block' table type in row: 3.")]
        public void HeaderErrors(string rows, string message)
        {
            // ToList runs the whole parse inside Assert.Throws, so errors raised while the result
            // is enumerated are still caught.
            var ex = Assert.Throws<GUIFriendlyException>(() => new SourceCodeParser().Execute(Cells(rows), "Code", true).ToList());
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void MergedIfBlocksKeepTheirLinesOnce()
        {
            var merged = new SourceCode("aggregated systemcode");
            foreach (var symbol in new[] { "a", "b" })
            {
                // Both passes build a table named Switch. Rows 3 and 5 are if and else operator
                // lines with no Symbol, and rows 4 and 6 assign the symbol.
                var cells = Cells($"A1=$type;B1=if block;C1=$name;D1=Switch|A2=Operator;B2=Condition;C2=Symbol;D2=Expression|A3=if;B3=x>0|C4={symbol};D4=1|A5=else|C6={symbol};D6=0");
                foreach (var table in new SourceCodeParser().Execute(cells, "Code", false))
                {
                    merged.AddTable("Code", table);
                }
            }
            // The two Switch tables merge into one. The second block's lines follow the first's,
            // each kept once: operator (null), assignment, operator, assignment, for a and then
            // for b.
            Assert.Equal(new[] { null, "a", null, "a", null, "b", null, "b" }, Symbols(merged.GetTablesOf("Code").Single().GetLightCodeLines()));
        }

        [Fact]
        public void BalancingTablesNeedTheSwitch()
        {
            // The Mass table's $info is Balancing, and row 4 is left empty between the two tables.
            var cells = Cells("A1=$type;B1=Equation;C1=$name;D1=Mass;E1=$info;F1=Balancing|A2=Symbol|A3=M"
                + "|A5=$type;B5=if block;C5=$name;D5=If|A6=Operator;B6=Condition;C6=Symbol|A7=if;B7=x>0;C8=y");

            // With false the Balancing table is left out. With true it is kept, ahead of If.
            Assert.Equal(new[] { "If" }, new SourceCodeParser().Execute(cells, "Code", false).Select(t => t.Header.GetProperty("$name")));
            Assert.Equal(new[] { "Mass", "If" }, new SourceCodeParser().Execute(cells, "Code", true).Select(t => t.Header.GetProperty("$name")));
        }
    }
}
