/*
 * Draws a scrollable grid of strings from an ITimeTableSource onto a Graphics surface, with frozen
 * header rows and columns, and handles mouse and keyboard cell selection and copying. Paint
 * recomputes column widths through CalculateTotalSize when needed, stores the area and scroll
 * offset it used, and records each column's on-screen x range. GetCell and GetCellArea convert
 * between pixels and cells using those stored values, so they reflect the most recent Paint. The
 * mouse handlers and ProcessCmdKey move an anchor cell and an end cell, and Reselect turns the
 * pair into the Selection rectangle that Paint highlights.
 */
using SumoGUITools.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Font = System.Drawing.Font;
using Size = System.Drawing.Size;

namespace SumoGUITools.LightControls
{

    /// <summary>
    /// Only the shared DefaultStringFormat is disposed here. Fonts, brushes and the source belong
    /// to the caller.
    /// </summary>
    public class TimeTable : IDisposable
    {
        public ITimeTableSource Source
        {
            get { return _source; }
            // Clearing the column infos makes the next Paint see a count mismatch and re-measure
            // the columns for the new source.
            set { _source = value; _columnInfos.Clear(); }
        }
        /// <summary>
        /// The first FrozenRows rows stay at the top while scrolling vertically, and the first
        /// FrozenColumns columns stay at the left while scrolling horizontally.
        /// </summary>
        public int FrozenRows { get; set; } = 1;
        public int FrozenColumns { get; set; } = 1;
        public CellStyle HeaderStyle { get; set; }
        public CellStyle NormalStyle { get; set; }

        public Font Font { get; set; } = GUIUtility.DefaultFont;
        public int ItemHeight { get; set; } = 20;
        public float MinColumnSize { get; set; } = 100;
        /// <summary>
        /// Both default styles share this instance, so changing it changes the text layout of both.
        /// </summary>
        public StringFormat DefaultStringFormat = new StringFormat();
        /// <summary>
        /// Selection is in cell units: X is the column, Y is the row, and Right and Bottom are
        /// exclusive. (-1, -1, 0, 0) means nothing is selected.
        /// </summary>
        public Rectangle Selection = new Rectangle(-1, -1, 0, 0);

        /// <summary>
        /// One entry per source column. Widths come from CalculateTotalSize, and x positions come
        /// from the last Paint.
        /// </summary>
        private List<TimeTableColumnInfo> _columnInfos = new List<TimeTableColumnInfo>();
        private Vector2D _lastDrawnOffset = Vector2D.Null;
        private RectangleF _lastDrawnArea = RectangleF.Empty;
        private ITimeTableSource _source;
        /// <summary>
        /// _selStart is the anchor cell and _selEnd is the moving corner. Reselect builds Selection
        /// from the two.
        /// </summary>
        private Point _selStart = Point.Empty;
        private Point _selEnd = Point.Empty;
        private bool _isSelecting = false;

        /// <summary>
        /// Width is the sum of all column widths. Height is the row count times ItemHeight and
        /// includes frozen rows.
        /// </summary>
        public SizeF TotalSize
        {
            get;
            private set;
        }

        public bool StrechColumns { get; set; }
        /// <summary>
        /// One-shot flag. Paint re-measures the columns once and then clears it.
        /// </summary>
        public bool RefreshColumnSizes { get; set; }

        public TimeTable()
        {
            DefaultStringFormat.Alignment = StringAlignment.Center;
            DefaultStringFormat.LineAlignment = StringAlignment.Center;
            DefaultStringFormat.FormatFlags = DefaultStringFormat.FormatFlags | StringFormatFlags.NoWrap;
            this.HeaderStyle = new CellStyle(Color.FromArgb(240, 240, 255), Color.Black, Color.LightBlue, Color.Black, DefaultStringFormat);
            this.NormalStyle = new CellStyle(Color.White, Color.Black, Color.LightBlue, Color.Black, DefaultStringFormat);
        }

