using System;
using System.Globalization;
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    /// <summary>
    /// Represents a single cell
    /// </summary>
    public class Cell : IComparable<Cell>
    {
        private const string _az = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Gets the column index
        /// </summary>
        public int Column
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the row
        /// </summary>
        public Row Row
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the content of the cell
        /// </summary>
        public string Content
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the cell
        /// </summary>
        public CellType CellType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the style of the cell
        /// </summary>
		public Style Style
        {
            get;
            set;
        }

        internal Cell(int col, Row row)
        {
            // Every cell starts with the workbook's normal style. PushXml leaves out the s
            // attribute while the cell still refers to that exact object.
            Style = row.Worksheet.Workbook.NormalStyle;
            Column = col;
            Row = row;
            CellType = CellType.Empty;
        }

        /// <summary>
        /// Measures the text width with the cell's font renderer and reports it for the column. The
        /// renderer is created only on first use, so later Size or FontName changes are not
        /// measured.
        /// </summary>
        private void RegisterBestFit(string value)
        {
            Style.Font.InitRenderer(false);
            int width = System.Windows.Forms.TextRenderer.MeasureText(value,
                Style.Font.FontRenderer).Width;

            Row.Worksheet.BestFit(Column, width);
        }

        /// <summary>
        /// Sets value of the cell
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetValue(string value)
        {
            // Content holds the shared-string index returned by AddString, not the text itself.
            Content = Row.Worksheet.Workbook.AddString(value).ToString();
            CellType = CellType.String;

            RegisterBestFit(value);
        }


        /// <summary>
        /// Sets value of the cell
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetValue(double value)
        {
            // NaN and infinities have no numeric cell form, so they are stored as their invariant
            // text, such as "NaN" or "-Infinity", in a string cell.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                SetValue(value.ToString(CultureInfo.InvariantCulture));
                return;
            }

            // Invariant culture keeps the decimal separator '.', whatever the machine locale is.
            Content = value.ToString(CultureInfo.InvariantCulture);
            CellType = CellType.Number;

            RegisterBestFit(Content);
        }

        /// <summary>
        /// Sets value of the cell
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetValue(bool value)
        {
            Content = value ? "1" : "0";
            CellType = CellType.Boolean;

            // The width is measured on the displayed TRUE/FALSE, not on the stored 1/0.
            RegisterBestFit(value ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// Gets column chars out of column index
        /// </summary>
        /// <param name="colindex">Column index</param>
        /// <returns></returns>
        public static string ColumnChars(int colindex)
        {
            // Column indexes are 1-based: 1 gives "A", 26 gives "Z", 27 gives "AA" and 703 gives
            // "AAA". An index of 0 or less gives a negative a, and _az[a] then throws.
            colindex--;
            var a = colindex % _az.Length;
            // The quotient is decremented again in the recursive call. That is what makes the
            // letters run without a zero digit: 52 gives "AZ", 53 gives "BA".
            colindex = (colindex - a) / 26;

            if (colindex > 0)
                return ColumnChars(colindex) + _az[a];

            return _az[a].ToString();
        }

        internal void PushXml(StreamWriter sw)
        {
            sw.StartXmlTagWithParameters("c");

            sw.AddXmlParameter("r", ColumnChars(Column) + Row.RowIndex);
            if (Style != Row.Worksheet.Workbook.NormalStyle)
                sw.AddXmlParameter("s", Style.Identifier.ToString());

            // Number and empty cells get no t attribute. The absence means number.
            switch (CellType)
            {
                case CellType.String:
                    sw.AddXmlParameter("t", "s");
                    break;
                case CellType.Boolean:
                    sw.AddXmlParameter("t", "b");
                    break;
            }

            sw.FinishStartXmlTagOpen();

            // An empty cell is still written, without a v element, so that its style is kept.
            if (CellType != CellType.Empty)
            {
                sw.StartXmlTagOpen("v");
                sw.Write(Content);
                sw.CloseXmlTag("v");
            }

            sw.CloseXmlTag("c");
        }

        /// <summary>
        /// Orders by column only, for the sort in Row.PushXml. Two cells in the same column compare
        /// equal, and List.Sort does not keep their order.
        /// </summary>
        public int CompareTo(Cell other)
        {
            return Column.CompareTo(other.Column);
        }
    }
}
