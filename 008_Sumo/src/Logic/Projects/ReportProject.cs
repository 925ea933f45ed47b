/*
 * Builds a spreadsheet report of a plant project by filling SheetFillingInfo objects with labels,
 * images and tables and passing each one to ReportMaker, which adds a named sheet from the loaded
 * ExcelTemplate. The calls must come in order: the constructor loads the template, Begin creates
 * the ReportMaker and resets the sheet-name counters, Write adds every sheet, Close finishes the
 * report, and Dispose releases the template. Write adds the project overview, notes, changed
 * parameters and scenarios first, then one sheet per output tab, then the model and one sheet per
 * unit. Each chart is painted into a temporary PNG under the project data path, attached as an
 * image and deleted once its sheet is filled. Sheet names go through GetTabNameForString, which
 * shares a per-title counter across all sheets of one report.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Web;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Reporting;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.GUI.Charts.Popups;
using AlriBex.Support;
using Sumo.Logic.Models;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.SystemCodes;
using System.Windows.Forms;
using Sumo.Support.Logging;
using static Sumo.Support.DataManipulation.ParameterSelection;
using Sumo.Support.Conversion;
using static Sumo.Support.DataManipulation.Constants;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.Simulation;
using Sumo.Support;

namespace Sumo.Logic.Projects
{
    /// <summary>
    /// Holds the template for its whole lifetime and a fresh ReportMaker for each report. Every
    /// writer method calls ReportMaker, so Begin must run before Write and Close.
    /// </summary>
    internal class ReportProject : IDisposable
    {
        /// <summary>
        /// Excel template containing all kinds of previously created pages
        /// </summary>
        ExcelTemplate _template;
        /// <summary>
        /// Pixel size of the plot area in rendered chart images. Write reads both values from the
        /// INI settings and raises any value of 100 or less to 100. The legend width is added to
        /// the right of this area.
        /// </summary>
        int _chartwidth, _chartheight;
        /// <summary>
        /// Tool to create report excel 
        /// </summary>
        public ReportMaker ReportMaker { get; set; }

        /// <summary>
        /// Normal draws at plant size, HighRes starts at four times that scale, and Box draws into
        /// a square of maxdimension pixels with the plant centred in it.
        /// </summary>
        public enum PlantImageType
        {
            Normal, Box, HighRes
        }


        /// <summary>
        /// Export a plant image to jpeg
        /// </summary>
        /// <param name="project"></param>
        /// <param name="path"></param>
        public static void ExportPlantImage(BasicProject project, string path, bool shownames = true, int maxdimension = 0, PlantImageType pit = PlantImageType.Normal)
        {
            // The bounds set both the image size and the translation that moves the plant's
            // top-left corner to the drawing origin.
            RectangleF plantbounds = project.Plant.GetPlantBoundaries();

            // The HighRes factor sets the starting scale. The maxdimension checks below can only
            // lower it.
            float scale = pit == PlantImageType.HighRes ? 4 : 1; //For high res zoom too much, this should be consitent with real drawing
            float width = plantbounds.Width, height = plantbounds.Height;
            // Each check shrinks the scale so that side fits. For example, a 2000x500 plant in
            // HighRes with maxdimension 1000 starts at scale 4; 2000*4 exceeds 1000, so scale
            // becomes 0.5, and 500*0.5 = 250 passes, giving a 1000x250 bitmap. A maxdimension of 0
            // disables the limit.
            if (maxdimension > 0)
            {//Limit excel image size
                if (width * scale > maxdimension) scale = maxdimension / width;
                if (height * scale > maxdimension) scale = maxdimension / height;
            }

            // This setting is switched on for the painting below and switched off again after the
            // file is saved.
            SumoSettings.WorkingTableSettings.UseEMFImages = true;
            Bitmap bitmap = null;
            // Box mode uses maxdimension directly as the square's side, so it needs a positive
            // maxdimension; the Bitmap constructor rejects a zero size.
            if (pit == PlantImageType.Box)
                bitmap = new Bitmap(maxdimension, maxdimension);
            else
                bitmap = new Bitmap((int)(width * scale), (int)(height * scale));

            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // shownames also controls the background fill. Without it the new 32-bit bitmap keeps
            // its transparent initial pixels.
            if (shownames)
                graphics.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bitmap.Width, bitmap.Height);
            if (pit == PlantImageType.Box)
            {
                // GDI+ prepends each transform, so a point is first shifted by -Left/-Top, then by
                // half the plant size, then scaled, and finally moved to the square's centre.
                // Example: maxdimension 400, scale 1 and a 200x100 plant at (50,20); the corner
                // (50,20) becomes (0,0), then (-100,-50), then (100,150), and the plant's centre
                // lands at (200,200).
                graphics.TranslateTransform(maxdimension * 0.5f, maxdimension * 0.5f);
                graphics.ScaleTransform(scale, scale);
                graphics.TranslateTransform(-width * 0.5f, -height * 0.5f);
                graphics.TranslateTransform(-plantbounds.Left, -plantbounds.Top);
            }
            else
            {
                // With the prepend order, the shift applies before the scale, so the plant's
                // top-left lands on pixel (0,0). Example: scale 0.5 and Left 100 map plant x 300
                // to pixel 100.
                graphics.ScaleTransform(scale, scale);
                graphics.TranslateTransform(-plantbounds.Left, -plantbounds.Top);
            }
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The same angles value of 1 is passed to every Paint call in this method.
            float angles = 1;
            // Units with a negative Identifier and pipe units are skipped; pipes are drawn in the
            // next loop. Each painted unit has SpecAngles set to 0 on the live object, so the
            // change stays after the export.
            foreach (ProcUnit pu in project.Plant.Units.Values)
                if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu))
                {
                    pu.SpecAngles = 0;
                    // The non-short-circuit & on two bools shows a unit's name only when both the
                    // unit's own ShowName and the shownames argument are true.
                    pu.Paint(graphics, angles, pu.ShowName & shownames);
                }

            // Pipes are painted after the units, so they draw over them.
            foreach (Pipe p in project.Plant.Pipes.Values)
                p.Paint(graphics, angles, true, false);

            // Pipe names are painted in a separate pass after all the pipes, so no pipe drawn
            // later can cover a label.
            if (shownames)
                foreach (Pipe p in project.Plant.Pipes.Values)
                    if (p.ShowName)
                    {
                        p.PaintName(graphics, angles, null);
                    }


            // Popups come from the global drawing board, not from the project. Only popups whose
            // filler reports the type id "PipePopupFiller" are drawn, at their own X/Y under the
            // same plant transform.
            foreach (Popup popup in GSE.DrawingBoard.Popups)
                if (popup.PopupFiller.GetTypeId() == "PipePopupFiller")
                    popup.Paint(graphics, popup.X, popup.Y, false);

            // Save without a format argument cannot use an encoder for a new in-memory bitmap's
            // raw format, so it writes PNG whatever extension path has.
            bitmap.Save(path);
            bitmap.Dispose();
            graphics.Dispose();
            SumoSettings.WorkingTableSettings.UseEMFImages = false;

        }

        void ExportPUImage(ProcUnit pu, string path)
        {
            // The bitmap is twice the unit size plus one pixel. Example: a 40x30 unit gives an
            // 81x61 bitmap, and the unit is drawn 80x60 around the centre (40,30) at zoom 2.
            Bitmap bmp = new Bitmap((int)pu.Size.Width * 2 + 1, (int)pu.Size.Height * 2 + 1);
            Graphics graphics = Graphics.FromImage(bmp);
            ProcUnit.PUPaintOptions options = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
            // A unit whose IsWorking returns false is painted with the Errorous option added to
            // the name, environment-less and marks flags.
            if (!pu.IsWorking()) options |= ProcUnit.PUPaintOptions.Errorous;
            pu.PaintRec(graphics, pu.Size.Width * 2 * 0.5f, pu.Size.Height * 2 * 0.5f, pu.Size.Width * 2, pu.Size.Height * 2, 2, options);
            bmp.Save(path);
            bmp.Dispose();
            graphics.Dispose();
        }


        /// <summary>
        /// Builds the sheet as Symbol, one column per chart column keyed col0, col1 and so on, then
        /// Unit. A null tab adds no sheet.
        /// </summary>
        void WriteOutputSetupTable(TableTab tab)
        {
            if (tab == null) return;
            SheetFillingInfo si = new SheetFillingInfo();
            FillingTable ft = new FillingTable(tab.Text);
            // The single table is stored under the key "Dynamic", the same key the scenario and
            // time-chart writers use.
            si.Tables["Dynamic"] = ft;
            FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
            ft.Columns.Add("Symbol", symbol);
            // OrderedColumns fixes the output order, so Symbol sits at index 0 and chart column k
            // at index k+1.
            ft.OrderedColumns.Add(symbol);
            int i = 0;
            foreach (ColumnDescriptor cd in tab.Chart.Columns)
            {
                FillingColumn fc = new FillingColumn(cd.Title, "col" + i);
                ft.Columns.Add("col" + i, fc);
                ft.OrderedColumns.Add(fc);
                i++;
            }
            FillingColumn unit = new FillingColumn("Unit", "Unit");
            ft.Columns.Add("Unit", unit);
            ft.OrderedColumns.Add(unit);
            // One EmptyFormatter is shared by every cell of this table.
            EmptyFormatter ef = new EmptyFormatter();
            foreach (OutputRow row in tab.Chart.Rows)
            {
                FillingRow fr = new FillingRow();
                fr.Cells[symbol] = SymbolDescriptor.Instance.GetStringValue(row, ef, UnitConverter.MasterInstance);
                fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(row, ef, UnitConverter.MasterInstance);
                // Starting at 1 skips the Symbol column at OrderedColumns[0], so each descriptor
                // writes into the column created for it above.
                i = 1;
                foreach (ColumnDescriptor cd in tab.Chart.Columns)
                {
                    fr.Cells[ft.OrderedColumns[i]] = cd.GetStringValue(row, ef, UnitConverter.MasterInstance);
                    i++;
                }
                ft.Rows.Add(fr);
            }
            // The unique sheet name is computed once and used for the one sheet created here.
            var s = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
            ReportMaker.AddDataToSheet(s, 1, "table", si);
        }

        void WriteOutputSetupPieChart(BasicProject project, PieChartTab tab)
        {
            if (tab == null) return;
            // Every chart writer uses the same temporary file name, so they must run one after
            // another; the file is deleted after its sheet is filled.
            string temp = Path.Combine(project.ProjectDataPath, "chart.png");
            // The legend size can only be measured with a Graphics, so a throwaway 800x600 bitmap
            // supplies one before the final size is known.
            Bitmap bmp = new Bitmap(800, 600);
            Graphics g = Graphics.FromImage(bmp);
            var lrs = tab.Chart.Chart.Legend.GetRows();
            SizeF legend_size = tab.Chart.Chart.Legend.Size(g, lrs);
            g.Dispose();
            bmp.Dispose();
            // The final width is the plot width plus the truncated legend width plus one pixel.
            // Example: plot 600x400 and a legend measuring 150.7 wide give a 751x400 image.
            bmp = new Bitmap(_chartwidth + (int)legend_size.Width + 1, _chartheight);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);
            // The chart's on-screen size is saved, replaced with the report size for painting, and
            // restored afterwards, so the GUI chart keeps its layout.
            float ow = tab.Chart.Chart.Width;
            float oh = tab.Chart.Chart.Height;
            tab.Chart.Chart.Width = _chartwidth;
            tab.Chart.Chart.Height = _chartheight;
            tab.Chart.Chart.Paint(g);
            // The legend is painted right of the plot at x = _chartwidth, y = 0, using the rows
            // and size measured earlier.
            tab.Chart.Chart.Legend.Paint(g, _chartwidth, 0, legend_size, lrs);
            tab.Chart.Chart.Width = ow;
            tab.Chart.Chart.Height = oh;
            bmp.Save(temp);
            bmp.Dispose();
            g.Dispose();

            // Rows are keyed by the FillingColumn objects; this table fills only Columns and
            // leaves OrderedColumns empty.
            SheetFillingInfo si = new SheetFillingInfo();
            FillingTable ft = new FillingTable(tab.Text);
            si.Images["Chart"] = new FillingImage(temp, tab.Text, tab.Text);
            si.Tables["Data"] = ft;

            FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
            ft.Columns.Add(symbol.Key, symbol);
            FillingColumn value = new FillingColumn("Value", "Value");
            ft.Columns.Add(value.Key, value);
            FillingColumn unit = new FillingColumn("Unit", "Unit");
            ft.Columns.Add(unit.Key, unit);
            foreach (var pd in tab.Chart.Chart.Data)
            {
                FillingRow fr = new FillingRow();
                fr.Cells[symbol] = pd.FormattedName;
                // The value is converted from the native unit when the slice has a conversion;
                // otherwise the raw value is written.
                fr.Cells[value] = SumoConverter.ToString(pd.UnitConversion == null ? pd.Value : pd.UnitConversion.ConvertFromNative(pd.Value));
                // The unit cell is blank when there is no conversion or the unit name is "?".
                fr.Cells[unit] = pd.UnitConversion == null || pd.UnitConversion.UnitName == "?" ? "" : pd.UnitConversion.UnitName;

                ft.Rows.Add(fr);
            }

            var s = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
            ReportMaker.AddDataToSheet(s, 1, "piechart", si);
            SumoFileHandler.Delete(temp);
        }

        void WriteOutputSetupSankey(BasicProject project, SankeyTab tab)
        {
            if (tab == null) return;
            // Unlike the other chart writers, the Sankey image uses the chart's own Width and
            // Height rather than the report chart size, and has no legend.
            string temp = Path.Combine(project.ProjectDataPath, "chart.png");
            //Write chart image
            Bitmap bmp = new Bitmap(800, 600);
            Graphics g = Graphics.FromImage(bmp);
            g.Dispose();
            bmp.Dispose();
            bmp = new Bitmap(tab.Chart.Width, tab.Chart.Height);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);
            // paintUnitsAndPipes draws the diagram onto the background filled just above.
            tab.Chart.paintUnitsAndPipes(g);
            bmp.Save(temp);
            bmp.Dispose();
            g.Dispose();

            //Construct data sheet
            SheetFillingInfo si = new SheetFillingInfo();
            FillingTable ft = new FillingTable(tab.Text);
            si.Images["Chart"] = new FillingImage(temp, tab.Text, tab.Text);
            si.Tables["Data"] = ft;

            FillingColumn c_symbol = new FillingColumn("Symbol", "Symbol");
            ft.Columns.Add(c_symbol.Key, c_symbol);
            FillingColumn c_value = new FillingColumn("Value", "Value");
            ft.Columns.Add(c_value.Key, c_value);
            FillingColumn c_unit = new FillingColumn("Unit", "Unit");
            ft.Columns.Add(c_unit.Key, c_unit);
            // PipeData is read inside the chart's DataLock.Protect call, so the rows come from one
            // guarded pass over the collection.
            tab.Chart.DataLock.Protect(() =>
            {
                foreach (var pd in tab.Chart.PipeData)
                {
                    FillingRow fr = new FillingRow();
                    fr.Cells[c_symbol] = pd.Key.VisibleName;
                    // Values are written as native values without unit conversion. Every row's
                    // unit cell is the chart-wide MUnit.
                    fr.Cells[c_value] = SumoConverter.ToString(pd.Value.NativeValue);
                    fr.Cells[c_unit] = tab.Chart.MUnit;

                    ft.Rows.Add(fr);
                }

            });

            var s = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
            // The "piechart" layout is reused, with the same Chart image key and Data table key as
            // the pie writer.
            ReportMaker.AddDataToSheet(s, 1, "piechart", si);
            SumoFileHandler.Delete(temp);
        }
        /// <summary>
        /// Adds all chart data to report excel 
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="info"></param>
        void FillingData(TimeChart chart, SheetFillingInfo info, string tabletitle)
        {

            // Merges all timelines into one table whose rows are the union of their x values. Each
            // timeline has its own linked-list cursor that starts at its first point. Column
            // "time" is OrderedColumns[0] and timeline j is OrderedColumns[j+1].
            PointDListNode[] pointers = new PointDListNode[chart.TimeLines.Count];
            double v, x;
            FillingTable ft = new FillingTable(tabletitle);
            info.Tables["Dynamic"] = ft;

            //Used in while-loop
            bool cont = true;
            int i;
            i = 0;
            string title = chart.XAxle;
            FillingColumn x_axle = new FillingColumn(title, "time");
            ft.Columns.Add("time", x_axle);
            ft.OrderedColumns.Add(x_axle);
            FillingRow xaxlefr = new FillingRow();
            // The first row of the table holds units, not data: the x unit here and each
            // timeline's unit in the loop below. A missing conversion or the unit name "?" leaves
            // the cell blank.
            if (chart.XAxleConversion != null && chart.XAxleConversion.UnitName != "?")
                xaxlefr.Cells[x_axle] = chart.XAxleConversion.UnitName; else xaxlefr.Cells[x_axle] = "";
            foreach (TimeLine tl in chart.TimeLines)
            {
                pointers[i] = tl.Points.start;
                title = tl.FormattedName;
                title = String.Format("{0}", title);
                FillingColumn fc = new FillingColumn(title, "col" + i );
                if (tl.UnitConversion != null && tl.UnitConversion.UnitName != "?")
                    xaxlefr.Cells[fc] = tl.UnitConversion.UnitName; else xaxlefr.Cells[fc] = "";
                ft.Columns.Add("col" + i, fc);
                ft.OrderedColumns.Add(fc);
                i++;
            }

            // The unit row is added before any data rows, so it always comes directly under the
            // headers.
            ft.Rows.Add(xaxlefr);


            // Each pass finds the smallest x among the cursors that are not yet exhausted and
            // emits one row for it. The loop ends when every cursor is null.
            while (cont)
            {
                cont = false;
                //Find smallest x-value shown from all points, and step current pointers which are on smaller value
                x = double.PositiveInfinity;
                for (i = 0; i < pointers.Length; i++) if (pointers[i] != null)
                    {
                        cont = true;
                        if (x > pointers[i].value.X) x = pointers[i].value.X;
                    }
                // All cursors are exhausted here, including the case of no timelines or only empty
                // ones, where the table keeps just the unit row.
                if (!cont) break;
                FillingRow fr = new FillingRow();
                double xx = chart.XAxleConversion == null ? x : chart.XAxleConversion.ConvertFromNative(x);
                fr.Cells[x_axle] = SumoConverter.ToString(xx);
                // Only timelines whose current point has exactly this x get a value and advance;
                // the others get a blank cell and keep their point. Example: A at x 0,1,2 and B at
                // x 0,2 give rows 0 (A,B), 1 (A, blank) and 2 (A,B). The test is exact double
                // equality, so 1.0 and 1.0000001 become separate rows. Each list must be sorted by
                // ascending x for this merge to work.
                for (int j = 0; j < pointers.Length; j++)
                {
                    if (pointers[j] == null || pointers[j].value.X > x) fr.Cells[ft.OrderedColumns[j + 1]] = "";
                    else
                    {
                        // The y value is converted from native units when the timeline has a
                        // conversion, the same rule used for the unit row.
                        v = chart.TimeLines[j].UnitConversion != null ? chart.TimeLines[j].UnitConversion.ConvertFromNative(pointers[j].value.Y) : pointers[j].value.Y;
                        fr.Cells[ft.OrderedColumns[j + 1]] = SumoConverter.ToString(v);
                        pointers[j] = pointers[j].next;
                    }
                }

                ft.Rows.Add(fr);
            }
        }

        void WriteFillingTableToTSV(string path, FillingTable table)
        {
            // Writes a header line of column headers, then one line per row, with cells taken in
            // OrderedColumns order and separated by tabs. The first flag puts a tab between fields
            // but not before the first one.
            var str = new StreamWriter(path);
            bool first = true;
            foreach (var fc in table.OrderedColumns)
            {
                if (first) first = false; else str.Write('\t');
                str.Write(fc.Header);
            }
            str.WriteLine();
            foreach (var fr in table.Rows)
            {
                first = true;
                foreach (var fc in table.OrderedColumns)
                {
                    if (first) first = false; else str.Write('\t');
                    // Each row must hold a cell for every ordered column, because every column is
                    // looked up for every row.
                    str.Write(fr.Cells[fc]);
                }
                str.WriteLine();
            }
            str.Close();
        }

        /// <summary>
        /// Write one chart tab to excel file
        /// </summary>
        /// <param name="project"></param>
        /// <param name="tab"></param>
        void WriteOutputSetupTimechart(BasicProject project, TimeChartTab tab, bool heavyload)
        {
            // Paints the chart like the pie writer, but with Fast switched off for a full-quality
            // drawing, then builds the "Dynamic" table through FillingData.
            if (tab == null) return;
            string temp = Path.Combine(project.ProjectDataPath, "chart.png");

            Bitmap bmp = new Bitmap(800, 600);
            Graphics g = Graphics.FromImage(bmp);
            var lrs = tab.Chart.Chart.Legend.GetRows();
            SizeF legend_size = tab.Chart.Chart.Legend.Size(g, lrs);
            g.Dispose();
            bmp.Dispose();
            bmp = new Bitmap(_chartwidth + (int)legend_size.Width + 1, _chartheight);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);
            float ow = tab.Chart.Chart.Width;
            float oh = tab.Chart.Chart.Height;
            tab.Chart.Chart.Width = _chartwidth;
            tab.Chart.Chart.Height = _chartheight;
            tab.Chart.Chart.Fast = false;
            tab.Chart.Chart.Paint(g);
            tab.Chart.Chart.Legend.Paint(g, _chartwidth, 0, legend_size, lrs);
            tab.Chart.Chart.Width = ow;
            tab.Chart.Chart.Height = oh;
            tab.Chart.Chart.Fast = false;
            bmp.Save(temp);
            bmp.Dispose();
            g.Dispose();

            //Construct data sheet
            SheetFillingInfo si = new SheetFillingInfo();

            // FillingData stores its table in si.Tables["Dynamic"], which the heavy-load branch
            // below reads and replaces.
            FillingData(tab.Chart.Chart, si, tab.Text);
            si.Images["Chart"] = new FillingImage(temp, tab.Text, tab.Text);

            // The name is computed once and reused for both the TSV file and the sheet. Each call
            // to GetTabNameForString increments the counter, so a second call would return a name
            // with a "(2)" suffix.
            string tabtitle = GetTabNameForString(tab.Text);
            // In heavy-load mode the full data goes to a tab-separated file next to the report.
            // The sheet's "Dynamic" table is replaced by one with no rows, whose two headers are
            // "File" and the TSV path.
            if (heavyload)
            {
                FillingTable ft = si.Tables["Dynamic"];
                FillingTable ft2 = new FillingTable(tab.Text);
                si.Tables["Dynamic"] = ft2;
                FillingColumn ex = new FillingColumn("File", "time");
                ft2.Columns.Add("time", ex);
                ft2.OrderedColumns.Add(ex);
                // The file name is the report name with ".xlsx" replaced by an underscore, the
                // sheet name and ".tsv". Example: report.xlsx with sheet Flows gives
                // report_Flows.tsv.
                string fn = ReportMaker.FileName.Replace(".xlsx", string.Format("_{0}.tsv", tabtitle));
                FillingColumn tv = new FillingColumn(fn, "col0");
                ft2.Columns.Add("col0", tv);
                ft2.OrderedColumns.Add(tv);
                WriteFillingTableToTSV(fn, ft);
            }
            var s = ReportMaker.CreateSheet(tabtitle);
            ReportMaker.AddDataToSheet(s, 1, "chart", si);
            SumoFileHandler.Delete(temp);
        }


        /// <summary>
        /// Write one chart tab to excel file
        /// </summary>
        /// <param name="project"></param>
        /// <param name="tab"></param>
        void WriteOutputSetupTimechart(BasicProject project, XYChartTab tab, bool heavyload)
        {
            // Same flow as the TimeChartTab overload: render to a temporary PNG, merge timelines
            // through FillingData, and optionally move the data to a TSV file in heavy-load mode.
            if (tab == null) return;
            string temp = Path.Combine(project.ProjectDataPath, "chart.png");

            Bitmap bmp = new Bitmap(800, 600);
            Graphics g = Graphics.FromImage(bmp);
            // The legend is measured on a throwaway bitmap first, so the final image can be
            // widened to fit it beside the plot.
            var lrs = tab.Chart.Chart.Legend.GetRows();
            SizeF legend_size = tab.Chart.Chart.Legend.Size(g, lrs);
            g.Dispose();
            bmp.Dispose();
            bmp = new Bitmap(_chartwidth + (int)legend_size.Width + 1, _chartheight);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);
            float ow = tab.Chart.Chart.Width;
            float oh = tab.Chart.Chart.Height;
            tab.Chart.Chart.Width = _chartwidth;
            tab.Chart.Chart.Height = _chartheight;
            tab.Chart.Chart.Fast = false;
            tab.Chart.Chart.Paint(g);
            tab.Chart.Chart.Legend.Paint(g, _chartwidth, 0, legend_size, lrs);
            tab.Chart.Chart.Width = ow;
            tab.Chart.Chart.Height = oh;
            tab.Chart.Chart.Fast = false;
            bmp.Save(temp);
            bmp.Dispose();
            g.Dispose();

            //Construct data sheet
            SheetFillingInfo si = new SheetFillingInfo();

            FillingData(tab.Chart.Chart, si, tab.Text);

            si.Images["Chart"] = new FillingImage(temp, tab.Text, tab.Text);

            string tabtitle = GetTabNameForString(tab.Text);
            // The TSV file receives the complete merged table, including the unit row; the sheet
            // keeps only the two headers that point to the file.
            if (heavyload)
            {
                FillingTable ft = si.Tables["Dynamic"];
                FillingTable ft2 = new FillingTable(tab.Text);
                si.Tables["Dynamic"] = ft2;
                FillingColumn ex = new FillingColumn("File", "time");
                ft2.Columns.Add("time", ex);
                ft2.OrderedColumns.Add(ex);
                string fn = ReportMaker.FileName.Replace(".xlsx", string.Format("_{0}.tsv", tabtitle));
                FillingColumn tv = new FillingColumn(fn, "col0");
                ft2.Columns.Add("col0", tv);
                ft2.OrderedColumns.Add(tv);
                WriteFillingTableToTSV(fn, ft);
            }
            var s = ReportMaker.CreateSheet(tabtitle);
            ReportMaker.AddDataToSheet(s, 1, "chart", si);
            SumoFileHandler.Delete(temp);
        }

        void WriteOutputSetupBarchart(BasicProject project, BarChartTab tab)
        {
            // Renders like the other chart writers, then builds a table with Symbol, one column
            // per histogram column, and Unit.
            if (tab == null) return;
            string temp = Path.Combine(project.ProjectDataPath, "chart.png");

            Bitmap bmp = new Bitmap(800, 600);
            Graphics g = Graphics.FromImage(bmp);
            var lrs = tab.Chart.Chart.Legend.GetRows();
            SizeF legend_size = tab.Chart.Chart.Legend.Size(g, lrs);
            g.Dispose();
            bmp.Dispose();
            bmp = new Bitmap(_chartwidth + (int)legend_size.Width + 1, _chartheight);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);
            float ow = tab.Chart.Chart.Width;
            float oh = tab.Chart.Chart.Height;
            tab.Chart.Chart.Width = _chartwidth;
            tab.Chart.Chart.Height = _chartheight;
            tab.Chart.Chart.Fast = false;
            tab.Chart.Chart.Paint(g);
            tab.Chart.Chart.Legend.Paint(g, _chartwidth, 0, legend_size, lrs);
            tab.Chart.Chart.Width = ow;
            tab.Chart.Chart.Height = oh;
            tab.Chart.Chart.Fast = false;
            bmp.Save(temp);
            bmp.Dispose();
            g.Dispose();

            //Construct data sheet
            SheetFillingInfo si = new SheetFillingInfo();
            FillingTable ft = new FillingTable(tab.Text);
            si.Tables["Dynamic"] = ft;
            FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
            ft.Columns.Add("Symbol", symbol);
            ft.OrderedColumns.Add(symbol);
            int i = 0;
            // The histogram columns become col0, col1 and so on, at OrderedColumns index k+1 after
            // Symbol.
            foreach (HistoColumn cd in tab.Chart.Chart.Columns)
            {
                FillingColumn fc = new FillingColumn(cd.Name, "col" + i);
                ft.Columns.Add("col" + i, fc);
                ft.OrderedColumns.Add(fc);
                i++;
            }
            FillingColumn unit = new FillingColumn("Unit", "Unit");
            ft.Columns.Add("Unit", unit);
            ft.OrderedColumns.Add(unit);
            EmptyFormatter ef = new EmptyFormatter();
            foreach (HistoRow row in tab.Chart.Chart.Rows)
            {
                FillingRow fr = new FillingRow();
                fr.Cells[symbol] = row.FormattedName;
                // A row's unit comes from its own conversion; no conversion or the unit name "?"
                // leaves the cell blank.
                fr.Cells[unit] = row.UnitConversion == null || row.UnitConversion.UnitName == "?" ? "" : row.UnitConversion.UnitName;
                // Starting at 1 skips Symbol, so each HistoColumn writes into the column made for
                // it above.
                i = 1;
                foreach (HistoColumn cd in tab.Chart.Chart.Columns)
                {
                    // Every value in the row uses that row's conversion, if it has one.
                    fr.Cells[ft.OrderedColumns[i]] = row.UnitConversion == null ? SumoConverter.ToString(row.Cells[cd]) : SumoConverter.ToString(row.UnitConversion.ConvertFromNative(row.Cells[cd]));
                    i++;
                }
                ft.Rows.Add(fr);
            }

            // The image is titled with tab.Name, while the table and the sheet name use tab.Text.
            si.Images["Chart"] = new FillingImage(temp, tab.Name, tab.Name);

            var s = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
            ReportMaker.AddDataToSheet(s, 1, "chart", si);
            SumoFileHandler.Delete(temp);
        }

        /// <summary>
        /// Write one chart tab to excel file
        /// </summary>
        /// <param name="project"></param>
        /// <param name="tab"></param>
        public void WriteChart(BasicProject project, OutputTab tab, bool heavyload)
        {
            // Dispatches on the tab's runtime type. A null tab, or one matching none of the listed
            // types, adds no sheet. heavyload is passed only to the time and XY chart writers.
            if (tab == null) return;
            if (tab is TableTab)
                WriteOutputSetupTable(tab as TableTab);
            else if (tab is BarChartTab)
                WriteOutputSetupBarchart(project, tab as BarChartTab);
            else if (tab is TimeChartTab)
                WriteOutputSetupTimechart(project, tab as TimeChartTab, heavyload);
            else if (tab is XYChartTab)
                WriteOutputSetupTimechart(project, tab as XYChartTab, heavyload);
            else if (tab is PieChartTab)
                WriteOutputSetupPieChart(project, tab as PieChartTab);
            else if (tab is SankeyTab)
                WriteOutputSetupSankey(project, tab as SankeyTab);
        }




        /// <summary>
        /// Write all changed parameters to excel file
        /// </summary>
        /// <param name="project"></param>
        void WriteChanged(BasicProject project)
        {
            // Builds the "Modified Parameters" sheet from three sources: global model parameters
            // not at their default, unit parameters whose value or comment differs from the
            // default, and global model parameters that a unit overrides. Tables with no rows are
            // dropped. Titles serve as keys in si.Tables, so two tables with the same title leave
            // only the later one there, while the "Parameters" group lists the title twice.
            Model model = project.Plant.GlobalModel;
            SheetFillingInfo si = new SheetFillingInfo();
            si.Labels["Name"] = model.Name;
            si.TableGroups["Parameters"] = new List<string>();
            EmptyFormatter ef;

            ef = new EmptyFormatter();
            foreach (var pt in model.Parameters.Tables)
            {
                FillingTable ft = new FillingTable(model.Name + " - " + pt.Name);
                FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                ft.Columns.Add("Symbol", symbol);
                FillingColumn name = new FillingColumn("Name", "Name");
                ft.Columns.Add("Name", name);
                FillingColumn value = new FillingColumn("Value", "Value");
                ft.Columns.Add("Value", value);
                FillingColumn unit = new FillingColumn("Unit", "Unit");
                ft.Columns.Add("Unit", unit);
                FillingColumn comment = new FillingColumn("Comment", "Comment");
                ft.Columns.Add("Comment", comment);
                foreach (Parameter p in pt.Rows)
                    if (!p.IsDefault(true))
                    {
                        // The parameter's View is cleared while the TableViewParameter is built
                        // and is put back right after, so the parameter keeps its view.
                        var view = p.View;
                        p.View = null;
                        var tvp = TableViewParameter.FromParameter(p);
                        p.View = view;
                        FillingRow fr = new FillingRow();
                        // The shared formatter takes each parameter's own decimal count before
                        // that parameter's cells are formatted.
                        ef.Decimals = tvp.Decimals;
                        fr.Cells[symbol] = tvp.Symbol;
                        fr.Cells[name] = tvp.Name;
                        fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        ft.Rows.Add(fr);
                    }
                if (ft.Rows.Count > 0)
                {
                    si.Tables[ft.Title] = ft;
                    si.TableGroups["Parameters"].Add(ft.Title);
                }
            }

            foreach (var pu in project.Plant.Units.Values)
            {
                foreach (var pt in pu.Parameters.Tables)
                {
                    FillingTable ft = new FillingTable(pu.VisibleName + " - " + pt.Name);
                    FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                    ft.Columns.Add("Symbol", symbol);
                    FillingColumn name = new FillingColumn("Name", "Name");
                    ft.Columns.Add("Name", name);
                    FillingColumn value = new FillingColumn("Value", "Value");
                    ft.Columns.Add("Value", value);
                    FillingColumn unit = new FillingColumn("Unit", "Unit");
                    ft.Columns.Add("Unit", unit);
                    FillingColumn comment = new FillingColumn("Comment", "Comment");
                    ft.Columns.Add("Comment", comment);

                    foreach (Parameter p in pt.Rows)
                    {
                        // The finalized value is computed for every parameter but used only for
                        // rows that are written out.
                        string fv = p.GetFinalizedValue();
                        // A row is written when the value is not the default or the comment
                        // differs from the default comment. Both comments pass through
                        // DConv.ToSafeString with the same fallback before comparison.
                        if (!p.IsDefault(true) || DConv.ToSafeString(p.Comment, "") != DConv.ToSafeString(p.DefaultComment, ""))
                        {
                            var view = p.View;
                            string value_raw = p.Value;
                            p.View = null;
                            // The finalized value is swapped into Value only while the
                            // TableViewParameter is built, so the report shows it; the raw value
                            // and the view are then restored.
                            p.Value = fv;
                            var tvp = TableViewParameter.FromParameter(p);
                            p.Value = value_raw;
                            p.View = view;
                            FillingRow fr = new FillingRow();
                            ef.Decimals = tvp.Decimals;
                            fr.Cells[symbol] = tvp.Symbol;
                            fr.Cells[name] = tvp.Name;
                            fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            ft.Rows.Add(fr);
                        }
                    }


                    if (ft.Rows.Count > 0)
                    {
                        si.Tables[ft.Title] = ft;
                        si.TableGroups["Parameters"].Add(ft.Title);
                    }
                }
                // Walks the global model of the unit's parent and lists only parameters the unit
                // overrides, meaning those found as keys in CustomParameters. Each row shows the
                // override's finalized value.
                foreach (var pt in pu.Parent.GlobalModel.Parameters.Tables)
                {
                    FillingTable ft = new FillingTable(string.Format("{0} - {1} - {2}", pu.VisibleName, pu.Parent.GlobalModel.Name, pt.Name));
                    FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                    ft.Columns.Add("Symbol", symbol);
                    FillingColumn name = new FillingColumn("Name", "Name");
                    ft.Columns.Add("Name", name);
                    FillingColumn value = new FillingColumn("Value", "Value");
                    ft.Columns.Add("Value", value);
                    FillingColumn unit = new FillingColumn("Unit", "Unit");
                    ft.Columns.Add("Unit", unit);
                    FillingColumn comment = new FillingColumn("Comment", "Comment");
                    ft.Columns.Add("Comment", comment);

                    foreach (Parameter p in pt.Rows)
                    {
                        if (pu.CustomParameters.ContainsKey(p))
                        {
                            var p2 = pu.CustomParameters[p];
                            var view = p2.View;
                            string value_raw = p2.Value;
                            p2.View = null;
                            // The override's Value is replaced by its finalized value only for
                            // formatting and is restored two lines later.
                            p2.Value = p2.GetFinalizedValue();
                            var tvp = TableViewParameter.FromParameter(p2);
                            p2.View = view;
                            p2.Value = value_raw;
                            FillingRow fr = new FillingRow();
                            ef.Decimals = tvp.Decimals;
                            fr.Cells[symbol] = tvp.Symbol;
                            fr.Cells[name] = tvp.Name;
                            fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                            ft.Rows.Add(fr);
                        }
                    }

                    if (ft.Rows.Count > 0)
                    {
                        si.Tables[ft.Title] = ft;
                        si.TableGroups["Parameters"].Add(ft.Title);
                    }
                }
            }


            var s = ReportMaker.CreateSheet("Modified Parameters");
            ReportMaker.AddDataToSheet(s, 1, "modifiedparams", si);
        }

        /// <summary>
        /// Writes simulated scenarios to excel file
        /// </summary>
        /// <param name="project"></param>
        void WriteScenarios(BasicProject project)
        {

            // Builds the "Scenarios" sheet with Symbol, Name, one column per scenario page
            // (excluding the "+" page) and Unit, plus one row per enabled parameter in the
            // simulation's parameter selection.
            SheetFillingInfo si = new SheetFillingInfo();
            EmptyFormatter ef = new EmptyFormatter();

            Simulate simulate = GSE.Simulate;
            string title = LanguageSupport.Instance().Translate("@TR_REPORT_SCENARIOS");
            FillingTable ft = si.Tables["Dynamic"] = new FillingTable(title);
            FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
            ft.Columns.Add("Symbol", symbol);
            ft.OrderedColumns.Add(symbol);
            FillingColumn name = new FillingColumn("Name", "Name");
            ft.Columns.Add("Name", name);
            ft.OrderedColumns.Add(name);
            foreach (ITCPage p in simulate.GetScenarios())
            {
                // The page titled "+" is not a scenario, so it is skipped here and in the row loop
                // below to keep the column indexes aligned.
                if (p.ITCPage_Control.Text == "+") continue;
                // A scenario's Tag is used as the column key as a string here and is cast to int
                // for GetValue below, so it must hold a boxed int.
                string head = p.ITCPage_Control.Tag.ToString();
                FillingColumn fc = new FillingColumn(p.ITCPage_Control.Text, head);
                ft.Columns.Add(head, fc);
                ft.OrderedColumns.Add(fc);
            }
            FillingColumn unit = new FillingColumn("Unit", "Unit");
            ft.Columns.Add("Unit", unit);
            ft.OrderedColumns.Add(unit);
            bool added = false;
            foreach (var kvp in simulate.ParameterSelection.Parameters)
            {
                if (!kvp.Value.Enabled) continue;
                FillingRow row = new FillingRow();
                var view = kvp.Key.View;
                var value = kvp.Key.Value;
                row.Cells[symbol] = kvp.Key.Symbol;
                row.Cells[name] = kvp.Key.Name;
                // The unit is read from the parameter before any scenario value is applied.
                row.Cells[unit] = UnitDescriptor.Instance.GetStringValue(TableViewParameter.FromParameter(kvp.Key), ef, UnitConverter.MasterInstance);

                // Index 2 skips Symbol and Name. Example: scenarios tagged 0 and 1 plus "+" give
                // the columns Symbol, Name, 0, 1, Unit, and each row writes OrderedColumns[2] and
                // [3].
                int i = 2;
                foreach (ITCPage p in simulate.GetScenarios())
                {
                    if (p.ITCPage_Control.Text == "+") continue;
                    added = true;
                    // The saved value is put back before each scenario's value is applied, so
                    // every scenario starts from the parameter's original value.
                    kvp.Key.Value = value;
                    kvp.Key.Value = kvp.Value.GetValue((int)p.ITCPage_Control.Tag);
                    // The view is cleared for formatting; both the view and the value are restored
                    // once the row is complete.
                    kvp.Key.View = null;
                    TableViewParameter tvp = TableViewParameter.FromParameter(kvp.Key);
                    
                    row.Cells[ft.OrderedColumns[i]] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                    i++;
                }

                ft.Rows.Add(row);
                kvp.Key.View = view;
                kvp.Key.Value = value;

            }
            // added becomes true only when there is at least one enabled parameter and at least
            // one real scenario; otherwise no sheet is created.
            if (added)
            {
                var s = ReportMaker.CreateSheet("Scenarios");
                ReportMaker.AddDataToSheet(s, 1, "table", si);
            }
        }


        /// <summary>
        /// Write model parameters to excel file
        /// </summary>
        /// <param name="project"></param>
        void WriteModel(BasicProject project)
        {
            // Builds the "Model" sheet with every parameter table of the global model.
            // Default-valued parameters go into the main table, and all others go into its
            // "Alternate" child table.
            Model model = project.Plant.GlobalModel;
            SheetFillingInfo si = new SheetFillingInfo();
            si.Labels["Name"] = model.Name;
            si.TableGroups["Parameters"] = new List<string>();
            EmptyFormatter ef;

            ef = new EmptyFormatter();
            foreach (var pt in model.Parameters.Tables)
            {
                FillingTable ft = new FillingTable(pt.Name);
                FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                ft.Columns.Add("Symbol", symbol);
                FillingColumn name = new FillingColumn("Name", "Name");
                ft.Columns.Add("Name", name);
                FillingColumn value = new FillingColumn("Value", "Value");
                ft.Columns.Add("Value", value);
                FillingColumn unit = new FillingColumn("Unit", "Unit");
                ft.Columns.Add("Unit", unit);
                FillingColumn comment = new FillingColumn("Comment", "Comment");
                ft.Columns.Add("Comment", comment);
                // The child table reuses the same FillingColumn objects, so a row's cells, keyed
                // by those objects, fit whichever table receives the row.
                FillingTable ft2 = new FillingTable(pt.Name);
                ft.ChildTables["Alternate"] = ft2;
                ft2.Columns.Add("Symbol", symbol);
                ft2.Columns.Add("Name", name);
                ft2.Columns.Add("Value", value);
                ft2.Columns.Add("Unit", unit);
                ft2.Columns.Add("Comment", comment);
                foreach (Parameter p in pt.Rows)
                {
                    var view = p.View;
                    p.View = null;
                    var tvp = TableViewParameter.FromParameter(p);
                    p.View = view;
                    FillingRow fr = new FillingRow();
                    ef.Decimals = tvp.Decimals;
                    fr.Cells[symbol] = tvp.Symbol;
                    fr.Cells[name] = tvp.Name;
                    fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                    fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                    fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);

                    if (p.IsDefault(true)) ft.Rows.Add(fr);
                    else ft2.Rows.Add(fr);

                }

                // Tables are keyed by pt.Name alone, so two tables with the same name leave only
                // the later one in si.Tables.
                si.Tables[ft.Title] = ft;
                si.TableGroups["Parameters"].Add(ft.Title);
            }

            var s = ReportMaker.CreateSheet("Model");
            ReportMaker.AddDataToSheet(s, 1, "model", si);
        }

        /// <summary>
        /// Write one processing unit to excel file
        /// </summary>
        /// <param name="project"></param>
        /// <param name="pu"></param>
        void WriteUnit(BasicProject project, ProcUnit pu)
        {
            // The unit's parameters are refreshed through UnitExpander first, so the tables read
            // below reflect its current state.
            GSE.UnitExpander.UpdateUnitParameters(pu.Parent, pu);
            SheetFillingInfo si = new SheetFillingInfo();
            si.Labels["VisualName"] = pu.VisibleName;
            si.Labels["CoreName"] = pu.CalculatedSumoName;
            si.Labels["Type"] = pu.Shared.CompName;
            si.Labels["Category"] = pu.Shared.Category;
            si.Labels["MultiPU"] = pu.Shared.MultiPU.CompName;
            // The unit image is written to a file named after CalculatedSumoName in the project
            // data path and is deleted after the sheet is filled.
            string temp = Path.Combine(project.ProjectDataPath, pu.CalculatedSumoName + ".png");
            ExportPUImage(pu, temp);
            si.Images["Unit"] = new FillingImage(temp, pu.VisibleName, pu.VisibleName);

            si.TableGroups["Parameters"] = new List<string>();
            si.TableGroups["Dynamic"] = new List<string>();
            si.TableGroups["LocalModel"] = new List<string>();

            EmptyFormatter ef;

            ef = new EmptyFormatter();
            // Each parameter table is split like in WriteModel: rows at their default value and
            // comment stay in the main table, and all others go to "Alternate".
            foreach (var pt in pu.Parameters.Tables)
            {
                FillingTable ft = new FillingTable(pt.Name);
                FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                ft.Columns.Add("Symbol", symbol);
                FillingColumn name = new FillingColumn("Name", "Name");
                ft.Columns.Add("Name", name);
                FillingColumn value = new FillingColumn("Value", "Value");
                ft.Columns.Add("Value", value);
                FillingColumn comment = new FillingColumn("Comment", "Comment");
                ft.Columns.Add("Comment", comment);
                FillingColumn unit = new FillingColumn("Unit", "Unit");
                ft.Columns.Add("Unit", unit);
                FillingTable ft2 = new FillingTable(pt.Name);
                ft.ChildTables["Alternate"] = ft2;
                ft2.Columns.Add("Symbol", symbol);
                ft2.Columns.Add("Name", name);
                ft2.Columns.Add("Value", value);
                ft2.Columns.Add("Unit", unit);
                ft2.Columns.Add("Comment", comment);
                foreach (Parameter p in pt.Rows)
                {
                    var view = p.View;
                    p.View = null;
                    var tvp = TableViewParameter.FromParameter(p);
                    p.View = view;
                    FillingRow fr = new FillingRow();
                    ef.Decimals = tvp.Decimals;
                    fr.Cells[symbol] = tvp.Symbol;
                    fr.Cells[name] = tvp.Name;
                    fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                    fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                    fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);

                    // Unlike WriteModel, a comment that differs from the default also moves the
                    // row to the Alternate table.
                    if (p.IsDefault(true) && DConv.ToSafeString(p.Comment, "") == DConv.ToSafeString(p.DefaultComment, "")) ft.Rows.Add(fr);
                    else ft2.Rows.Add(fr);

                }

                si.Tables[ft.Title] = ft;
                si.TableGroups["Parameters"].Add(ft.Title);
            }

            // From the parent's global model, only parameters this unit overrides in
            // CustomParameters are listed. Unlike WriteChanged, the override's raw Value is shown,
            // not its finalized value.
            foreach (var pu2 in pu.Parent.GlobalModel.Parameters.Tables)
            {
                FillingTable ft = new FillingTable(string.Format("{0} - {1}", pu.Parent.GlobalModel.Name, pu2.Name));
                FillingColumn symbol = new FillingColumn("Symbol", "Symbol");
                ft.Columns.Add("Symbol", symbol);
                FillingColumn name = new FillingColumn("Name", "Name");
                ft.Columns.Add("Name", name);
                FillingColumn value = new FillingColumn("Value", "Value");
                ft.Columns.Add("Value", value);
                FillingColumn unit = new FillingColumn("Unit", "Unit");
                ft.Columns.Add("Unit", unit);
                FillingColumn comment = new FillingColumn("Comment", "Comment");
                ft.Columns.Add("Comment", comment);

                foreach (Parameter p in pu2.Rows)
                {
                    if (pu.CustomParameters.ContainsKey(p))
                    {
                        var p2 = pu.CustomParameters[p];
                        var view = p2.View;
                        p2.View = null;
                        var tvp = TableViewParameter.FromParameter(p2);
                        p2.View = view;
                        FillingRow fr = new FillingRow();
                        ef.Decimals = tvp.Decimals;
                        fr.Cells[symbol] = tvp.Symbol;
                        fr.Cells[name] = tvp.Name;
                        fr.Cells[value] = ValueDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        fr.Cells[unit] = UnitDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        fr.Cells[comment] = CommentDescriptor.Instance.GetStringValue(tvp, ef, UnitConverter.MasterInstance);
                        ft.Rows.Add(fr);
                    }
                }

                if (ft.Rows.Count > 0)
                {
                    si.Tables[ft.Title] = ft;
                    si.TableGroups["Parameters"].Add(ft.Title);
                }
            }

            // Each input data set becomes a table keyed "dynamic0", "dynamic1" and so on, and
            // every key is listed in the "Dynamic" group.
            int i = 0;
            foreach (var idt in pu.InputData)
            {
                FillingTable ft = new FillingTable(idt.Name);
                ft.Info["enabled"] = LanguageSupport.Instance().Translate(idt.Enabled ? "@TR_REPORT_DYNAMICDATA_ENABLED" : "@TR_REPORT_DYNAMICDATA_DISABLED");
                // The translation key is the interpolation enum's name in upper case, appended to
                // a fixed prefix.
                ft.Info["interpolation"] = LanguageSupport.Instance().Translate("@TR_DATAINPUT_INTERPOLATION_" + idt.Interpolation.ToString().ToUpperInvariant());
                // The cycle time is converted from milliseconds to hours by dividing by
                // UnitConversion.HOURS_TO_MS. A set that does not repeat gets an empty cell.
                ft.Info["repeated"] = idt.Cycle ? LanguageSupport.Instance().Translate("@TR_REPORT_DYNAMICDATA_REPEATED", SumoConverter.ToString( idt.CycleTimeMs / (double)UnitConversion.HOURS_TO_MS)) : "";

                FillingRow fr2 = new FillingRow();
                foreach (var col in idt.Columns)
                {
                    // The visible header includes the unit's name, while the column key uses the
                    // header built with an empty name.
                    FillingColumn fc = new FillingColumn(string.Format("{0}", col.GetTSVHeader(pu.VisibleName)), col.GetTSVHeader(""));
                    ft.Columns.Add(fc.Key, fc);
                    ft.OrderedColumns.Add(fc);
                    fr2.Cells[fc] = col.UnitConversion.UnitName;
                }
                // The first row holds each column's unit name, above the data rows.
                ft.Rows.Add(fr2);

                // The row count comes from the first column, and every column is read at indexes 0
                // to that count minus one.
                for (int j = 0; j < idt.Columns[0].Count; j++)
                {
                    FillingRow fr = new FillingRow();
                    for (int k = 0; k < idt.Columns.Count; k++)
                    {
                        fr.Cells[ft.OrderedColumns[k]] = idt.Columns[k].GetVisualString(j);
                    }
                    ft.Rows.Add(fr);
                }
                si.Tables["dynamic" + i] = ft;
                si.TableGroups["Dynamic"].Add("dynamic" + i);
                i++;
            }

            var s = ReportMaker.CreateSheet(GetTabNameForString(pu.VisibleName));
            ReportMaker.AddDataToSheet(s, 1, "procunit", si);
            SumoFileHandler.Delete(temp);
        }
        /// <summary>
        /// Write project parameters to excel file
        /// </summary>
        /// <param name="project"></param>
        void WriteProject(BasicProject project)
        {
            // Builds the "Project Overview" sheet from labels describing the project and the last
            // simulation, the full plant image with names, and a list of model options.
            SheetFillingInfo si = new SheetFillingInfo();
            si.Labels["Path"] = project.SumoFilePath;
            si.Labels["Version"] = "22.1.0";
            si.Labels["Time"] = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
            string temp = Path.Combine(project.ProjectDataPath, "plant.png");
            // Maxdimension 0 means the plant image is not size-limited. The temporary plant.png is
            // deleted after the sheet is filled.
            ExportPlantImage(project, temp, true, 0, PlantImageType.Normal);
            si.Images["Plant"] = new FillingImage(temp, "Plant", "Plant");
            si.Labels["Model"] = project.Plant.GlobalModel.Name;
            si.Labels["Scenario"] = GSE.Simulate.LastSimulation.Scenario;
            si.Labels["Start"] = GSE.Simulate.LastSimulation.StartType;
            si.Labels["StopTime"] = GSE.Simulate.LastSimulation.StopTime;
            si.Labels["StopTimeUnit"] = GSE.Simulate.LastSimulation.StopUnit;
            si.Labels["Datacomm"] = GSE.Simulate.LastSimulation.DataComm;
            si.Labels["DatacommUnit"] = GSE.Simulate.LastSimulation.DataUnit;

            FillingTable ft = new FillingTable("ModelOptions");
            si.Tables.Add("ModelOptions", ft);
            var ops_col = new FillingColumn("Name", "Name");
            ft.Columns.Add(ops_col.Key, ops_col);
            var ops_name = new FillingColumn("Label", "Label");
            ft.Columns.Add(ops_name.Key, ops_name);
            foreach (var omt in GSE.SystemCode.ModelOptions.List)
            {
                // An option is listed only when it has a selected choice with a label whose rule
                // does not contain "hidden".
                if (omt.Selected != null && omt.Selected.Label != null && (!omt.Selected.Rule.Contains("hidden")))
                {
                    FillingRow row = new FillingRow();
                    row.Cells[ops_col] = omt.Selected.Label.Text;
                    row.Cells[ops_name] = "";
                    ft.Rows.Add(row);
                }
            }
            // The Label column is blank on every row except the first, which carries the heading.
            // Example: three listed options give three rows, and only row 0 shows "Model
            // Options:".
            if (ft.Rows.Count > 0)
                ft.Rows[0].Cells[ops_name] = "Model Options:";

            var s = ReportMaker.CreateSheet(GetTabNameForString("Project Overview"));
            ReportMaker.AddDataToSheet(s, 1, "project", si);
            SumoFileHandler.Delete(temp);
        }


        void WriteNotes(BasicProject project)
        {
            SheetFillingInfo si = new SheetFillingInfo();

            // A RichTextBox that never appears on screen converts the note form's RTF into plain
            // text. The using block disposes it once the lines are copied.
            using (RichTextBox temp = new RichTextBox())
            {
                temp.Rtf = GSE.NoteForm.GetRtf();

                // Each line becomes one row. An empty note still gives one empty row, because
                // Split returns a single empty element.
                string[] lines = temp.Text.Split('\n');
                FillingTable ft = new FillingTable("Notes");
                si.Tables.Add("Notes", ft);

                var ops_name = new FillingColumn("Line", "Line");
                ft.Columns.Add(ops_name.Key, ops_name);

                foreach (string l in lines)
                {
                    FillingRow row = new FillingRow();
                    row.Cells[ops_name] = l;
                    ft.Rows.Add(row);
                }
            }

            var s = ReportMaker.CreateSheet(GetTabNameForString("Notes"));
            ReportMaker.AddDataToSheet(s, 1, "notes", si);

        }

        /// <summary>
        /// Dictionary of sheet prefixes to make sure each tab's name is unique
        /// </summary>
        Dictionary<string, int> _tabnumbers = new Dictionary<string, int>();

        /// <summary>
        /// The template is loaded once and reused by every Begin on this instance until Dispose.
        /// </summary>
        public ReportProject(string templatefile)
        {
            _template = new ExcelTemplate(templatefile);
        }

        /// <summary>
        /// Returns a tab name for original title, prefixed with a number
        /// </summary>
        public string GetTabNameForString(string title)
        {
            // Replaces each of the characters \ / [ ] ! ? * : with a space, cuts the title to 25
            // characters and counts uses per lower-cased title. Example: "Flow: Inlet" returns
            // "Flow  Inlet" the first time and "Flow  Inlet (2)" the second; "flow: inlet" shares
            // the same counter. The 25-character cut keeps suffixed names within 31 characters up
            // to " (999)".
            char[] cs = title.ToCharArray();
            string key;
            //Remove illegal chars
            for (int i = 0; i < cs.Length; i++) if ("\\/[]!?*:".Contains(cs[i])) cs[i] = ' ';
            title = new string(cs);
            if (title.Length > 25) title = title.Substring(0, 25);
            key = title.ToLowerInvariant();
            if (_tabnumbers.ContainsKey(key)) { _tabnumbers[key]++; return String.Format("{0} ({1})", title, _tabnumbers[key]); }
            _tabnumbers[key] = 1;
            return title;
        }

        public void Begin(string filename)
        {
            // A new ReportMaker is created for each report, and clearing the counters lets sheet
            // names restart without suffixes.
            ReportMaker = new ReportMaker(filename, _template);
            _tabnumbers.Clear();


        }

        /// <summary>
        /// Write project to excel
        /// </summary>
        /// <param name="project"></param>
        public void Write(BasicProject project)
        {
            // Chart size is read from the INI settings first, because every chart writer uses it.
            // The order of the Write calls is the order of the sheets in the report.
            bool heavyload = false;
            _chartheight = GSE.Settings.INI.GetInteger("Report_ChartHeight");
            if (_chartheight <= 100) _chartheight = 100;
            _chartwidth = GSE.Settings.INI.GetInteger("Report_ChartWidth");
            if (_chartwidth <= 100) _chartwidth = 100;
            WriteProject(project);
            WriteNotes(project);
            WriteChanged(project);
            WriteScenarios(project);


            //count total points in all timecharts
            double pts = 0;
            // Adds up the points of every timeline in all time and XY chart tabs to decide
            // heavy-load mode. Both tab types are read through their chart as a TimeChart.
            foreach (ITCPage p in GSE.OutputSetup.GetChartTabs().TabPages)
            {
                if (p is TimeChartTab)
                    foreach (var tl in ((p as TimeChartTab).Chart.Chart as TimeChart).TimeLines) pts += tl.Points.Count;
                else if (p is XYChartTab)
                    foreach (var tl in ((p as XYChartTab).Chart.Chart as TimeChart).TimeLines) pts += tl.Points.Count;
            }

            // Example: tabs with 30,000 and 50,000 points and a limit of 60,000 total 80,000, so
            // the warning is shown once and every time or XY chart writes its data to a TSV file.
            if (pts > GSE.Settings.INI.GetDouble("Report_HeavyLoadLimit"))
            {
                heavyload = true;
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_REPORT_HEAVYLOAD"), LanguageSupport.Instance().Translate("@WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // A page that is not an OutputTab becomes null through as, and WriteChart skips it.
            foreach (ITCPage o in GSE.OutputSetup.GetChartTabs().TabPages)
                WriteChart(project, o as OutputTab, heavyload);

            WriteModel(project);

            // Every unit in the plant gets its own sheet, added after the model sheet.
            foreach (var pu in project.Plant.Units.Values) WriteUnit(project, pu);


        }

        /// <summary>
        /// Save report excel
        /// </summary>
        public void Close()
        {
            // Finish completes the report. Clearing the property means any further write needs
            // another Begin first.
            ReportMaker.Finish();
            ReportMaker = null;
        }

        public void Dispose()
        {
            // Only the template is released here; the ReportMaker is not disposed by this method.
            _template.Dispose();
        }
    }
}