        /// <summary>
        /// Returns (column, row), with -1 for an axis that misses. Columns come from the x ranges
        /// recorded by Paint, so before the first Paint every column is -1.
        /// </summary>
        public Point GetCell(float mx, float my)
        {
            if (Source == null || Source.ITTS_GetColumnCount() <= 0)
            {
                return new Point(-1, -1);
            }

            float x = mx;
            // Only y is made relative to the drawn area. mx is compared directly with the absolute
            // ColumnStart/ColumnEnd values.
            float y = my - _lastDrawnArea.Top;

            // calculates the y cell
            int cy;
            if (y < FrozenRows * ItemHeight) // frozen cell
            {
                // Frozen rows ignore the vertical scroll offset because Paint draws them pinned to
                // the top.
                cy = (int)(y / ItemHeight);
            }
            else
            {
                // Example with ItemHeight 20 and offset.Y -100: a relative y of 50 gives (50 +
                // 100) / 20 = row 7. The cast truncates before the integer division.
                cy = (int)(y - _lastDrawnOffset.Y) / ItemHeight;
            }
            if (cy < 0 || cy >= Source.ITTS_GetRowCount())
            {
                cy = -1;
            }

            // calculates the x-cell
            for (int i = 0; i < _columnInfos.Count; ++i)
            {
                // Both ends are inclusive, so a pixel on a shared border matches the left-hand
                // column first.
                if (_columnInfos[i].ColumnStart <= x && _columnInfos[i].ColumnEnd >= x)
                {
                    return new Point(i, cy);
                }
            }

            return new Point(-1, cy);
        }

        /// <summary>
        /// Inverse of GetCell. x must be a valid index into the column infos, otherwise the list
        /// indexer throws. The x position comes from the last Paint.
        /// </summary>
        public RectangleF GetCellArea(int x, int y)
        {
            float ry;
            if (y < FrozenRows)
            {
                // Example with Top 10 and ItemHeight 20: frozen row 0 gives ry 10. Scrolled row 5
                // with offset.Y -60 gives 100 - 60 + 10 = 50.
                ry = y * ItemHeight + _lastDrawnArea.Top;
            }
            else
            {
                ry = y * ItemHeight + _lastDrawnOffset.Y + _lastDrawnArea.Top;
            }
            return new RectangleF(_columnInfos[x].ColumnStart, ry, _columnInfos[x].ColumnSize, ItemHeight);
        }

        /// <summary>
        /// Rebuilds every column info. Each width is the larger of MinColumnSize and the measured
        /// width of the column's indicator string. Column x positions are left for Paint to set.
        /// </summary>
        public void CalculateTotalSize(Graphics gr, float areaWidth)
        {
            _columnInfos.Clear();
            float width = 0;
            if (Source == null)
            {
                TotalSize = new SizeF(0, 0);
                return;
            }
            int columns = Source.ITTS_GetColumnCount();
            for (int x = 0; x < columns; x++)
            {
                var column = Source.ITTS_GetColumn(x);
                TimeTableColumnInfo columnInfo = new TimeTableColumnInfo();
                columnInfo.ColumnSize = MinColumnSize;
                _columnInfos.Add(columnInfo);
                // The indicator string only sets the width. Cell contents are not measured.
                SizeF size = gr.MeasureString(column.ITTC_ColumnWidthIndicator(), Font);
                if (size.Width > columnInfo.ColumnSize)
                {
                    columnInfo.ColumnSize = size.Width;
                }
                width = width + columnInfo.ColumnSize;
            }

            if (StrechColumns)
            {
                // to keep the relative sizes of the columns
                float multiplyer = areaWidth / width;
                width = areaWidth;
                for (int x = 0; x < columns; x++)
                {
                    _columnInfos[x].ColumnSize *= multiplyer;
                }
            }

            TotalSize = new SizeF(width, Source.ITTS_GetRowCount() * ItemHeight);
        }

