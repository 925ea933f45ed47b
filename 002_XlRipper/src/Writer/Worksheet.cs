using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    /// <summary>
    /// Holds rows in memory and writes cols, sheetData and the drawing link only in Dispose. It has
    /// to be disposed before its workbook.
    /// </summary>
    public class Worksheet : IDisposable
    {
        /// <summary>
        /// Special case for SetColumnWidth to indicate that we want the width based on expected text size.
        /// </summary>
        public const double ColumnSize_BestFit = -1.0;

        StreamWriter _sheet;
        StreamWriter _rels;
        int _internalRelId = 1;
        // columns and rows are one based
        int _lastRowIndex;
        /// <summary>
        /// Rows are written in the order they were added. With the positive skip values AddRow
        /// expects, that order is ascending by row index.
        /// </summary>
        List<Row> _rows = new List<Row>();

        // keeps track of the custom column sizes (pair of index and width)
        Dictionary<int, double> _columnSizes = new Dictionary<int, double>();

        // keeps track of the column wdiths that we estimated are the best fit
        Dictionary<int, int> _columnBestFit = new Dictionary<int, int>();

        Drawing _drawing;

        /// <summary>
        /// Worksheet identifier
        /// </summary>
        public int Identifier { get; private set; }

        /// <summary>
        /// Worksheet name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The workbook the worksheet is attached to
        /// </summary>
        public Workbook Workbook { get; private set; }

        /// <summary>
        /// Creates a new worksheet
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">Name</param>
        /// <param name="fileName">File name of worksheet</param>
        /// <param name="relsFile">Filename of worksheet relationship file</param>
        /// <param name="wb">Owning workbook</param>
        internal Worksheet(int id, string name, string fileName, string relsFile, Workbook wb)
        {
            Identifier = id;
            Name = name;
            Workbook = wb;
            _sheet = new StreamWriter(fileName);
            _sheet.Write(Properties.Resources.sheetHead);
            _rels = new StreamWriter(relsFile);
            // This writer starts with drawingRelsHead even though it holds sheet relationships.
            // Presumably that resource is the generic relationships root.
            _rels.Write(Properties.Resources.drawingRelsHead);
        }

        /// <summary>
        /// Is used to add a new row with the starting column equal to start.
        /// </summary>
        /// <param name="skip">Specified how many rows to skip.</param>
        /// <param name="start">Specified which column to start this line (if equal there's no skip)</param>
        /// <returns>Returns a new row object.</returns>
        public Row AddRow(int skip = 1, int start = 1)
        {
            // Row numbers are 1-based and start from 0 plus skip. For example, AddRow() twice
            // gives rows 1 and 2, and then AddRow(3) gives row 5.
            _lastRowIndex += skip;
            Row row = new Row(_lastRowIndex, this);
            row.NextCell = start;
            _rows.Add(row);
            return row;
        }

        /// <summary>
        /// Adds a picture to the worksheet
        /// </summary>
        /// <param name="fileName">Filename of the picture.</param>
        /// <param name="name">Name used for internals and naming the picture.</param>
        /// <param name="startcol">Start column of the picture (column, zero based).</param>
        /// <param name="startrow">Start row of the picture (rows, zero based).</param>
        /// <param name="width">Width of the picture.</param>
        /// <param name="height">Height of the picture.</param>
        public void AddPicture(string fileName, string name, int startcol, int startrow, int width, int height)
        {
            // A sheet gets at most one drawing part, created on its first picture and linked by
            // one relationship. Later pictures are added to that same drawing.
            if (_drawing == null)
            {
                _drawing = Workbook.AddDrawing(_internalRelId);
                _rels.StartXmlTagWithParameters("Relationship");
                _rels.AddXmlParameter("Id", string.Format("rId{0}", _internalRelId));
                _rels.AddXmlParameter("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing");
                _rels.AddXmlParameter("Target", string.Format("../drawings/drawing{0}.xml", _drawing.WbIdentifier));
                _rels.FinishStartXmlTagClosed();
                _internalRelId++;
            }
            _drawing.AddPicture(fileName, name, startcol, startrow, width, height);
        }

        /// <summary>
        /// Sets the width attribute on the given column.
        /// If you pass ColumnSize_BestFit as the width, we will compute an estimated width based on observed data,
        /// which shouldn't be used in conjunction with autofilter.
        /// </summary>
        /// <param name="index">Column index. Note the index is 1-based.</param>
        /// <param name="value">Width; if the value is zero or less, the attribute is not written.</param>
        public void SetColumnWidth(int index, double value)
        {
            // Setting the same column again replaces its previous width.
            _columnSizes[index] = value;
        }

        /// <summary>
        /// Does a best-fit test on the given column, by estimating the number of characters in the data.
        /// </summary>
        /// <param name="colix">Column index. Note the index is 1-based.</param>
        /// <param name="size">New size; we will check to see if this is the biggest size we've seen for this column.</param>
        internal void BestFit(int colix, int size)
        {
            // Keeps only the largest size reported per column. Sizes of zero or less are never
            // stored.
            var currentBestFit = 0;
            if (_columnBestFit.ContainsKey(colix))
            {
                currentBestFit = _columnBestFit[colix];
            }
            if (size > currentBestFit)
            {
                _columnBestFit[colix] = size;
            }
        }

        /// <summary>
        /// Finishes the worksheet by writing closing tags to the document.
        /// </summary>
        public void Dispose()
        {
            // cols has to come before sheetData in the worksheet XML, so widths are written first.
            if (_columnSizes.Count > 0)
            {
                _sheet.StartXmlTagOpen("cols");

                foreach (KeyValuePair<int, double> size in new SortedDictionary<int, double>(_columnSizes))
                {
                    var finalWidth = -1.0;
                    // A best-fit column with no observed data gets finalWidth -1, and no col
                    // element is written for it. For example, a longest size of 50 gives width 7.
                    if (size.Value == Worksheet.ColumnSize_BestFit)
                    {
                        if (_columnBestFit.ContainsKey(size.Key))
                        {
                            // Width is approximately the longest text * 0.14
                            finalWidth = 0.14 * _columnBestFit[size.Key];
                        }
                    }
                    else
                    {
                        finalWidth = size.Value;
                    }

                    if (finalWidth > 0)
                    {
                        _sheet.StartXmlTagWithParameters("col");
                        _sheet.AddXmlParameter("min", size.Key.ToString());
                        _sheet.AddXmlParameter("max", size.Key.ToString());
                        // The invariant culture keeps the decimal point as "." whatever the
                        // machine's locale.
                        _sheet.AddXmlParameter("width", finalWidth.ToString(CultureInfo.InvariantCulture));

                        // bestFit is added whenever data was observed, even when an explicit width
                        // was set.
                        if (_columnBestFit.ContainsKey(size.Key))
                        {
                            // (1) means this is a best-fit
                            _sheet.AddXmlParameter("bestFit", "1");
                        }

                        _sheet.AddXmlParameter("customWidth", "1");
                        _sheet.FinishStartXmlTagClosed();
                    }
                }

                _sheet.CloseXmlTag("cols");
            }

            _sheet.StartXmlTagOpen("sheetData");
            foreach (Row row in _rows)
            {
                row.PushXml(_sheet);
            }
            _sheet.CloseXmlTag("sheetData");
            _sheet.Write(Properties.Resources.sheetMargin);

            if (_drawing != null)
            {
                _sheet.StartXmlTagWithParameters("drawing");
                // This must match the rId written to _rels in AddPicture, which is the drawing's
                // Identifier.
                _sheet.AddXmlParameter("r:id", string.Format("rId{0}", _drawing.Identifier));
                _sheet.FinishStartXmlTagClosed();
            }

            _sheet.Write(Properties.Resources.sheetTail);
            _sheet.Close();
            _sheet.Dispose();
            _rels.Write(Properties.Resources.drawingRelsTail);
            _rels.Close();
            _rels.Dispose();
            if (_drawing != null)
            {
                _drawing.Dispose();
            }
        }
    }
}
