/*
 * Lays out and paints a grid of OutputRow values, with a fixed name column on the left, a fixed
 * unit column on the right and a horizontally scrollable band of ColumnDescriptor columns between
 * them. It also maps mouse points back to grid positions and returns cell text. CalculateSizes
 * must run before Paint, because it stores the name, unit and title sizes that Paint and HitTest
 * read. Paint then records each column's StartX/EndX, each row's StartY/EndY, the unit column
 * bounds and the vertical shift for the run name, and HitTest relies on these values. Selection,
 * HitTest and GetCellContent share one index scheme: -1 is the name column or header row, and
 * Columns.Count is the unit column.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Support.DataManipulation;
using System.Drawing.Text;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Tables.CustomCharts
{
    internal class TableChart
    {
        public List<OutputRow> DataSource { get; set; }
        public List<ColumnDescriptor> Columns { get; set; }
        public float ItemHeight { get; set; }
        /// <summary>
        /// Returns the override when it is positive; zero or a negative override falls back to the
        /// height last measured by CalculateSizes.
        /// </summary>
        public float TitleHeight
        {
            get
            {
                if (this.TitleHeightOverride > 0)
                    return this.TitleHeightOverride;
                else
                    return this.CalculatedTitleHeight;
            }
        }
        public float TitleHeightOverride { get; set; }
        public float CalculatedTitleHeight { get; private set; }
        public float MinContentWidth { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color HeaderColor { get; set; }

        private string _unit;
        private string _name;

        public float CalculatedNameWidth { get; private set; }
        public float NameWidthOverride { get; set; }
        /// <summary>
        /// Returns NameWidthOverride when it is positive, otherwise the width from CalculateSizes;
        /// UnitWidth below follows the same rule.
        /// </summary>
        public float NameWidth
        {
            get
            {
                if (NameWidthOverride > 0)
                    return NameWidthOverride;
                return this.CalculatedNameWidth;
            }
        }

        public float CalculatedUnitWidth { get; private set; }
        public float UnitWidthOverride { get; set; }
        public float UnitWidth
        {
            get
            {
                if (UnitWidthOverride > 0)
                    return UnitWidthOverride;
                return this.CalculatedUnitWidth;
            }
        }

        /// <summary>
        /// ContentWidth is the sum of all column widths, and the two Space values are the room left
        /// once the fixed columns and header are subtracted; all four are set by CalculateSizes.
        /// </summary>
        public float ContentWidth { get; private set; }
        public float ContentHeight { get; private set; }
        public float ContentHSpace { get; private set; }
        public float ContentVSpace { get; private set; }
        /// <summary>
        /// Set by Paint, not CalculateSizes, so HitTest only sees the unit column bounds once a
        /// paint has happened.
        /// </summary>
        public float UnitColumnXStart { get; private set; }
        public float UnitColumnXEnd { get; private set; }

        public Font Font { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }

        /// <summary>
        /// Rectangle in grid indices (X = column, Y = row), where -1 means the name column or
        /// header row and Columns.Count means the unit column; the default (-2,-2,0,0) matches no
        /// cell, so nothing is highlighted.
        /// </summary>
        public Rectangle Selection { get; set; }
        public Color SelectionColor { get; set; }
        /// <summary>
        /// Height taken by the run name at the top during the last Paint; HitTest subtracts it so
        /// mouse points line up with the translated drawing.
        /// </summary>
        private int _offsetY = 0;
        private SymbolDescriptor _namecol = SymbolDescriptor.Instance;
        private UnitDescriptor _unitcol = UnitDescriptor.Instance;
        /// <summary>
        /// Static, so every TableChart shares one brush and one pen; Paint sets their colors before
        /// each use rather than relying on earlier values.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(Color.White);
        private static Pen _pn = new Pen(Color.Black);

        public TableChart()
        {
            // Row height scales with the DPI ratio and is truncated to whole pixels, e.g. a ratio
            // of 1.5 gives 24.
            ItemHeight = (int)(16.0f * SumoSettings.GUISettings.DPIHandler.DPIRatio);
            MinContentWidth = 100;
            Width = 300;
            Height = 300;
            
            BackColor = Color.White;
            ForeColor = Color.Black;
            SelectionColor = SumoSettings.ButtonColors.Col_Hover;
            HeaderColor = Color.FromArgb(240, 240, 255);

            _unit = "Unit";
            _name = "Name";
            Font = SumoGUITools.GUIUtility.DefaultFont;
            Columns = new List<ColumnDescriptor>();
            DataSource = new List<OutputRow>();
            Selection = new Rectangle(-2, -2, 0, 0);
        }
     
        /// <summary>
        /// Measures the translated name and unit headers, the widest row name and the tallest
        /// wrapped column title, then fits the fixed columns into Width and stores the results in
        /// the Calculated properties.
        /// </summary>
        public void CalculateSizes(Graphics gr)
        {
            _name = LanguageSupport.Instance().Translate(SymbolDescriptor.Instance.Title);
            _unit = LanguageSupport.Instance().Translate(UnitDescriptor.Instance.Title);

            float nameWidth = gr.MeasureString(_name, Font).Width;
            float unitWidth = gr.MeasureString(_unit, Font).Width;
            // The widest unit the converter can produce sets a floor for the unit column, so any
            // unit shown in a row fits.
            float w = UnitConverter.MasterInstance.GetWidestUnit(Font);
            
            if (w > unitWidth)
                unitWidth = w;

            ContentHeight = DataSource.Count * this.ItemHeight;

            foreach (OutputRow orow in DataSource)
            {
                // Row names are truncated to whole pixels and padded by one; the widest one sets
                // the name column width.
                w = (int)gr.MeasureString(_namecol.GetStringValue(orow, null, UnitConverter.MasterInstance), Font).Width + 1;
                if (w > nameWidth)
                    nameWidth = w;
            }

            ContentWidth = 0;
            float th = 0;
            foreach (ColumnDescriptor cd in Columns)
            {
                ContentWidth += cd.ColumnWidth;
                // Each title is measured wrapped to its column width, so a long title counts as
                // several lines toward the header height.
                float wth = gr.MeasureString(cd.Title, Font, new SizeF(cd.ColumnWidth, 1000)).Height;
                if (wth > th)
                    th = wth;
            }

            // When the fixed columns plus MinContentWidth exceed Width, the shortfall is split
            // between name and unit in proportion to their widths. Example: Width 300,
            // MinContentWidth 100, name 150, unit 100 gives w = -50, so name loses 30 and unit
            // loses 20, leaving 120 + 80 and exactly 100 for content.
            if (nameWidth + unitWidth + MinContentWidth > this.Width)
            {
                w = (this.Width - MinContentWidth) - nameWidth - unitWidth;
                float totalWidth = nameWidth + unitWidth;
                nameWidth += w * (nameWidth / totalWidth);
                unitWidth += w * (unitWidth / totalWidth);
                // Clamped at zero for when Width is smaller than MinContentWidth and the
                // proportional cut would go negative.
                if (nameWidth <= 0)
                    nameWidth = 0;
                if (unitWidth <= 0)
                    unitWidth = 0;
            }

            this.CalculatedNameWidth = (float)nameWidth;
            this.CalculatedUnitWidth = (float)unitWidth;

            this.ContentHSpace = this.Width - this.NameWidth - this.UnitWidth;
            this.ContentVSpace = this.Height - this.TitleHeight;

            //Title height in portions of the items
            this.CalculatedTitleHeight = (int)(th / ItemHeight) + 1;
            // Rounds the title height to whole row heights and adds one, e.g. 20 px of text with
            // ItemHeight 16 gives (int)1.25 + 1 = 2 rows, that is 32 px.
            this.CalculatedTitleHeight *= ItemHeight;
        }

        /// <summary>
        /// Draws in layers: data cells, then the header band over them, the column lines, then the
        /// name and unit columns painted over any content scrolled beneath them, and finally the
        /// corner headers and the border. Each later layer hides what earlier ones drew in its
        /// area, so this order must be kept.
        /// </summary>
        public void Paint(Graphics gr)
        {
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            //run Name, if necessary
            if (GSE.Engine.CurrentMeta != null && GSE.Simulate.Runs.Count > 1)
            {
                SizeF sf = gr.MeasureString(GSE.Engine.CurrentMeta.HorizontalName, this.Font);
                gr.DrawString(GSE.Engine.CurrentMeta.HorizontalName, this.Font, _br, 5, 0);
                _offsetY = (int)(sf.Height + 10);
            }
            else
            {
                _offsetY = 0;
            }
            // The translation stays on gr for the rest of this method, so all following
            // coordinates are relative to the top of the table.
            gr.TranslateTransform(0, _offsetY);

            //Start x of content frame
            float hstart = this.NameWidth - this.HorizontalOffset;

            //Start y of the upper corner of the content
            float vstart = this.TitleHeight - this.VerticalOffset;

            _br.Color = BackColor;
            _pn.Color = ForeColor;

            //First: Fill the frame with back color
            gr.FillRectangle(_br, 0, 0, this.Width, this.Height);

            //Find a suitable starting point for drawing contents
            float hcoord = hstart;
            float vcoord = vstart;
            int horindex = 0;
            int verindex = 0;
            
            //set some variables with locational values
            float colmax = 0;
            float rowmax = 0;
            float bottommax = 0;
            float contentmax = 0;

            _br.Color = ForeColor;
            StringFormat lf = new StringFormat();
            lf.Alignment = StringAlignment.Center;
            lf.LineAlignment = StringAlignment.Center;
            colmax = this.NameWidth;

            hcoord = hstart;
            int totHorCount = 0;
            // Every column gets its index and scrolled X range, including columns outside the
            // visible area, so other code can use them without checking visibility.
            foreach (ColumnDescriptor ocd in Columns)
            {
                ocd.ColumnIndex = totHorCount++;
                ocd.StartX = hcoord;
                ocd.EndX = (hcoord + ocd.ColumnWidth);
                hcoord += ocd.ColumnWidth;
            }

            // colmax is where the last column ends, clamped so the unit column stays inside Width.
            // E.g. Width 300, UnitWidth 80 and columns ending at 400 give colmax 220 and a unit
            // column from 220 to 300.
            colmax = hcoord;
            if (colmax > Width - this.UnitWidth)
                colmax = Width - this.UnitWidth;

            rowmax = colmax + this.UnitWidth;
            UnitColumnXStart = colmax;
            UnitColumnXEnd = rowmax;

            vcoord = vstart;
            foreach (OutputRow oor in DataSource)
            {
                oor.StartY = vcoord;
                oor.EndY = (vcoord + ItemHeight);
                vcoord += ItemHeight;
            }

            contentmax = vcoord;
            // The border is drawn down to the end of the rows or the chart height, whichever is
            // smaller.
            bottommax = (float)Math.Min(contentmax, Height);


            //Draw content
            horindex = 0;
            verindex = 0;
            vcoord = vstart;
            hcoord = hstart;
            lf.FormatFlags |= StringFormatFlags.NoWrap;
            foreach (OutputRow oor in DataSource)
            {
                // Rows whose top lies below the chart end the loop, and rows starting above the
                // top edge are skipped while their index still advances, so verindex always
                // matches the row's position in DataSource.
                if (vcoord > this.Height)
                    break;
                if (vcoord < 0)
                {
                    verindex++;
                    vcoord += ItemHeight;
                }
                else
                {
                    hcoord = hstart;
                    horindex = 0;
                    foreach (ColumnDescriptor ocd in this.Columns)
                    {
                        if (hcoord > this.Width)
                            break;
                        // A column is skipped only when it lies wholly left of the edge; partly
                        // visible columns are drawn and later covered by the name column.
                        if (hcoord + ocd.ColumnWidth < 0)
                        {
                            horindex++;
                            hcoord += ocd.ColumnWidth;
                        }
                        else
                        {
                            _br.Color = this.ForeColor;
                            RectangleF rf = new RectangleF(
                                hcoord, vcoord, ocd.ColumnWidth, ItemHeight);
                            // A selected cell gets the selection fill in place of its own
                            // coloring.
                            if (Selection.Left <= horindex &&
                                Selection.Right > horindex &&
                                Selection.Top <= verindex &&
                                Selection.Bottom > verindex)
                            {
                                _br.Color = SelectionColor;
                                gr.FillRectangle(_br, rf);
                                _br.Color = ForeColor;
                            }
                            else if (oor.Coloring != null && oor.Cells.ContainsKey(ocd) && !oor.Cells[ocd].IsError())
                            {
                                _br.Color = ocd.GetColor(oor);
                                gr.FillRectangle(_br, rf);
                                _br.Color = ForeColor;
                            }
                            // A row with no cell for this column shows this placeholder text.
                            string textToDraw = "BUG";
                            if (oor.Cells.ContainsKey(ocd))
                            {
                                if (oor.Cells[ocd].IsError())
                                {
                                    // Error cells draw their text in red; the brush goes back to
                                    // ForeColor at the start of the next cell.
                                    _br.Color = Color.Red;
                                }
                                textToDraw = ocd.GetStringValue(oor, oor.Formatter, UnitConverter.MasterInstance);
                            }

                            gr.DrawString(textToDraw, this.Font, _br, rf, lf);
                            hcoord += ocd.ColumnWidth;
                            horindex++;
                        }
                    }
                    vcoord += ItemHeight;
                    verindex++;
                }
            }

            //Headers inside table
            _br.Color = HeaderColor;
            // Fills the header band over any rows that scrolled up beneath it; header cells then
            // use row index -1 for the selection test.
            gr.FillRectangle(_br, 0, 0, rowmax, this.TitleHeight);
            _br.Color = ForeColor;

            hcoord = hstart;
            horindex = 0;
            verindex = -1;
            // Header titles may wrap onto several lines, unlike cell text, which was drawn with
            // NoWrap.
            lf.FormatFlags &= ~StringFormatFlags.NoWrap;
            foreach (ColumnDescriptor ocd in Columns)
            {
                if (hcoord > Width)
                    break;

                if (hcoord + ocd.ColumnWidth < 0)
                {
                    hcoord += ocd.ColumnWidth;
                    horindex++;
                    continue;
                }

                RectangleF rf = new RectangleF(hcoord, 0, ocd.ColumnWidth, TitleHeight);
                if (Selection.Left <= horindex &&
                    Selection.Right > horindex &&
                    Selection.Top <= verindex &&
                    Selection.Bottom > verindex)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rf);
                    _br.Color = ForeColor;
                }

                lf.Alignment = StringAlignment.Center;
                gr.DrawString(ocd.Title, Font, _br, rf, lf);
                hcoord += ocd.ColumnWidth;
                horindex++;
            }

            //Lines
            hcoord = hstart;
            foreach (ColumnDescriptor ocd in Columns)
            {
                if (hcoord > Width)
                    break;
                if (hcoord + ocd.ColumnWidth < 0)
                {
                    hcoord += ocd.ColumnWidth;
                    continue;
                }
                // Vertical lines are drawn only strictly between the name column and colmax, so
                // none cross the fixed columns; the line at NameWidth itself is drawn later.
                if (hcoord > NameWidth && hcoord < colmax)
                {
                    gr.DrawLine(_pn, hcoord, 0, hcoord, contentmax);
                }
                hcoord += ocd.ColumnWidth;
            }

            //Row headers
            _br.Color = BackColor;
            // Masks the name and unit columns so that scrolled content beneath them is hidden
            // before row headers are drawn.
            gr.FillRectangle(_br, 0, 0, NameWidth, Height);
            gr.FillRectangle(_br, colmax, 0, UnitWidth, Height);

            vcoord = vstart;
            _br.Color = ForeColor;
            horindex = -1;
            verindex = 0;
            lf.FormatFlags |= StringFormatFlags.NoWrap;
            foreach (OutputRow oor in DataSource)
            {
                if (vcoord > this.Height)
                    break;
                if (vcoord < 0)
                {
                    vcoord += this.ItemHeight;
                    verindex++;
                    continue;
                }
                
                //text
                RectangleF rf = new RectangleF(0, vcoord, NameWidth, ItemHeight);
                // Name cells use column index -1 and unit cells Columns.Count, the same indices
                // HitTest returns for those columns.
                horindex = -1;
                if (Selection.Left <= horindex &&
                    Selection.Right > horindex &&
                    Selection.Top <= verindex &&
                    Selection.Bottom > verindex)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rf);
                    _br.Color = ForeColor;
                }
                lf.Alignment = StringAlignment.Near;
                gr.DrawString(_namecol.GetStringValue(oor, null, UnitConverter.MasterInstance), Font, _br, rf, lf);
                rf = new RectangleF(colmax, vcoord, UnitWidth, ItemHeight);
                horindex = Columns.Count;
                if (Selection.Left <= horindex &&
                    Selection.Right > horindex &&
                    Selection.Top <= verindex &&
                    Selection.Bottom > verindex)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rf);
                    _br.Color = ForeColor;
                }
                lf.Alignment = StringAlignment.Center;
                gr.DrawString(_unitcol.GetStringValue(oor, null, UnitConverter.MasterInstance), Font, _br, rf, lf);

                //Line
                if (vcoord > this.TitleHeight)
                {
                    gr.DrawLine(_pn, 0, vcoord, rowmax, vcoord);
                }
                vcoord += ItemHeight;
                verindex++;
            }
            // Closes the last row drawn, or the row at which the loop stopped at the bottom edge.
            gr.DrawLine(_pn, 0, vcoord, rowmax, vcoord);

            // The top-left corner is highlighted when the selection starts at the header row and
            // the name column; the top-right corner is highlighted when a header-row selection
            // reaches past the last data column.
            _br.Color = this.Selection.Top == -1 && this.Selection.Left == -1 ? this.SelectionColor : this.HeaderColor;
            gr.FillRectangle(_br, 0, 0, NameWidth, TitleHeight);
            _br.Color = this.Selection.Top == -1 && this.Selection.Right > Columns.Count ? this.SelectionColor : this.HeaderColor;
            gr.FillRectangle(_br, colmax, 0, rowmax - colmax, TitleHeight);
            _br.Color = this.ForeColor;

            gr.DrawLine(_pn, NameWidth, 0, NameWidth, contentmax);
            gr.DrawLine(_pn, colmax, 0, colmax, contentmax);
            gr.DrawLine(_pn, 0, TitleHeight, rowmax, TitleHeight);
            RectangleF tr = new RectangleF(0, 0, NameWidth, TitleHeight);
            lf.Alignment = StringAlignment.Near;
            gr.DrawString(_name, Font, _br, tr, lf);
            tr = new RectangleF(colmax, 0, UnitWidth, TitleHeight);
            lf.Alignment = StringAlignment.Center;
            gr.DrawString(_unit, Font, _br, tr, lf);


            gr.DrawRectangle(_pn, 0, 0, rowmax, bottommax);
        } // Paint


        /// <summary>
        /// Undoes the run name shift, then classifies the point by region, treating 5 px around
        /// column edges and the header's lower edge as grab zones for lines. Example: NameWidth
        /// 120, TitleHeight 32, point (117, 10) lies in the header and within 5 px of the name
        /// edge, so the result is ColumnLine with index -1.
        /// </summary>
        public TableChartHitTestResult HitTest(Point p0)
        { 
            Point p = new Point(p0.X, p0.Y - this._offsetY);

            // Points more than 5 px right of the unit column hit nothing, while the 5 px margin
            // still reaches the unit column's right line.
            if (p.X > this.UnitColumnXEnd + 5)
                return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);

            if (p.Y < this.TitleHeight)
            {
                if (p.X <= this.NameWidth)
                {
                    if (p.X >= this.NameWidth - 5.0f)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, -1, -1);
                    }
                    else if (p.Y >= this.TitleHeight - 5.0f)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.HeaderRowLine, -1, -1);
                    }
                    else
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.NameHeader, -1, -1);
                    }
                }
                else if (p.X >= this.UnitColumnXStart)
                {
                    if (p.X < this.UnitColumnXStart + 5.0f)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine,
                            Columns.Count - 1, -1);
                    }
                    else if (p.X > this.UnitColumnXEnd - 5.0f)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine,
                            Columns.Count, -1);
                    }
                    else
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.UnitHeader,
                            Columns.Count, -1);
                    }
                }
                else
                {
                    // Walks the columns from their scrolled start. A point near a column's left
                    // edge returns the previous index i - 1, since that edge is the previous
                    // column's right line; a point near the right edge returns i.
                    float temp = this.NameWidth - this.HorizontalOffset;

                    int i = 0;
                    foreach (ColumnDescriptor col in Columns)
                    {
                        if (temp <= p.X && temp + col.ColumnWidth >= p.X)
                        {
                            if (temp >= p.X - 5)
                            {
                                return new TableChartHitTestResult(
                                    TableChartHitEnum.ColumnLine, i - 1, -1);
                            }
                            else if (temp + col.ColumnWidth - 5.0f <= p.X)
                            {
                                return new TableChartHitTestResult(
                                    TableChartHitEnum.ColumnLine, i, -1);
                            }
                            else
                            {
                                return new TableChartHitTestResult(
                                    TableChartHitEnum.ColumnHeader, i, -1);
                            }
                        }
                        temp += col.ColumnWidth;
                        ++i;
                    }
                }
            }
            else
            {
                // Row index from the scrolled y, e.g. TitleHeight 32, ItemHeight 16,
                // VerticalOffset 0 and y = 70 give (70 - 32) / 16 = 2.375, so row 2; rows outside
                // DataSource give None.
                int verloca = (int)((p.Y + this.VerticalOffset - this.TitleHeight) / this.ItemHeight);
                if (verloca < 0 || verloca >= DataSource.Count)
                    return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);

                if (p.X <= this.NameWidth)
                {
                    // Within 5 px below the header band in the name column, the header line can
                    // still be grabbed.
                    if (p.Y <= this.TitleHeight + 5.0f)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.HeaderRowLine, -1, -1);
                    }
                    else
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.NameColumn,
                            -1, verloca);
                    }
                }
                else if (p.X >= this.UnitColumnXStart)
                {
                    return new TableChartHitTestResult(TableChartHitEnum.UnitColumn,
                            Columns.Count, verloca);
                }
                else
                {
                    float temp = this.NameWidth - this.HorizontalOffset;

                    int i = 0;
                    foreach (ColumnDescriptor col in Columns)
                    {
                        // Both edges are inclusive, so a point exactly on a shared edge belongs to
                        // the earlier column.
                        if (temp <= p.X && temp + col.ColumnWidth >= p.X)
                        {
                            return new TableChartHitTestResult(TableChartHitEnum.Cell, i, verloca);
                        }
                        temp += col.ColumnWidth;
                        ++i;
                    }
                }
            }

            //Something wierd happened, propably out of the lhs column
            return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);
        }

        public void ClearSelection()
        {
            // Uses the same -2 sentinel as the constructor, which SomethingSelected treats as
            // empty.
            this.Selection = new Rectangle(-2, -2, 0, 0);
        }

        public bool SomethingSelected()
        {
            // -1 is allowed so that header row and name column selections count, while the -2
            // sentinel and zero-size rectangles do not.
            return Selection.Left >= -1 && Selection.Top >= -1 && Selection.Width > 0 && Selection.Height > 0;
        }

        /// <summary>
        /// x runs from -1 (name) to Columns.Count (unit) and y from -1 (header) to the last row;
        /// anything outside returns an empty string.
        /// </summary>
        public string GetCellContent(int x, int y)
        {
            if (x < -1 || y < -1 || x >= Columns.Count + 1 || y >= DataSource.Count)
                return "";

            if (y == -1)
            {
                if (x == -1)
                {
                    return this._name;
                }
                else if (x == Columns.Count)
                {
                    return this._unit;
                }
                else
                {
                    return Columns[x].Title;
                }
            }

            // Data cells are formatted with an EmptyFormatter rather than the row's own Formatter
            // used by Paint, so the returned text can differ from what is drawn.
            EmptyFormatter ef = new EmptyFormatter();
            if (x == -1)
            {
                return this._namecol.GetStringValue(DataSource[y], ef, UnitConverter.MasterInstance);
            }
            else if (x == Columns.Count)
            {
                return this._unitcol.GetStringValue(DataSource[y], ef, UnitConverter.MasterInstance);
            }
            else
            {
                return Columns[x].GetStringValue(DataSource[y], ef, UnitConverter.MasterInstance);
            }
        }
    } // CLASS TableChart
}