        /// <summary>
        /// Draws in layers so later layers cover earlier ones. The order is: scrolled cells, then
        /// frozen rows (horizontal scroll only), then frozen columns (vertical scroll only), then
        /// the corner (no scroll), then the border lines.
        /// </summary>
        public void Paint(Graphics gr, Vector2D offset, RectangleF area)
        {
            if (Source == null)
            {
                return;
            }
            // Re-measure when the source's column count differs from the stored infos or a refresh
            // was requested.
            if (_columnInfos.Count != Source.ITTS_GetColumnCount()
                || RefreshColumnSizes)
            {
                CalculateTotalSize(gr, area.Width);
            }
            else if (StrechColumns && _lastDrawnArea.Width != area.Width)
            {
                CalculateTotalSize(gr, area.Width);
            }


            // GetCell and GetCellArea read these values, so hit-testing matches what was just
            // drawn.
            _lastDrawnArea = area;
            _lastDrawnOffset = offset;
            RefreshColumnSizes = false;

            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            using (Pen p = new Pen(Color.Black))
            {
                using (SolidBrush brush = new SolidBrush(Color.Black))
                {
                    // text of non-frozen cells
                    float totalFrozedRowWidth = 0;
                    for (int i = 0; i < FrozenColumns && i < _columnInfos.Count; ++i)
                    {
                        totalFrozedRowWidth += _columnInfos[i].ColumnSize;
                    }
                    int columnCount = Source.ITTS_GetColumnCount();
                    float frozenRowEnd = FrozenRows * ItemHeight;

                    float nx = area.Left + offset.X + totalFrozedRowWidth;
                    float px = nx;
                    for (int x = FrozenColumns; x < columnCount; x++)
                    {
                        // nx still holds the previous column's right edge here, so a column that
                        // is only partly visible is still drawn.
                        if (nx > area.Right)
                        {
                            break;
                        }

                        nx = px + _columnInfos[x].ColumnSize;
                        // Only columns reached before the loop stops get fresh x ranges. Columns
                        // further right keep the values from an earlier Paint.
                        _columnInfos[x].ColumnStart = px;
                        _columnInfos[x].ColumnEnd = nx;
                        // Columns that have scrolled entirely under the frozen columns are
                        // skipped. The frozen-column layer will cover that space.
                        if (nx > area.Left + totalFrozedRowWidth)
                        {
                            var column = Source.ITTS_GetColumn(x);
                            int rows = Source.ITTS_GetRowCount();
                            for (int y = FrozenRows; y < rows; y++)
                            {
                                float ny = area.Top + y * ItemHeight + offset.Y;
                                if (ny > area.Bottom)
                                {
                                    break;
                                }
                                // Rows whose bottom edge is at or above frozenRowEnd are skipped.
                                // Partly hidden rows are drawn and then covered by the frozen-row
                                // layer.
                                if (ny + ItemHeight > frozenRowEnd)
                                {
                                    RectangleF rec = new RectangleF(px, ny, nx - px, ItemHeight);
                                    CellStyle style = column.ITTC_GetStyle(this, y);
                                    // Rectangle.Contains uses exclusive Right and Bottom, matching
                                    // the selection's cell units.
                                    bool isSelected = Selection.Contains(x, y);
                                    brush.Color = isSelected ? style.SelectionBackground : style.NormalBackground;
                                    gr.FillRectangle(brush, rec);
                                    brush.Color = isSelected ? style.SelectionForeground : style.NormalForeground;
                                    gr.DrawStringSafe(column.ITTC_GetString(y), Font, brush, rec, style.CellFormat);
                                }
                            }
                        }
                        px = nx;
                    }

                    // column lines for non frozen columns

                    nx = area.Left + offset.X + totalFrozedRowWidth;
                    for (int x = FrozenColumns; x < columnCount; ++x)
                    {
                        nx += _columnInfos[x].ColumnSize;
                        if (nx > area.Right)
                        {
                            break;
                        }
                        // Each vertical line sits at a column's right edge. It starts below the
                        // frozen rows and is clamped to the area and to the table's scrolled
                        // bottom.
                        gr.DrawLine(p, nx, Math.Max(area.Top, area.Top + offset.Y + frozenRowEnd), nx, Math.Min(area.Bottom, area.Top + offset.Y + TotalSize.Height));
                    }
                    // row lines
                    for (int y = FrozenRows; y < Source.ITTS_GetRowCount(); ++y)
                    {
                        // Each line marks a row's bottom edge, which is why one ItemHeight is
                        // added.
                        float ny = area.Top + y * ItemHeight + offset.Y + ItemHeight;
                        if (ny > area.Bottom)
                        {
                            break;
                        }
                        if (ny > frozenRowEnd)
                        {
                            gr.DrawLine(p, area.Left + offset.X + totalFrozedRowWidth, ny, area.Left + offset.X + TotalSize.Width, ny);
                        }
                    }
                    // ----------------
                    // frozen cells
                    // -------------------

                    // text of frozen rows
                    px = area.Left + offset.X + totalFrozedRowWidth;
                    for (int x = FrozenColumns; x < columnCount; x++)
                    {
                        if (px > area.Right)
                        {
                            break;
                        }
                        nx = px + _columnInfos[x].ColumnSize;
                        if (nx > area.Left + totalFrozedRowWidth)
                        {
                            var column = Source.ITTS_GetColumn(x);
                            for (int y = 0; y < Source.ITTS_GetRowCount() && y < FrozenRows; y++)
                            {
                                // No vertical offset is applied, which pins these rows to the top
                                // of the area.
                                float ny = area.Top + y * ItemHeight;
                                if (ny > area.Bottom)
                                {
                                    break;
                                }

                                RectangleF rec = new RectangleF(px, ny, nx - px, ItemHeight);
                                CellStyle style = column.ITTC_GetStyle(this, y);
                                bool isSelected = Selection.Contains(x, y);
                                brush.Color = isSelected ? style.SelectionBackground : style.NormalBackground;
                                gr.FillRectangle(brush, rec);
                                brush.Color = isSelected ? style.SelectionForeground : style.NormalForeground;
                                gr.DrawStringSafe(column.ITTC_GetString(y), Font, brush, rec, style.CellFormat);
                            }
                        }
                        px = nx;
                    }


                    // column lines for frozen rows
                    nx = area.Left + offset.X + totalFrozedRowWidth;
                    for (int x = FrozenColumns; x < columnCount; ++x)
                    {
                        nx += _columnInfos[x].ColumnSize;
                        if (nx > area.Right)
                        {
                            break;
                        }
                        // These short verticals cover only the frozen-row band, because the
                        // earlier column lines start below it.
                        gr.DrawLine(p, nx, area.Top, nx, area.Top + frozenRowEnd);
                    }


                    //frozen row lines
                    for (int y = 0; y < FrozenRows; ++y)
                    {
                        float ny = area.Top + y * ItemHeight + ItemHeight;
                        if (ny > area.Bottom)
                        {
                            break;
                        }
                        gr.DrawLine(p, area.Left + offset.X + totalFrozedRowWidth, ny, area.Left + offset.X + TotalSize.Width, ny);
                    }



                    // ------------------
                    // frozen explicitly
                    // ------------------------
                    // text of frozen columns
                    nx = px = area.Left;
                    int nfc = Math.Min(FrozenColumns, columnCount);
                    for (int x = 0; x < nfc; x++)
                    {
                        if (px > area.Right)
                        {
                            break;
                        }
                        nx = px + _columnInfos[x].ColumnSize;
                        // This overwrites the frozen columns' x ranges with their pinned
                        // positions, which GetCell then uses.
                        _columnInfos[x].ColumnStart = px;
                        _columnInfos[x].ColumnEnd = nx;
                        // Only columns whose right edge lies past x = 0 are drawn.
                        if (nx > 0)
                        {
                            //vertical lines
                            gr.DrawLine(p, nx, Math.Max(area.Top, area.Top + offset.Y + frozenRowEnd), nx, Math.Min(area.Bottom, area.Top + offset.Y + TotalSize.Height));
                            // text
                            var column = Source.ITTS_GetColumn(x);
                            // rows
                            for (int y = FrozenRows; y < Source.ITTS_GetRowCount(); y++)
                            {
                                float ny = area.Top + y * ItemHeight + offset.Y;
                                if (ny > area.Bottom)
                                {
                                    break;
                                }
                                if (ny + ItemHeight > frozenRowEnd)
                                {
                                    RectangleF rec = new RectangleF(px, ny, nx - px, ItemHeight);
                                    CellStyle style = column.ITTC_GetStyle(this, y);
                                    bool isSelected = Selection.Contains(x, y);
                                    brush.Color = isSelected ? style.SelectionBackground : style.NormalBackground;
                                    gr.FillRectangle(brush, rec);
                                    brush.Color = isSelected ? style.SelectionForeground : style.NormalForeground;
                                    gr.DrawStringSafe(column.ITTC_GetString(y), Font, brush, rec, style.CellFormat);
                                }
                            }
                        }
                        px = nx;
                    }

                    //row lines
                    for (int y = FrozenRows; y < Source.ITTS_GetRowCount(); ++y)
                    {
                        float ny = area.Top + y * ItemHeight + offset.Y + ItemHeight;
                        if (ny > area.Bottom)
                        {
                            break;
                        }
                        if (ny > frozenRowEnd)
                        {
                            // These row lines span only the frozen-column width. The earlier row
                            // lines start to the right of it.
                            gr.DrawLine(p, area.Left, ny, area.Left + totalFrozedRowWidth, ny);
                        }
                    }
                    // ------------------
                    // frozen 
                    // ------------------
                    // text of frozen columns
                    nx = px = area.Left;
                    for (int x = 0; x < nfc; x++)
                    {
                        if (px > area.Right)
                        {
                            break;
                        }
                        nx = px + _columnInfos[x].ColumnSize;
                        if (nx > 0)
                        {
                            gr.DrawLine(p, nx, area.Top, nx, area.Top + frozenRowEnd);
                            var column = Source.ITTS_GetColumn(x);
                            for (int y = 0; y < Source.ITTS_GetRowCount() && y < FrozenRows; y++)
                            {
                                float ny = area.Top + y * ItemHeight;
                                if (ny > area.Bottom)
                                {
                                    break;
                                }
                                {
                                    RectangleF rec = new RectangleF(px, ny, nx - px, ItemHeight);
                                    CellStyle style = column.ITTC_GetStyle(this, y);
                                    bool isSelected = Selection.Contains(x, y);
                                    brush.Color = isSelected ? style.SelectionBackground : style.NormalBackground;
                                    gr.FillRectangle(brush, rec);
                                    brush.Color = isSelected ? style.SelectionForeground : style.NormalForeground;
                                    gr.DrawStringSafe(column.ITTC_GetString(y), Font, brush, rec, style.CellFormat);
                                }
                            }
                        }
                        px = nx;
                    }
                    //frozen row lines
                    for (int y = 0; y < FrozenRows; ++y)
                    {
                        float ny = area.Top + y * ItemHeight + ItemHeight;
                        if (ny > area.Bottom)
                        {
                            break;
                        }
                        // These lines close the corner's rows. The earlier frozen-row lines start
                        // where the frozen columns end.
                        gr.DrawLine(p, area.Left, ny, area.Left + totalFrozedRowWidth, ny);
                    }



                    // bounding lines 

                    gr.DrawLine(p, area.Left, area.Top, area.Left + TotalSize.Width + offset.X, area.Top);
                    gr.DrawLine(p, area.Left, area.Top, area.Left, Math.Min(area.Bottom, area.Top + TotalSize.Height + offset.Y));
                }
            }
        }

