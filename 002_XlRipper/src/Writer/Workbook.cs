using System;
using System.Collections.Generic;
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    /// <summary>
    /// Collects fonts, fills, borders, styles and shared strings in memory and streams the package
    /// parts into a temporary folder. Dispose writes styles.xml and sharedStrings.xml and zips the
    /// folder into the target file, so nothing usable exists until Dispose runs.
    /// </summary>
    public class Workbook : IDisposable
    {
        // list of fonts, identified by their index in the list (so careful when removing!)
        private List<Font> _fonts = new List<Font>();
        // list of fills, identified by their index in the list (so careful when removing!)
        private List<Fill> _fills = new List<Fill>();
        // list of styles, identified by their index in the list (so careful when removing!)
        private List<Style> _styles = new List<Style>();
        // list of borders, identified by their index in the list (so careful when removing!)
        private List<Border> _borders = new List<Border>();
        // list of drawings (worksheets that have pictures), identified by their index in the list (so careful when removing!)
        private List<Drawing> _drawings = new List<Drawing>();

        // next sheet id
        private int _sheetId = 1;
        // next media id
        private int _mediaId = 1;

        private StreamWriter _contentTable;
        private StreamWriter _rels;
        private StreamWriter _workbook;
        private StreamWriter _workbook_rels;
        private string _directory;
        private string _targetFile;

        // shared strings index (for both finding existing ones and maintaining order)
        private Dictionary<string, int> _sharedStrings = new Dictionary<string, int>();
        // shared strings in order to build the file
        private List<string> _sharedStringsInOrder = new List<string>();

        /// <summary>
        /// Default font (Arial 11)
        /// </summary>
        public Font NormalFont { get; set; }
        /// <summary>
        /// Default fill (no fill)
        /// </summary>
        public Fill NormalFill { get; set; }
        /// <summary>
        /// Default style (Arial 11 no fill default border)
        /// </summary>
        public Style NormalStyle { get; set; }
        /// <summary>
        /// Default border (default thin borders)
        /// </summary>
        public Border NormalBorder { get; set; }

        /// <summary>
        /// New workbook list of worksheets
        /// </summary>
        /// <param name="directory">working directory where all temporary files are stored for packaging</param>
        /// <param name="targetFile">name of output xlsx file</param>
        public Workbook(string directory, string targetFile)
        {
            _directory = directory;
            _targetFile = targetFile;

            // The whole working directory is deleted first, so any existing content at that path
            // is lost. Files left from an earlier run would otherwise get zipped into the new
            // package.
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            Directory.CreateDirectory(directory);
            Directory.CreateDirectory(Path.Combine(directory, "_rels"));
            Directory.CreateDirectory(Path.Combine(directory, "xl"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "_rels"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "worksheets"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "worksheets", "_rels"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "drawings"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "drawings", "_rels"));
            Directory.CreateDirectory(Path.Combine(directory, "xl", "media"));

            // These four writers stay open for the workbook's lifetime, because every AddWorksheet
            // and AddDrawing call appends entries to them.
            _contentTable = new StreamWriter(Path.Combine(directory, "[Content_Types].xml"));
            _rels = new StreamWriter(Path.Combine(directory, "_rels", ".rels"));
            _workbook = new StreamWriter(Path.Combine(directory, "xl", "workbook.xml"));
            _workbook_rels = new StreamWriter(Path.Combine(directory, "xl", "_rels", "workbook.xml.rels"));

            _contentTable.Write(Properties.Resources.contentTableHead);
            _rels.Write(Properties.Resources.contentTableRelsHead);
            _workbook.Write(Properties.Resources.workbookHead);
            _workbook_rels.Write(Properties.Resources.workbookRelsHead);

            // Order matters: the normal font, fill, border and style take index 0 in their lists.
            // Cells that carry no explicit style therefore fall back to them.
            NormalFont = AddFont();
            NormalFill = AddFill();
            NormalBorder = AddBorder(null, null, null, null);
            NormalStyle = AddStyle(NormalFill, NormalFont, NormalBorder);
            // This second fill must be index 1, right after the normal fill. Fills added by
            // callers start at index 2.
            AddFill().PatternType = PatternType.PT_gray125; // this is actually for excel 2003 compatibility
        }

        /// <summary>
        /// Added a new font to the workbook
        /// </summary>
        /// <returns>font object</returns>
        public Font AddFont()
        {
            // The index is the list count before adding, so each object's id always equals its
            // position in the list. Removing an entry would break every id after it.
            Font font = new Font(_fonts.Count);
            _fonts.Add(font);
            return font;
        }

        /// <summary>
        /// Added a new fill to the workbook
        /// </summary>
        /// <returns>Fill object</returns>
        public Fill AddFill()
        {
            Fill fill = new Fill(_fills.Count);
            _fills.Add(fill);
            return fill;
        }

        /// <summary>
        /// Added a solid fill to the workbook
        /// </summary>
        /// <param name="color">The color of the solid fill</param>
        /// <returns>Fill object</returns>
        public Fill AddSolidFill(Color color)
        {
            Fill fill = new Fill(_fills.Count);
            _fills.Add(fill);
            fill.PatternType = PatternType.PT_solid;
            fill.BackColor = color;
            return fill;
        }

        /// <summary>
        /// Added a style to the workbook
        /// </summary>
        /// <param name="fill">Fill object returned by AddFill</param>
        /// <param name="font">Font object returned by AddFont</param>
        /// <param name="border">Border object returned by AddBorder</param>
        /// <returns>Style object</returns>
        public Style AddStyle(Fill fill, Font font, Border border)
        {
            // The style keeps references to the fill, font and border, which are written out by
            // their list indices. They should come from this workbook, or the indices will point
            // at other entries.
            Style style = new Style(_styles.Count, this, fill, font, border);
            _styles.Add(style);
            return style;
        }

        /// <summary>
        /// Added a boder to the workbook
        /// overload with Excel Standard border styles
        /// </summary>
        /// <param name="left">Left border line</param>
        /// <param name="top">Top border line</param>
        /// <param name="right">Right border line</param>
        /// <param name="bottom">Bottom border line</param>
        /// <returns>Border object</returns>
        public Border AddBorder(BorderLine left, BorderLine top, BorderLine right, BorderLine bottom)
        {
            Border border = new Border(_borders.Count, left, top, right, bottom);
            _borders.Add(border);
            return border;
        }

        /// <summary>
        /// Adds a string to the workbook and returns its shared index
        /// </summary>
        /// <param name="str">string to add</param>
        /// <returns>shared index of the new string</returns>
        public int AddString(string str)
        {
            // Duplicates reuse the first index; for example adding "a", "b", "a" returns 0, 1, 0.
            // A null string throws, because it can't be a dictionary key.
            if (_sharedStrings.ContainsKey(str)) return _sharedStrings[str];
            _sharedStrings[str] = _sharedStringsInOrder.Count;
            _sharedStringsInOrder.Add(str);
            // Position in _sharedStringsInOrder is the index that cells refer to. That is why
            // strings are only ever appended.
            return _sharedStringsInOrder.Count - 1;
        }

        /// <summary>
        /// The id passed in is the relationship id inside the owning sheet. The drawing's
        /// workbook-wide number is its list position, which names drawing{n}.xml; the first drawing
        /// is drawing0.xml.
        /// </summary>
        internal Drawing AddDrawing(int id)
        {
            Drawing d = new Drawing(id, _drawings.Count, this, Path.Combine(_directory, "xl", "drawings", string.Format("drawing{0}.xml", _drawings.Count)),
                Path.Combine(_directory, "xl", "drawings", "_rels", string.Format("drawing{0}.xml.rels", _drawings.Count)));
            _contentTable.StartXmlTagWithParameters("Override");
            _contentTable.AddXmlParameter("PartName", string.Format("/xl/drawings/drawing{0}.xml", _drawings.Count));
            _contentTable.AddXmlParameter("ContentType", "application/vnd.openxmlformats-officedocument.drawing+xml");
            _contentTable.FinishStartXmlTagClosed();
            _drawings.Add(d);
            return d;
        }

        internal string AddImage(string filename)
        {
            // Media files are numbered across the whole workbook, so pictures from different
            // sheets never collide. File.Copy throws if the source is missing.
            File.Copy(filename, Path.Combine(_directory, "xl", "media", string.Format("image{0}{1}", _mediaId, Path.GetExtension(filename))));
            string relativename = string.Format("../media/image{0}{1}", _mediaId, Path.GetExtension(filename));
            _mediaId++;
            return relativename;
        }

        /// <summary>
        /// Generates a new worksheet
        /// </summary>
        /// <param name="name">Name is used for the worksheet shown in the tab, keep it short</param>
        /// <returns>The worksheet</returns>
        public Worksheet AddWorksheet(string name)
        {
            // The sheet id is used in four places: the file name, the content-type override,
            // sheetId, and rId. They all have to agree, so the increment comes only after all four
            // are written.
            Worksheet sheet = new Worksheet(_sheetId, name,
                Path.Combine(_directory, "xl", "worksheets", string.Format("sheet{0}.xml", _sheetId)),
                Path.Combine(_directory, "xl", "worksheets", "_rels", string.Format("sheet{0}.xml.rels", _sheetId)), this);

            _contentTable.StartXmlTagWithParameters("Override");
            _contentTable.AddXmlParameter("PartName", string.Format("/xl/worksheets/sheet{0}.xml", sheet.Identifier));
            _contentTable.AddXmlParameter("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
            _contentTable.FinishStartXmlTagClosed();

            _workbook.StartXmlTagWithParameters("sheet");
            // Sheet names are not checked for length, invalid characters or duplicates. Only the
            // XML encoding in AddXmlParameter is applied.
            _workbook.AddXmlParameter("name", name);
            _workbook.AddXmlParameter("sheetId", _sheetId.ToString());
            _workbook.AddXmlParameter("r:id", string.Format("rId{0}", _sheetId));
            _workbook.FinishStartXmlTagClosed();

            _workbook_rels.StartXmlTagWithParameters("Relationship");
            _workbook_rels.AddXmlParameter("Id", string.Format("rId{0}", _sheetId));
            _workbook_rels.AddXmlParameter("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet");
            _workbook_rels.AddXmlParameter("Target", string.Format("worksheets/sheet{0}.xml", _sheetId));
            _workbook_rels.FinishStartXmlTagClosed();

            _sheetId++;
            return sheet;
        }

        /// <summary>
        /// Tails must be written before the writers close, or the XML parts stay unterminated. Only
        /// after that can the archive pick up complete files.
        /// </summary>
        private void Close()
        {
            // _rels gets no tail written here, unlike the other three writers.
            _contentTable.Write(Properties.Resources.contentTableTail);
            _workbook.Write(Properties.Resources.workbookTail);
            _workbook_rels.Write(Properties.Resources.workbookRelsTail);
            _contentTable.Close();
            _rels.Close();
            _workbook.Close();
            _workbook_rels.Close();

            using (StreamWriter sw = new StreamWriter(Path.Combine(_directory, "xl", "styles.xml")))
            {
                sw.Write(Properties.Resources.styleHead);

                // Each count attribute is the list size. It matches the elements written, since
                // every entry is pushed in list order.
                sw.StartXmlTagWithParameters("fonts");
                sw.AddXmlParameter("count", _fonts.Count.ToString());
                sw.AddXmlParameter("x14ac:knownFonts", "1");
                sw.FinishStartXmlTagOpen();

                foreach (Font f in _fonts)
                {
                    f.PushXml(sw);
                }
                sw.CloseXmlTag("fonts");

                sw.StartXmlTagWithParameters("fills");
                sw.AddXmlParameter("count", _fills.Count.ToString());
                sw.FinishStartXmlTagOpen();

                foreach (Fill f in _fills)
                {
                    f.PushXml(sw);
                }
                sw.CloseXmlTag("fills");

                sw.StartXmlTagWithParameters("borders");
                sw.AddXmlParameter("count", _borders.Count.ToString());
                sw.FinishStartXmlTagOpen();

                foreach (Border b in _borders)
                {
                    b.PushXml(sw);
                }
                sw.CloseXmlTag("borders");

                // This fixed block sits between borders and cellXfs because styles.xml requires
                // that element order.
                sw.Write(Properties.Resources.styleBorder);

                sw.StartXmlTagWithParameters("cellXfs");
                sw.AddXmlParameter("count", _styles.Count.ToString());
                sw.FinishStartXmlTagOpen();

                foreach (Style s in _styles)
                {
                    s.PushXml(sw);
                }
                sw.CloseXmlTag("cellXfs");

                sw.Write(Properties.Resources.styleTail);
            }

            using (StreamWriter sw = new StreamWriter(Path.Combine(_directory, "xl", "sharedStrings.xml")))
            {
                sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");

                sw.StartXmlTagWithParameters("sst");
                sw.AddXmlParameter("xmlns", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                // Because duplicates are stored once, both count and uniqueCount use the number of
                // distinct strings.
                sw.AddXmlParameter("count", _sharedStrings.Count.ToString());
                sw.AddXmlParameter("uniqueCount", _sharedStrings.Count.ToString());
                sw.FinishStartXmlTagOpen();

                foreach (string s in _sharedStringsInOrder)
                {
                    // Strings are entity-encoded so that characters such as < and & don't break
                    // the XML.
                    sw.Write("<si><t>{0}</t></si>", System.Web.HttpUtility.HtmlEncode(s));
                }

                sw.CloseXmlTag("sst");
            }

            // Create archive
            using (Ionic.Zip.ZipFile file = new Ionic.Zip.ZipFile())
            {
                // Worksheets must already be disposed at this point. Otherwise their files are
                // incomplete when the folder is zipped.
                file.AddDirectory(_directory, "");
                file.Save(_targetFile);
            }
        }

        /// <summary>
        /// Finishes the package and writes the archive to the target file
        /// </summary>
        public void Dispose()
        {
            // Close already closed these writers. The Dispose calls after it come second and only
            // repeat the release.
            Close();
            _contentTable.Dispose();
            _rels.Dispose();
            _workbook.Dispose();
            _workbook_rels.Dispose();
        }
    }
}
