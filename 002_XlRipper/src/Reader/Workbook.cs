/*
 * Loads spreadsheet cells into per-sheet lists keyed by sheet name, either from an .xlsx archive
 * or from a line-based text format that SaveXLC writes. LoadExcel reads the workbook index, the
 * shared strings and the relationship file in that order, because sheets are parsed inside the
 * relationship callback and need both earlier results. MetaData holds the source file's hash
 * ("CRC") and path ("SRC") alongside the sheets. Loads add to or overwrite entries in both
 * dictionaries and never clear them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using XlRipper.Reader.Internal;

namespace XlRipper.Reader
{
    public class Workbook
    {
        public Dictionary<string, List<Cell>> Sheets { get; private set; } = new Dictionary<string, List<Cell>>();
        public Dictionary<string, string> MetaData { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Linear search for an exact entry name; returns null when no entry matches.
        /// </summary>
        private static ZipEntry GetEntry(ZipFile zip, string filename)
        {
            foreach(var entry in zip.Entries)
            {
                if (entry.FileName == filename)
                    return entry;
            }

            return null;
        }

        /// <summary>
        /// Parses the format SaveXLC writes: `[name]` headers, `Count=N` lines and `ref=value¶`
        /// cell lines. A value may span several lines until one ends with '¶'.
        /// </summary>
        private void LoadXLCFromStream(StreamReader sr)
        {
            string line;
            string sheetName = "";
            List<Cell> cells = null;
            int count = 0;

            while ((line = sr.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                if (line.StartsWith("["))
                {
                    // Strips the first and last character. For `[CRC]` and `[SRC]` the following
                    // line's text after its first '=' is stored in MetaData.
                    sheetName = line.Substring(1, line.Length - 2);
                    if (sheetName == "CRC")
                    {
                        line = sr.ReadLine();
                        var n = line.IndexOf("=");
                        MetaData["CRC"] = line.Substring(n + 1);
                    }
                    else if (sheetName == "SRC")
                    {
                        line = sr.ReadLine();
                        var n = line.IndexOf("=");
                        MetaData["SRC"] = line.Substring(n + 1);
                    }
                }
                else if (line.StartsWith("Count="))
                {
                    // Each Count line starts a new list and registers it under the latest header.
                    // Later cell lines go into it.
                    count = Convert.ToInt32(line.Substring(6));
                    cells = new List<Cell>(count);
                    Sheets[sheetName] = cells;
                    count = 0;
                }
                else
                {
                    int n = line.IndexOf("=");
                    var cell = new Cell();
                    cell.SetRef(line.Substring(0, n));
                    string value = line.Substring(n + 1);

                    // Continuation lines are joined with "\n", so a value "a\nb" saved as "a",
                    // then "b¶", is rebuilt intact.
                    while (!value.EndsWith("¶"))
                        value = value + "\n" + sr.ReadLine();

                    // The format keeps no rich text, so RichValue is set to the plain value.
                    cell.Value = cell.RichValue = value.Substring(0, value.Length - 1);

                    cells.Add(cell);
                    count++;
                }
            }
        }

        public void LoadXLC(string fileName)
        {
            using (var sr = new StreamReader(fileName))
            {
                LoadXLCFromStream(sr);
            }
        }

        /// <summary>
        /// Opens a password-protected archive whose "content" entry holds XLC text. The password is
        /// derived from the current local date, the caller's number and the entry's uncompressed
        /// size, so it changes from day to day.
        /// </summary>
        public void LoadEPCF(string fileName, long pass)
        {
            using (var zip = new ZipFile(fileName))
            {
                var dt = DateTime.Now;
                var contentEntry = GetEntry(zip, "content");
                long algorithmPass = (dt.Year * 21321) + (dt.Month * 1321654) + (dt.Day * 6543217) - pass + contentEntry.UncompressedSize * 2347;

                // The password is the MD5 hex string of the number's decimal form. It is set on
                // the archive before Extract so that extraction uses it.
                zip.Password = Utilities.GetStringCRC(algorithmPass.ToString());

                using (var ms = new MemoryStream())
                {
                    contentEntry.Extract(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(ms))
                    {
                        LoadXLCFromStream(sr);
                    }
                }
            }
        }

        /// <summary>
        /// Requires both MetaData keys, or KeyNotFoundException is thrown. Only Value is written,
        /// so rich markup is not saved.
        /// </summary>
        public void SaveXLC(string fileName)
        {
            using (var sw = new StreamWriter(fileName))
            {
                sw.WriteLine("[CRC]");
                sw.WriteLine("val=" + MetaData["CRC"]);
                sw.WriteLine("[SRC]");
                sw.WriteLine("val=" + MetaData["SRC"]);

                foreach (var sheet in Sheets)
                {
                    sw.WriteLine("[" + sheet.Key + "]");
                    sw.WriteLine(String.Format("Count={0}", sheet.Value.Count));

                    foreach (var cell in sheet.Value)
                    {
                        sw.WriteLine(cell.Ref + "=" + cell.Value + "¶");
                    }

                    sw.WriteLine();
                }
            }
        }

        /// <summary>
        /// Stores the file's MD5 and path in MetaData before reading. workbook.xml and its
        /// relationship file are extracted without a null check, so both must exist.
        /// </summary>
        public void LoadExcel(string fileName)
        {
            using (var zip = new ZipFile(fileName))
            {
                MetaData["CRC"] = Utilities.GetFileCRC(fileName);
                MetaData["SRC"] = fileName;

                var sheetNames = new Dictionary<string, string>();

                var entry = GetEntry(zip, "xl/workbook.xml");

                using (var ms = new MemoryStream())
                {
                    entry.Extract(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(ms))
                    {
                        TokenReader.ReadStream(sr, delegate (string str, bool tag)
                        {
                            if (str.StartsWith("sheet "))
                            {
                                var state = TokenReader.GetAttribute(str, "state");
                                // A sheet with no state attribute or state "visible" is kept,
                                // mapped from its relationship id to its name. Hidden sheets are
                                // skipped.
                                if (string.IsNullOrEmpty(state) || state == "visible")
                                {
                                    var id = TokenReader.GetAttribute(str, "r:id");
                                    sheetNames[id] = TokenReader.GetAttribute(str, "name");
                                }
                            }
                        });
                    }
                }


                SharedStrings sharedStrings = new SharedStrings();


                // Shared strings are optional; without them, shared-string cells resolve to null
                // and are dropped.
                entry = GetEntry(zip, "xl/sharedStrings.xml");
                if (entry != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        entry.Extract(ms);
                        ms.Seek(0, SeekOrigin.Begin);

                        using (var sr = new StreamReader(ms))
                        {
                            sharedStrings.LoadStream(sr);
                        }
                    }
                }

                entry = GetEntry(zip, "xl/_rels/workbook.xml.rels");

                using (var ms = new MemoryStream())
                {
                    entry.Extract(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    using (var sr = new StreamReader(ms))
                    {
                        TokenReader.ReadStream(sr, delegate (string str, bool tag)
                        {
                            if (str.StartsWith("Relationship "))
                            {
                                var id = TokenReader.GetAttribute(str, "Id");
                                if (sheetNames.ContainsKey(id))
                                {
                                    var xmlFile = TokenReader.GetAttribute(str, "Target");
                                    // A Target starting with '/' is taken from the archive root.
                                    // Otherwise it is relative to "xl/", so
                                    // "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
                                    var sheetEntry = GetEntry(zip, xmlFile.StartsWith("/") ? xmlFile.Substring(1) : "xl/" + xmlFile);
                                    using (var sms = new MemoryStream())
                                    {
                                        sheetEntry.Extract(sms);
                                        sms.Seek(0, SeekOrigin.Begin);

                                        using (var ssr = new StreamReader(sms))
                                        {
                                            Sheets[sheetNames[id]] = SheetData.LoadStream(ssr, sharedStrings);
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

    }
}