        /// <summary>
        /// Starts a new selection at the clicked cell. It returns true only when a cell was hit and
        /// Selection was replaced. A click outside the cells leaves the old Selection as it is.
        /// </summary>
        public bool OnMouseDown(MouseEventArgs e)
        {
            _selStart = GetCell(e.X, e.Y);
            if (_selStart.X == -1 || _selStart.Y == -1)
            {
                return false;
            }
            _isSelecting = true;
            _selEnd = _selStart;
            Selection = new Rectangle(_selStart.X, _selStart.Y, 1, 1);
            return true;
        }

        /// <summary>
        /// Normalises the anchor and end into a rectangle that includes both. Example: start (3,5)
        /// and end (1,2) give X 1, Y 2, width 3, height 4.
        /// </summary>
        private Rectangle Reselect()
        {
            return new Rectangle(
                Math.Min(_selEnd.X, _selStart.X), Math.Min(_selEnd.Y, _selStart.Y),
                Math.Abs(_selEnd.X - _selStart.X) + 1, Math.Abs(_selEnd.Y - _selStart.Y) + 1);
        }
        /// <summary>
        /// Returns true only while a drag is active and the rectangle actually changed.
        /// </summary>
        public bool OnMouseMove(MouseEventArgs e)
        {

            if (_isSelecting == false)
            {
                return false;
            }
            // Moving outside the cells keeps the last valid selection and the last valid _selEnd.
            Point cell = GetCell(e.X, e.Y);

            if (cell.X == -1 || cell.Y == -1)
            {
                return false;
            }
            _selEnd = cell;
            Rectangle newSelection = Reselect();
            if (newSelection == Selection)
            {
                return false;
            }
            Selection = newSelection;
            return true;
        }
        /// <summary>
        /// Always returns false. A release over a cell updates _selEnd but not Selection, so a
        /// later arrow key extends from that cell.
        /// </summary>
        public bool OnMouseUp(MouseEventArgs e)
        {
            Point cell = GetCell(e.X, e.Y);
            if (cell.X != -1 && cell.Y != -1)
            {
                _selEnd = cell;
            }
            _isSelecting = false;
            return false;
        }



