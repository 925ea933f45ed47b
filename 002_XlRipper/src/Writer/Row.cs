/*
 * Represents one worksheet row: it creates cells, tracks the lowest and highest column index among
 * them, and writes them as a "row" element. Every AddCell overload goes through AddCell(int),
 * which updates those bounds and NextCell. The valued overloads then set the style and call
 * SetValue, which stores the content and reports its width for best fit. PushXml sorts the Cells
 * list in place by column before writing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    public class Row
    {
        /// <summary>
        /// These are the column bounds of the added cells, used for the spans attribute; they mean
        /// nothing until a cell exists.
        /// </summary>
        int minColumn = 0;
        int maxColumn = 0;

        public Worksheet Worksheet
        {
            get;
            private set;
        }

        public int RowIndex
        {
            get;
            private set;
        }

        public List<Cell> Cells
        {
            get;
            private set;
        } = new List<Cell>();

        public int NextCell { get; internal set; } = 1;

        internal Row(int index, Worksheet ws)
        {
            RowIndex = index;
            Worksheet = ws;
        }

        public Cell AddCell(int columnIndex)
        {
            // The Count == 0 test lets the first cell set both bounds, so the starting 0 never
            // acts as a minimum. For example, adding columns 5 and then 3 gives min 3 and max 5.
            if (Cells.Count == 0 || minColumn > columnIndex)
            {
                minColumn = columnIndex;
            }
            if (Cells.Count == 0 || maxColumn < columnIndex)
            {
                maxColumn = columnIndex;
            }

            Cell cell = new Cell(columnIndex, this);
            Cells.Add(cell);
            // NextCell follows the last added column, not the highest: after adding 5 and then 3
            // it is 4. Duplicate columns are not checked, and both cells are kept.
            NextCell = columnIndex + 1;
            return cell;
        }

        public Cell AddCell(int columnIndex, Style style, string content)
        {
            var res = AddCell(columnIndex);
            // The style is set before SetValue because best-fit measuring uses Style.Font.
            res.Style = style;
            res.SetValue(content);

            return res;
        }

        public Cell AddCell(int columnIndex, Style style, bool content)
        {
            var res = AddCell(columnIndex);
            res.Style = style;
            res.SetValue(content);

            return res;
        }

        public Cell AddCell(int columnIndex, Style style, double content)
        {
            var res = AddCell(columnIndex);
            res.Style = style;
            res.SetValue(content);

            return res;
        }

        public Cell AddCell(int columnIndex, Style style)
        {
            var res = AddCell(columnIndex);
            res.Style = style;
            return res;
        }

        internal void PushXml(StreamWriter sw)
        {
            if (Cells.Count == 0)
            {
                return;
            }

            sw.StartXmlTagWithParameters("row");

            sw.AddXmlParameter("r", RowIndex.ToString());
            // For example, cells in columns 3 and 5 give "3:5".
            sw.AddXmlParameter("spans", string.Format("{0}:{1}", minColumn, maxColumn));
            sw.AddXmlParameter("x14ac:dyDescent", "0.3");

            sw.FinishStartXmlTagOpen();

            // Sorting uses Cell.CompareTo, which compares by column. List.Sort is unstable, so
            // cells with equal columns keep no fixed order.
            Cells.Sort();
            foreach (var cell in Cells)
                cell.PushXml(sw);

            sw.CloseXmlTag("row");
        }
    }
}
