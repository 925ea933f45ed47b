/*
 * Writes a small spreadsheet with the writer library and checks it three ways: by parsing the
 * zip's XML parts, by searching their text for specific markup, and by loading it back with the
 * reader to compare cell references and values. Each test gets its own temporary folder, created
 * in the constructor and deleted recursively in Dispose; xUnit makes a new instance for every
 * test, so no two tests share a folder. Further tests cover relationship targets given as
 * package-absolute paths, the order of column and drawing markup, column-letter conversion, the
 * cache and encrypted formats, and the token reader's buffer handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Ionic.Zip;
using XlRipper.Reader.Internal;
using Xunit;
using R = global::XlRipper.Reader;
using W = global::XlRipper.Writer;

namespace Tests.XlRipper
{
    public class XlRipperTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits without hyphens, so parallel test classes
        /// never collide on the folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "xlripper-" + Guid.NewGuid().ToString("N"));

        public XlRipperTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The test at 285–291 expects sheet First to hold B2, C2, B3, C3 and D3, and sheet Second
        /// to hold only AA1.
        /// </summary>
        string WriteWorkbook()
        {
            string png = Path.Combine(_dir, "pic.png");
            using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            string file = Path.Combine(_dir, "out.xlsx");
            using (var wb = new W.Workbook(Path.Combine(_dir, "work"), file))
            {
                // The test at 277 expects rgb "FFFF0000" from this colour, so the first argument
                // is alpha, followed by red, green and blue.
                var line = new W.BorderLine(W.LineStyle.THIN, new W.Color(255, 255, 0, 0));
                // A NONE border is still expected to be written as a left element with style
                // "none" (see 278), not left out.
                var none = new W.BorderLine(W.LineStyle.NONE, new W.Color(255, 0, 0, 0));
                var bold = wb.AddFont();
                bold.Bold = true;
                var header = wb.AddStyle(wb.AddSolidFill(new W.Color(255, 240, 240, 255)), bold, wb.AddBorder(line, line, line, line));
                var content = wb.AddStyle(wb.NormalFill, wb.NormalFont, wb.AddBorder(none, none, none, none));
                using (var ws = wb.AddWorksheet("First"))
                {
                    ws.SetColumnWidth(2, W.Worksheet.ColumnSize_BestFit);
                    ws.SetColumnWidth(3, 12.5);
                    ws.AddPicture(png, "pic", 5, 1, 8, 8);
                    var row = ws.AddRow(2, 1);
                    row.AddCell(2, header, "Name");
                    // NextCell after column 2 yields column 3, which reads back as C2.
                    row.AddCell(row.NextCell, header, "Value");
                    // With no arguments the row continues after the previous one: the cells read
                    // back on row 3.
                    row = ws.AddRow();
                    row.AddCell(2, content, "a < b");
                    // The number 1.5 and the boolean true read back as the strings "1.5" and
                    // "true".
                    row.AddCell(3, content, 1.5);
                    row.AddCell(4, content, true);
                }
                // Column 27 must come out as "AA" and wrap past Z; the repeated "Name" is expected
                // to share string index 0 with B2.
                using (var ws = wb.AddWorksheet("Second"))
                    ws.AddRow(1, 1).AddCell(27, wb.NormalStyle, "Name");
            }
            return file;
        }

        [Fact]
        public void WrittenWorkbookIsWellFormedAndReadsBackTheSameCells()
        {
            string file = WriteWorkbook();
            using (var zip = ZipFile.Read(file))
            {
                // XmlDocument.Load throws on malformed markup, so every .xml and .rels part must
                // be well formed.
                foreach (var e in zip.Entries.Where(e => e.FileName.EndsWith(".xml") || e.FileName.EndsWith(".rels")))
                    using (var ms = new MemoryStream())
                    {
                        e.Extract(ms);
                        // Extract leaves the stream at its end, so it is rewound before parsing.
                        ms.Position = 0;
                        new XmlDocument().Load(ms);
                    }
                using (var ms = new MemoryStream())
                {
                    zip["xl/styles.xml"].Extract(ms);
                    string styles = Encoding.UTF8.GetString(ms.ToArray());
                    Assert.Contains("<left style=\"thin\"><color rgb=\"FFFF0000\"/>", styles);
                    Assert.Contains("<left style=\"none\">", styles);
                }
                Assert.Contains(zip.Entries, e => e.FileName.StartsWith("xl/media/image1.png"));
            }

            var wb = new R.Workbook();
            wb.LoadExcel(file);
            // The sheet names must come back in the order they were added.
            Assert.Equal(new[] { "First", "Second" }, wb.Sheets.Keys.ToArray());
            Assert.Equal(new[] { "B2=Name", "C2=Value", "B3=a < b", "C3=1.5", "D3=true" },
                wb.Sheets["First"].Select(c => c.Ref + "=" + c.Value).ToArray());
            var second = wb.Sheets["Second"].Single();
            Assert.Equal("AA1", second.Ref);
            Assert.Equal(0, second.SharedIndex);
            // ToRows groups the cells of First by row: row 2 and row 3 give a count of 2.
            Assert.Equal(2, R.SheetExtender.ToRows(wb.Sheets["First"]).Count);
        }

        [Fact]
        public void WorkbookWithAbsoluteRelationshipTargetsLoads()
        {
            string file = WriteWorkbook();
            using (var zip = ZipFile.Read(file))
            {
                string rels;
                using (var ms = new MemoryStream())
                {
                    zip["xl/_rels/workbook.xml.rels"].Extract(ms);
                    rels = Encoding.UTF8.GetString(ms.ToArray());
                }
                // Relative "worksheets/..." targets become package-absolute "/xl/worksheets/...",
                // and the reader must resolve both forms.
                zip.UpdateEntry("xl/_rels/workbook.xml.rels", rels.Replace("Target=\"worksheets/", "Target=\"/xl/worksheets/"));
                zip.Save();
            }

            var wb = new R.Workbook();
            wb.LoadExcel(file);
            Assert.Equal(new[] { "AA1=Name" }, wb.Sheets["Second"].Select(c => c.Ref + "=" + c.Value));
        }

        [Fact]
        public void ColumnWidthsAndPicturesAreWrittenAsTheSchemaOrders()
        {
            string file = Path.Combine(_dir, "cols.xlsx");
            string png = Path.Combine(_dir, "pic.png");
            using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            using (var wb = new W.Workbook(Path.Combine(_dir, "work"), file))
            using (var ws = wb.AddWorksheet("Sheet"))
            {
                // The widths are set for column 5 before column 2, so the assertion at 345 checks
                // that col elements are sorted by their min column.
                ws.SetColumnWidth(5, 20);
                ws.SetColumnWidth(2, 10);
                ws.AddPicture(png, "pic", 1, 1, 8, 8);
                ws.AddRow(1, 1).AddCell(1, wb.NormalStyle, 1.0);
            }
            using (var zip = ZipFile.Read(file))
            {
                var sheet = new XmlDocument();
                var drawing = new XmlDocument();
                using (var ms = new MemoryStream())
                {
                    zip["xl/worksheets/sheet1.xml"].Extract(ms);
                    ms.Position = 0;
                    sheet.Load(ms);
                }
                using (var ms = new MemoryStream())
                {
                    zip.Entries.Single(e => e.FileName.StartsWith("xl/drawings/drawing")).Extract(ms);
                    ms.Position = 0;
                    drawing.Load(ms);
                }
                // The expected order is 2 then 5, the reverse of the order of the calls.
                Assert.Equal(new[] { "2", "5" }, sheet.GetElementsByTagName("col").Cast<XmlElement>().Select(c => c.GetAttribute("min")));
                // editAs belongs to two-cell anchors only.
                Assert.False(((XmlElement)drawing.GetElementsByTagName("xdr:oneCellAnchor")[0]).HasAttribute("editAs"));
            }
        }

        [Fact]
        public void ColumnLettersConvertBothWays()
        {
            // Conversion is base 26 with no zero digit: AZ = 1·26 + 26 = 52, and XFD = 24·676 +
            // 6·26 + 4 = 16384.
            var pairs = new Dictionary<string, int> { { "A", 1 }, { "Z", 26 }, { "AA", 27 }, { "AZ", 52 }, { "XFD", 16384 } };
            foreach (var p in pairs)
            {
                Assert.Equal(p.Value, R.Cell.GetColumnIndex(p.Key));
                Assert.Equal(p.Key, W.Cell.ColumnChars(p.Value));
            }
        }

        [Fact]
        public void XlcAndEpcfRoundTrip()
        {
            var wb = new R.Workbook();
            wb.LoadExcel(WriteWorkbook());
            string xlc = Path.Combine(_dir, "cache.xlc");
            wb.SaveXLC(xlc);

            var back = new R.Workbook();
            back.LoadXLC(xlc);
            // The CRC stored in the metadata must survive the cache format unchanged.
            Assert.Equal(wb.MetaData["CRC"], back.MetaData["CRC"]);
            Assert.Equal(wb.Sheets["First"].Select(c => c.Ref + "=" + c.Value), back.Sheets["First"].Select(c => c.Ref + "=" + c.Value));

            string epc = Path.Combine(_dir, "code.epc");
            // The same key, 4711, encrypts here and decrypts at 379.
            W.EPCFcryptor.Encrypt(xlc, epc, 4711);
            // The entry named "content" must use WinZip AES-256 encryption.
            using (var zip = ZipFile.Read(epc)) Assert.Equal(EncryptionAlgorithm.WinZipAes256, zip["content"].Encryption);
            var dec = new R.Workbook();
            dec.LoadEPCF(epc, 4711);
            Assert.Equal(new[] { "AA1=Name" }, dec.Sheets["Second"].Select(c => c.Ref + "=" + c.Value));
            // A key that differs by one must make loading fail rather than return data.
            Assert.ThrowsAny<Exception>(() => new R.Workbook().LoadEPCF(epc, 4712));
        }

        [Fact]
        public void TokenReaderIgnoresStaleCharactersAfterAShortLastBlock()
        {
            // 341 tags fill 1023 chars, one text char ends the first 1024 block; the short last block follows.
            string xml = string.Concat(Enumerable.Repeat("<a>", 341)) + "x" + "yz";
            var tags = new List<string>();
            using (var sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(xml))))
                TokenReader.ReadStream(sr, (s, tag) => { if (tag) tags.Add(s); });
            // If the reader scanned its whole 1024-char buffer after the last read returned only
            // "yz", the leftover "<a>" characters from the first block would yield extra tags;
            // exactly 341 proves only the characters read are used.
            Assert.Equal(341, tags.Count);
            Assert.All(tags, t => Assert.Equal("a", t));
        }
    }
}