        /// <summary>
        /// Checks for the cleared state (-1, -1, 0, 0) that Escape and the initial value use.
        /// </summary>
        public bool SomethingSelected()
        {
            return (Selection.Left > -1 && Selection.Top > -1 && Selection.Width > 0 && Selection.Height > 0);
        }
        /// <summary>
        /// Modifier state comes from Control.ModifierKeys, the live keyboard state, rather than
        /// from keyData. The key itself is read from the message's WParam.
        /// </summary>
        public bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // ctrl+c
            if (Control.ModifierKeys.HasFlag(Keys.Control))
            {
                // The virtual-key code for the C key equals the character 'C'.
                if ((char)(int)msg.WParam == 'C' && SomethingSelected())
                {
                    var toCopy = new StringBuilder();
                    // Bottom and Right are exclusive, so each selected row becomes one line. Cells
                    // are separated by tabs and each line ends with a newline.
                    for (int row = Selection.Top; row < Selection.Bottom; row++)
                    {
                        for (int col = Selection.Left; col < Selection.Right; col++)
                        {
                            toCopy.Append(Source.ITTS_GetColumn(col).ITTC_GetString(row));
                            if (col < Selection.Right - 1)
                            {
                                toCopy.Append('\t');
                            }
                            else
                            {
                                toCopy.Append(System.Environment.NewLine);
                            }
                        }
                    }
                    ClipboardWrapper.SetText(toCopy.ToString());
                    return true;
                }
                if ((char)(int)msg.WParam == 'A')
                {
                    // Selects every cell without moving _selStart or _selEnd. The next arrow key
                    // therefore rebuilds the selection from the earlier anchor.
                    Selection = new Rectangle(0, 0, Source.ITTS_GetColumnCount(), Source.ITTS_GetRowCount());
                    return true;
                }
            }

            // arrow keys
            if ((int)msg.WParam == (int)Keys.Left)
            {
                // The end cell moves one column and is clamped to 0. Without Shift the anchor
                // follows it, which leaves a single-cell selection.
                if (--_selEnd.X < 0)
                {
                    _selEnd.X = 0;
                }
                if (Control.ModifierKeys.HasFlag(Keys.Shift) == false)
                {
                    _selStart = _selEnd;
                }
                Selection = Reselect();
                return true;
            }
            if ((int)msg.WParam == (int)Keys.Right)
            {
                // Clamped to the last column. If the source has no columns, this clamp sets X to
                // -1.
                if (++_selEnd.X >= Source.ITTS_GetColumnCount())
                {
                    _selEnd.X = Source.ITTS_GetColumnCount() - 1;
                }
                if (Control.ModifierKeys.HasFlag(Keys.Shift) == false)
                {
                    _selStart = _selEnd;
                }
                Selection = Reselect();
                return true;
            }
            if ((int)msg.WParam == (int)Keys.Up)
            {
                if (--_selEnd.Y < 0)
                {
                    _selEnd.Y = 0;
                }
                if (Control.ModifierKeys.HasFlag(Keys.Shift) == false)
                {
                    _selStart = _selEnd;
                }
                Selection = Reselect();
                return true;
            }
            if ((int)msg.WParam == (int)Keys.Down)
            {
                // Clamped to the last row, mirroring the column clamp for the Right key.
                if (++_selEnd.Y >= Source.ITTS_GetRowCount())
                {
                    _selEnd.Y = Source.ITTS_GetRowCount() - 1;
                }
                if (Control.ModifierKeys.HasFlag(Keys.Shift) == false)
                {
                    _selStart = _selEnd;
                }
                Selection = Reselect();
                return true;
            }

            // other
            if ((int)msg.WParam == (int)Keys.Escape)
            {
                // Clears the highlight only. _selStart and _selEnd keep their cells, so the next
                // arrow key resumes from them.
                Selection = new Rectangle(-1, -1, 0, 0);
                return true;
            }
            return false;
        }



        /// <summary>
        /// The default styles hold a reference to this format, so cells drawn with them after
        /// disposal would use a disposed object.
        /// </summary>
        public void Dispose()
        {
            DefaultStringFormat.Dispose();
        }
    }

    /// <summary>
    /// ColumnSize is set by CalculateTotalSize. ColumnStart and ColumnEnd are absolute x
    /// coordinates written during Paint.
    /// </summary>
    internal class TimeTableColumnInfo
    {
        public float ColumnSize;
        public float ColumnStart;
        public float ColumnEnd;
    }



    /// <summary>
    /// Colours used by Paint for normal and selected cells, plus the text layout. The format is
    /// stored by reference, not copied.
    /// </summary>
    public class CellStyle
    {
        public Color NormalBackground;
        public Color NormalForeground;
        public Color SelectionBackground;
        public Color SelectionForeground;

        public StringFormat CellFormat;


        public CellStyle(Color normalbkg, Color normalfor, Color selbkg, Color selfor, StringFormat format)
        {
            NormalBackground = normalbkg;
            NormalForeground = normalfor;
            SelectionBackground = selbkg;
            SelectionForeground = selfor;
            CellFormat = format;
        }
    }
}
