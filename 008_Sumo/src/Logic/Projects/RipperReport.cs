/*
 * Builds an Excel workbook report of the current project from the live engine state and the open
 * chart tabs. Report drives everything: it prepares scratch folders and shared cell styles, then
 * writes an overview sheet and a notes sheet. It then saves the engine state, switches the engine
 * to each scenario in turn to collect parameter values and draw the per-scenario chart sheets, and
 * restores the saved state. The modified-parameters sheet is written last. The Add* helpers all
 * render charts into PNG files in the temporary folder, then write tables with the styles held in
 * the fields, so they work only inside Report's workbook block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts.ObjFuns;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoGUITools;
using SumoGUITools.LightControls;
using AlriBex.Support;
using XlRipper.Writer;
using TimeChart = Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart;
using CommonColors = Sumo.Support.DataManipulation.SumoSettings.CommonColors;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

namespace Sumo.Logic.Projects
{
	class RipperReport
	{
		/// <summary>
		/// Maps a lower-cased sheet title to how many sheets have asked for it, so
		/// GetTabNameForString can number repeats; it is never cleared, so it spans every Report
		/// call on this instance.
		/// </summary>
		Dictionary<string, int> _tabnumbers = new Dictionary<string, int>();
		/// <summary>
		/// The path the workbook is actually written to, after GetFinalFilename has possibly
		/// numbered it.
		/// </summary>
		public string FileName;

		/// <summary>
		/// Created in Report from the open workbook and used by every Add* helper, so the helpers
		/// must not run before Report has set them.
		/// </summary>
		Style TableHeaderStyle;
		Style TableContentStyle;
		Style BigTitleFont;
		/// <summary>
		/// Pixel size of every rendered chart image, read from the settings INI in Report and never
		/// below 100.
		/// </summary>
		int _chartwidth, _chartheight;

		public void Report(string fileName)
		{
			// Resolves a writable target first, so a locked file leads to a numbered name instead
			// of failing after the whole report has been built.
			FileName = GetFinalFilename(fileName);
		 	// Both scratch folders are wiped and recreated so nothing from an earlier report run
		 	// is picked up; both are removed again once the workbook block has closed.
		 	string report = Path.Combine(GSE.Project.ProjectDataPath, ".report_xlsx");
			string tmp = Path.Combine(GSE.Project.ProjectDataPath, ".report_tmp");
			var paramsPerScenario = new Dictionary<Parameter, Dictionary<SimRunMeta, string[]>>();

			if (SumoFileHandler.DirectoryExists(report))
				SumoFileHandler.DeleteDirectory(report, true);
			SumoFileHandler.CreateLocalDirectory(report, false);
			if (SumoFileHandler.DirectoryExists(tmp))
				SumoFileHandler.DeleteDirectory(tmp, true);
			SumoFileHandler.CreateLocalDirectory(tmp, false);

			// A missing or small setting falls back to 100: a stored 0 gives 100, while 640 is
			// kept as is.
			_chartheight = GSE.Settings.INI.GetInteger("Report_ChartHeight", 0);
			if (_chartheight <= 100) _chartheight = 100;
			_chartwidth = GSE.Settings.INI.GetInteger("Report_ChartWidth", 0);
			if (_chartwidth <= 100) _chartwidth = 100;

			// The workbook and the FontReplacer (default font family at size 16) stay alive for
			// the whole block, so every chart painted inside is drawn while that replacer exists.
			using (Workbook wb = new Workbook(report, FileName))
			using (new FontReplacer(new System.Drawing.Font(SumoGUITools.GUIUtility.DefaultFont.FontFamily, 16))) {
				Color borderColor = new Color(255,0,0,0);
				Fill fill = wb.AddSolidFill(new Color(255,240,240,255));
				BorderLine tableHeaderLine = new BorderLine(LineStyle.THIN,borderColor);
				BorderLine tableContentLine = new BorderLine(LineStyle.NONE,borderColor);
				Border tableHeaderBorder = wb.AddBorder(tableHeaderLine,tableHeaderLine,tableHeaderLine,tableHeaderLine);
				Border tableContentBorder = wb.AddBorder(tableContentLine,tableContentLine,tableContentLine,tableContentLine);
				// Header cells get the fill and a thin line on all four sides, while content cells
				// use line style NONE; BigTitleFont is a style built around a size-20 font.
				TableHeaderStyle = wb.AddStyle(fill, wb.NormalFont, tableHeaderBorder);
				TableContentStyle = wb.AddStyle(wb.NormalFill, wb.NormalFont, tableContentBorder);
				Font bigFont = wb.AddFont();
				bigFont.Size = 20;
				BigTitleFont = wb.AddStyle(wb.NormalFill, bigFont, wb.NormalBorder);

				List<SimRunMeta> runs = GSE.Simulate.Runs.ToList();
				// With no simulation runs, the engine's current meta stands in as the single
				// scenario, so the scenario loops below still run once.
				if (runs.Count == 0) runs.Add(GSE.Engine.CurrentMeta);

				AddProjectOverview(wb, tmp, runs);
				AddNotes(wb);

				// Created at this point, ahead of the chart sheets, but filled only after all
				// scenarios have been processed and disposed at the very end.
				Worksheet modifiedParametersSheet = wb.AddWorksheet("Modified parameters");

				// Saves the engine state under a name so the scenario restores below can be undone
				// by restore prereport afterwards.
				GSE.Engine.Core.CSumo_Command_Send_Blocking("store prereport");
				Dictionary<ITCPage, Worksheet> chartSheets = new Dictionary<ITCPage, Worksheet>();
				foreach (ITCPage page in GSE.Simulate.GetChartTabs().TabPages) {
					// These tab types get one block per scenario, so their sheets stay open in
					// chartSheets across the scenario loop. Time, XY, objective-function and SPA
					// tabs are written once here and disposed immediately; time and SPA data
					// already carry one series per scenario.
					if (page.ITCPage_Control is TableTab || page.ITCPage_Control is BarChartTab || page.ITCPage_Control is PieChartTab || page.ITCPage_Control is SankeyTab || page.ITCPage_Control is BlockSankeyTab) {
						chartSheets[page] = wb.AddWorksheet(GetTabNameForString(page.ITCPage_Text));
					} else if (page.ITCPage_Control is TimeChartTab) {
						using (Worksheet ws = wb.AddWorksheet(GetTabNameForString(page.ITCPage_Text)))
							AddTimechart((page.ITCPage_Control as TimeChartTab).Chart.Chart, ws, tmp);
					} else if (page.ITCPage_Control is XYChartTab) {
						using (Worksheet ws = wb.AddWorksheet(GetTabNameForString(page.ITCPage_Text)))
							AddTimechart((page.ITCPage_Control as XYChartTab).Chart.Chart, ws, tmp);
					} else if (page.ITCPage_Control is Sumo.GUI.Charts.ObjFuns.ObjFunTab) {
						using (Worksheet ws = wb.AddWorksheet(GetTabNameForString(page.ITCPage_Text)))
							AddObjFun((page.ITCPage_Control as Sumo.GUI.Charts.ObjFuns.ObjFunTab), ws);
					} else if (page.ITCPage_Control is SPATab) {
						using (Worksheet ws = wb.AddWorksheet(GetTabNameForString(page.ITCPage_Text)))
							AddSPA(page.ITCPage_Control as SPATab, ws, tmp);
					}
				}

				// A first pass over every scenario records each parameter that is non-default in
				// any of them. The second pass then finds every such key already present and
				// stores a value for every scenario, so the lookup e.Value[sc] further down finds
				// an entry for each run.
				foreach (SimRunMeta scenario in runs) {
					GSE.Engine.Core.CSumo_Command_Send_Blocking("restore sc_" + scenario.ID);
					GatherModifiedParametersForScenario(paramsPerScenario, scenario);
				}
				// Each scenario is restored in the engine before its parameter values are read and
				// its chart blocks are appended under the earlier ones.
				foreach (SimRunMeta scenario in runs) {
					GSE.Engine.Core.CSumo_Command_Send_Blocking("restore sc_" + scenario.ID);
					GatherModifiedParametersForScenario(paramsPerScenario, scenario);
					foreach (var k in chartSheets) {
						if (k.Key.ITCPage_Control is TableTab) AddTable(k.Key.ITCPage_Control as TableTab, k.Value, scenario);
						else if (k.Key.ITCPage_Control is BarChartTab) AddBarchart(k.Key.ITCPage_Control as BarChartTab, k.Value, scenario, tmp);
						else if (k.Key.ITCPage_Control is PieChartTab) AddPiechart(k.Key.ITCPage_Control as PieChartTab, k.Value, scenario, tmp);
						else if (k.Key.ITCPage_Control is SankeyTab) AddSankey(k.Key.ITCPage_Control as SankeyTab, k.Value, scenario, tmp);
						else if (k.Key.ITCPage_Control is BlockSankeyTab) AddBlockSankey(k.Key.ITCPage_Control as BlockSankeyTab, k.Value, scenario, tmp);
					}
				}

				// The chart sheets are closed only here because each one received a block from
				// every scenario.
				foreach (var cs in chartSheets)
					cs.Value.Dispose();

				// Puts the engine back to the state saved before the report began.
				GSE.Engine.Core.CSumo_Command_Send_Blocking("restore prereport");

				Row row;
				row = modifiedParametersSheet.AddRow(2,1);
				row.AddCell(2,BigTitleFont,"Modified parameters");

				// A table title row and column headers are written whenever an entry's table
				// differs from the previous entry's, so the grouping follows the dictionary's
				// enumeration order.
				ParameterTable lastTable = null;
				foreach (var e in paramsPerScenario) {
					if (e.Key.Table != lastTable) {
						row = modifiedParametersSheet.AddRow(2,1);
						// Parameters without an owning unit belong to the global model and are
						// labelled with its name.
						var owner = e.Key.Collection.OwnerUnit == null ? GSE.WorkingTable.GlobalModel.Name : e.Key.Collection.OwnerUnit.VisibleName;
						row.AddCell(3,TableHeaderStyle,owner + " - " + e.Key.Table.Name);

						row = modifiedParametersSheet.AddRow(1,1);
						row.AddCell(2,TableHeaderStyle,"Symbol");
						row.AddCell(3,TableHeaderStyle,"Name");
						// One value column per scenario, in the same order as runs, matching the
						// value loop below.
						foreach (SimRunMeta sc in runs) row.AddCell(row.NextCell,TableHeaderStyle,sc.HorizontalName);
						row.AddCell(row.NextCell,TableHeaderStyle,"Unit");
						row.AddCell(row.NextCell,TableHeaderStyle,"Comment");

						for (int i = 1; i < row.NextCell; ++i) {
							modifiedParametersSheet.SetColumnWidth(i, -1);
						}
					}
					// Scalars get one row and arrays one row per element; a zero ArrayLength still
					// yields one row.
					int rows = Math.Max(1, e.Key.ArrayLength);
					for (int i = 0; i < rows; ++i) {
						row = modifiedParametersSheet.AddRow(1,1);
						if (e.Key.Rule.Dimensions.Count == 0) {
							row.AddCell(2,TableContentStyle,e.Key.Symbol);
						} else {
							// Array symbols get a 1-based index in place of the brackets: for
							// "X[]" with ArrayLength 3 the rows read X[1], X[2] and X[3].
							row.AddCell(2,TableContentStyle,e.Key.Symbol.Replace("[]",string.Format("[{0}]",i+1)));
						}
						row.AddCell(3,TableContentStyle,e.Key.Name);
						foreach (SimRunMeta sc in runs) {
							double v;
							// Text that parses as a number goes through UnitConverter.FromInCode
							// with the parameter's two units and is stored as a number; anything
							// else is written as the raw engine string.
							if (SumoConverter.DoubleTryParse(e.Value[sc][i], out v)) {
								row.AddCell(row.NextCell,TableContentStyle,UnitConverter.MasterInstance.FromInCode(v,e.Key.CurrentUnit,e.Key.Unit));
							} else {
								row.AddCell(row.NextCell,TableContentStyle,e.Value[sc][i]);
							}
						}
						// The unit column shows the CurrentUnit of the conversion between the
						// parameter's Unit and CurrentUnit.
						UnitConverter.Conversion conversion = UnitConverter.MasterInstance.GetConversion(e.Key.Unit,e.Key.CurrentUnit);
						row.AddCell(row.NextCell,TableContentStyle,conversion.CurrentUnit);
						row.AddCell(row.NextCell,TableContentStyle,e.Key.Comment);
					}
					lastTable = e.Key.Table;
				}

				modifiedParametersSheet.Dispose();
			}
			SumoFileHandler.DeleteDirectory(report, true);
			SumoFileHandler.DeleteDirectory(tmp, true);
		}

		/// <summary>
		/// Writes the first sheet: the exported plant image on the right and a column of
		/// label/value rows on the left.
		/// </summary>
		private void AddProjectOverview(Workbook wb, string tmpDir, List<SimRunMeta> runs)
		{
			using (Worksheet ws = wb.AddWorksheet(GetTabNameForString("Project Overview"))) {
				// The plant is exported to plant.png in the temp folder and placed at column 6,
				// row 1, sized by the plant's boundary rectangle.
				PlantView.ExportPlantImage(Path.Combine(tmpDir, "plant.png"), true, 0, PlantView.PlantImageType.Normal);
				System.Drawing.RectangleF vp = GSE.WorkingTable.GetPlantBoundaries();
				ws.SetColumnWidth(2,-1);
				ws.SetColumnWidth(3,-1);
				ws.AddPicture(Path.Combine(tmpDir, "plant.png"), "plant", 6, 1, (int) vp.Width, (int) vp.Height);

				Row row;
				row = ws.AddRow(2,1);
				row.AddCell(2,BigTitleFont,"Project overview");

				row = ws.AddRow(2,1);
				row.AddCell(2,wb.NormalStyle,"File name:");
				row.AddCell(3,wb.NormalStyle,GSE.Project.SumoFilePath);

				row = ws.AddRow(1,1);
				row.AddCell(2,wb.NormalStyle,"Report date:");
				row.AddCell(3,wb.NormalStyle,DateTime.Now.ToLongDateString()+" "+DateTime.Now.ToLongTimeString());

				row = ws.AddRow(2,1);
				row.AddCell(2,wb.NormalStyle,"Sumo version:");
				row.AddCell(3,wb.NormalStyle,"26.1.1");

				row = ws.AddRow(2,1);
				row.AddCell(2,wb.NormalStyle,"Model:");
				row.AddCell(3,wb.NormalStyle,GSE.WorkingTable.GlobalModel.Name);

				row = ws.AddRow(1,1);
				row.AddCell(2,wb.NormalStyle,"Model options:");
				// The first option shares the row of the "Model options:" label and every later
				// option gets a row of its own. Options with no selection or label, or whose rule
				// contains "hidden", still take a row but leave it empty.
				bool first = true;
				foreach (var e in GSE.SystemCode.ModelOptions.List) {
					if (first) first = false;
					else row = ws.AddRow(1,1);
					if (e.Selected != null && e.Selected.Label != null && !e.Selected.Rule.Contains("hidden")) {
						row.AddCell(3,wb.NormalStyle,e.Selected.Label.Text);
					}
				}

				row = ws.AddRow(2,1);
				row.AddCell(2,wb.NormalStyle,"Scenarios:");
				first = true;
				foreach (var e in runs) {
					if (first) first = false;
					else row = ws.AddRow(1,1);
					row.AddCell(3,wb.NormalStyle,e.HorizontalName);
				}

				row = ws.AddRow(2,1);
				row.AddCell(2,wb.NormalStyle,"Stop time:");
				row.AddCell(3,wb.NormalStyle,GSE.Simulate.LastSimulation.StopTime + " " + GSE.Simulate.LastSimulation.StopUnit);
				row = ws.AddRow(1,1);
				row.AddCell(2,wb.NormalStyle,"Data interval:");
				row.AddCell(3,wb.NormalStyle,GSE.Simulate.LastSimulation.DataComm + " " + GSE.Simulate.LastSimulation.DataUnit);
			}
		}

		/// <summary>
		/// Converts the project notes from RTF to plain text through a RichTextBox and writes one
		/// line of text per row in column 2.
		/// </summary>
		private void AddNotes(Workbook wb)
		{
		 	using (Worksheet ws = wb.AddWorksheet(GetTabNameForString("Notes")))
			using (RichTextBox rtb = new RichTextBox()) {
			 	rtb.Rtf = GSE.NoteForm.GetRtf();
				string[] lines = rtb.Text.Split(new char[] {'\n'} );
				ws.AddRow(2,1).AddCell(2,BigTitleFont,"Project Notes");
				// Blank lines are counted into the row step instead of being written. With lines
				// "A", "", "", "B", A goes two rows below the title, and B goes three rows below
				// A, leaving two empty rows; trailing blank lines add nothing.
				int length = 2;
				foreach (var ln in lines) {
					if (string.IsNullOrWhiteSpace(ln)) ++length;
					else {
						ws.AddRow(length,1).AddCell(2,wb.NormalStyle,ln);
						length = 1;
					}
				}
			}
		}

		/// <summary>
		/// Copies a table tab's grid for one scenario under a title row holding the scenario name,
		/// starting two rows below the previous block.
		/// </summary>
		private void AddTable(TableTab tab, Worksheet ws, SimRunMeta scenario)
		{
			int start = 2;
			Row row;
			row = ws.AddRow(start,1);
			row.AddCell(2,TableHeaderStyle,scenario.HorizontalName);
			row = ws.AddRow(1,1);
			int col = start;
			// Column indexes run from -1 through Columns.Count inclusive, so each row has Count +
			// 2 cells; row -1 is what GetCellContent is asked for the header.
			for (int i = -1; i <= tab.Chart.Columns.Count; i++, col++)
			{
				ws.SetColumnWidth(col,-1);
				row.AddCell(col,TableHeaderStyle,tab.Chart.Chart.GetCellContent(i,-1));
			}
			for (int r = 0; r < tab.Chart.Chart.DataSource.Count; r++) {
				col = start;
				row = ws.AddRow(1,1);
				for (int i = -1; i <= tab.Chart.Columns.Count; i++, col++)
				{
					string s = tab.Chart.Chart.GetCellContent(i,r);
					double d;
					// Cells that parse as numbers are stored as numbers so they stay numeric in
					// the workbook; others stay text.
					if (SumoConverter.DoubleTryParse(s,out d)) row.AddCell(col,TableContentStyle,d);
					else row.AddCell(col,TableContentStyle,s);
				}
			}
		}

		/// <summary>
		/// Renders the bar chart with its legend for one scenario, then writes a Symbol/column
		/// values/Unit table with the image beside it.
		/// </summary>
		private void AddBarchart(BarChartTab tab, Worksheet ws, SimRunMeta scenario, string tmpDir)
		{
			// The legend is measured on a throwaway 800×600 bitmap only because Size needs a
			// Graphics; the real bitmap is then widened by that width plus one pixel.
			System.Drawing.SizeF legendSize;
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(800,600))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
				legendSize = tab.Chart.Chart.Legend.Size(gfx);
			string chartfile = Path.Combine(tmpDir, "chart.png");
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth + (int) legendSize.Width + 1, _chartheight))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				// The on-screen chart is resized to the report size only while it paints, then its
				// own size is put back.
				float w = tab.Chart.Chart.Width;
				float h = tab.Chart.Chart.Height;
				tab.Chart.Chart.Width = _chartwidth;
				tab.Chart.Chart.Height = _chartheight;
				tab.Chart.Chart.Fast = false;
				tab.Chart.Chart.Paint(gfx,0,0);
				tab.Chart.Chart.Legend.Paint(gfx,_chartwidth,DPI.DefaultFontHeight*1.5f,legendSize,false);
				var strSize = gfx.MeasureString(scenario.HorizontalName,GUIUtility.DefaultFont);
				// The scenario name starts at the legend's left edge unless it is wider than the
				// legend. With chart 600 and legend 150, a 100-wide name starts at 600, while a
				// 200-wide name starts at 550 so it ends at the image's right edge.
				var pos = _chartwidth + legendSize.Width - Math.Max(legendSize.Width, strSize.Width);
				gfx.DrawString(scenario.HorizontalName,GUIUtility.DefaultFont,CommonColors.Br_Black, pos, 0);
				tab.Chart.Chart.Width = w;
				tab.Chart.Chart.Height = h;
				tab.Chart.Chart.Fast = false;
				bmp.Save(chartfile);
			}
			const int start = 2;
			Row row;
			row = ws.AddRow(start,1);
			row.AddCell(2,TableHeaderStyle,scenario.HorizontalName);
			// The table spans column 2 to column 3 + Columns.Count, so column 4 + Columns.Count is
			// the first column right of it; with 3 columns the table covers 2–6 and the picture
			// starts at 7. It is anchored on the scenario title row.
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", 4 + tab.Chart.Chart.Columns.Count, row.RowIndex, _chartwidth + (int) legendSize.Width + 1, _chartheight);

			row = ws.AddRow(1,1);
			row.AddCell(start,TableHeaderStyle,"Symbol");
			ws.SetColumnWidth(start,-1);
			foreach (HistoColumn c in tab.Chart.Chart.Columns) {
				ws.SetColumnWidth(row.NextCell,-1);
				row.AddCell(row.NextCell,TableHeaderStyle,c.Name);
			}
			ws.SetColumnWidth(row.NextCell,-1);
			row.AddCell(row.NextCell,TableHeaderStyle,"Unit");
			foreach (HistoRow r in tab.Chart.Chart.Rows) {
				row = ws.AddRow(1,1);
				row.AddCell(start,TableContentStyle,r.FormattedName);
				foreach (HistoColumn c in tab.Chart.Chart.Columns) {
					row.AddCell(row.NextCell,TableContentStyle,r.UnitConversion.ConvertFromNative(r.Cells[c]));
				}
				row.AddCell(row.NextCell,TableContentStyle,r.UnitConversion.CurrentUnit);
			}
		}

		/// <summary>
		/// Same rendering as AddBarchart but for a pie chart. The table holds one Name/Value/Unit
		/// row per slice, and the picture sits at column 6, one empty column right of the table.
		/// </summary>
		private void AddPiechart(PieChartTab tab, Worksheet ws, SimRunMeta scenario, string tmpDir)
		{
			System.Drawing.SizeF legendSize;
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(800,600))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
				legendSize = tab.Chart.Chart.Legend.Size(gfx);
			string chartfile = Path.Combine(tmpDir, "chart.png");
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth + (int) legendSize.Width + 1, _chartheight))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				float w = tab.Chart.Chart.Width;
				float h = tab.Chart.Chart.Height;
				tab.Chart.Chart.Width = _chartwidth;
				tab.Chart.Chart.Height = _chartheight;
				tab.Chart.Chart.Paint(gfx,0,0);
				tab.Chart.Chart.Legend.Paint(gfx,_chartwidth,DPI.DefaultFontHeight*1.5f,legendSize,false);
				var strSize = gfx.MeasureString(scenario.HorizontalName,GUIUtility.DefaultFont);
				var pos = _chartwidth + legendSize.Width - Math.Max(legendSize.Width, strSize.Width);
				gfx.DrawString(scenario.HorizontalName,GUIUtility.DefaultFont,CommonColors.Br_Black, pos, 0);
				tab.Chart.Chart.Width = w;
				tab.Chart.Chart.Height = h;
				bmp.Save(chartfile);
			}

			const int start = 2;
			Row row;
			row = ws.AddRow(start,1);
			row.AddCell(2,TableHeaderStyle,scenario.HorizontalName);
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", 6, row.RowIndex, _chartwidth + (int) legendSize.Width + 1, _chartheight);

			row = ws.AddRow(1,1);
			ws.SetColumnWidth(start,-1);
			row.AddCell(start,TableHeaderStyle,"Name");
			ws.SetColumnWidth(row.NextCell,-1);
			row.AddCell(row.NextCell,TableHeaderStyle,"Value");
			ws.SetColumnWidth(row.NextCell,-1);
			row.AddCell(row.NextCell,TableHeaderStyle,"Unit");
			foreach (PieData d in tab.Chart.Chart.Data) {
				row = ws.AddRow(1,1);
				row.AddCell(start,TableContentStyle,d.FormattedName);
				// A slice without a unit conversion is written with its raw value and an empty
				// unit cell.
				row.AddCell(row.NextCell,TableContentStyle,d.UnitConversion == null ? d.Value : d.UnitConversion.ConvertFromNative(d.Value));
				row.AddCell(row.NextCell,TableContentStyle,d.UnitConversion == null ? "" : d.UnitConversion.CurrentUnit);
			}
		}

		/// <summary>
		/// Draws the plant's units and pipes as a Sankey image for one scenario, then lists each
		/// pipe's native value with the chart's single unit.
		/// </summary>
		private void AddSankey(SankeyTab tab, Worksheet ws, SimRunMeta scenario, string tmpDir)
		{
			if (tab == null) return;
			string chartfile = Path.Combine(tmpDir, "chart.png");
			var vp = GSE.WorkingTable.GetPlantBoundaries();
			// The zoom maps half the plant width onto the chart width, and the height follows that
			// zoom. For a 2000×800 plant and chart width 600: imagewidth 1000, zoom 0.6, image
			// height 480, bitmap 600×481.
			float imagewidth = vp.Width*0.5f;
			float zoom;
			zoom = _chartwidth / imagewidth;
			float imageheight = vp.Height*zoom;
			// The +1 keeps the bitmap from losing the fractional pixel that the int cast drops.
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth, (int) imageheight + 1))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				PlantView view = new PlantView(GSE.WorkingTable);
				view.ScrollHorizontal = vp.Left*0.5f*zoom;
				view.ScrollVertical = vp.Top*zoom;
				view.Zoom = zoom;
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				tab.Chart.paintUnitsAndPipes(gfx,view);
				bmp.Save(chartfile);
			}
			const int start = 2;
			Row row;
			row = ws.AddRow(start,1);
			row.AddCell(2,TableHeaderStyle,scenario.HorizontalName);
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", 6, row.RowIndex, _chartwidth, (int) imageheight + 1);

			row = ws.AddRow(1,1);
			ws.SetColumnWidth(start,-1);
			row.AddCell(start,TableHeaderStyle,"Name");
			ws.SetColumnWidth(row.NextCell,-1);
			row.AddCell(row.NextCell,TableHeaderStyle,"Value");
			ws.SetColumnWidth(row.NextCell,-1);
			row.AddCell(row.NextCell,TableHeaderStyle,"Unit");
			foreach (KeyValuePair<Pipe,SankeyPipeData> kv in tab.Chart.PipeData) {
				row = ws.AddRow(1,1);
				row.AddCell(start,TableContentStyle,kv.Key.VisibleName);
				row.AddCell(row.NextCell,TableContentStyle,kv.Value.NativeValue);
				row.AddCell(row.NextCell,TableContentStyle,tab.Chart.MUnit);
			}
		}

		/// <summary>
		/// Writes one table per Sankey block for one scenario, listing inflows, outflows and
		/// balance for every displayed symbol, and places the drawn chart to the right of the
		/// widest table.
		/// </summary>
		private void AddBlockSankey(BlockSankeyTab tab, Worksheet ws, SimRunMeta scenario, string tmpDir)
		{
			if (tab == null) return;
			string chartfile = Path.Combine(tmpDir, "chart.png");
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth, _chartheight))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				tab.DrawChart(gfx,new System.Drawing.Rectangle(0,0,_chartwidth,_chartheight));
				bmp.Save(chartfile);
			}
			const int start = 2;
			Row row;
			row = ws.AddRow(start,1);
			row.AddCell(2,TableHeaderStyle,scenario.HorizontalName);
			int rownum = row.RowIndex;
			// maxx records the furthest NextCell reached by any block's header row. Because it is
			// known only after every block is written, the picture is added last, anchored on the
			// scenario title row.
			int maxx = 0;
			foreach (var block in tab.Blocks) {
				SankeyBlockInfo i = tab.GetBlockInfo(block);
				row = ws.AddRow(1,1);
				ws.SetColumnWidth(start,-1);
				row.AddCell(start,TableHeaderStyle,block.Name);
				ws.SetColumnWidth(row.NextCell,-1);
				row.AddCell(row.NextCell,TableHeaderStyle,"Name");
				foreach (var conn in block.Input) {
					ws.SetColumnWidth(row.NextCell,-1);
					row.AddCell(row.NextCell,TableHeaderStyle,"from " + conn.Key.Name);
				}
				foreach (var conn in block.Output) {
					ws.SetColumnWidth(row.NextCell,-1);
					row.AddCell(row.NextCell,TableHeaderStyle,"to " + conn.Key.Name);
				}
				ws.SetColumnWidth(row.NextCell,-1);
				row.AddCell(row.NextCell,TableHeaderStyle,"Balance");
				ws.SetColumnWidth(row.NextCell,-1);
				row.AddCell(row.NextCell,TableHeaderStyle,"Unit");
				maxx = Math.Max(maxx,row.NextCell);
				// Each symbol gets two rows: converted values, then the same entries as
				// percentages (Fraction × 100). Only entries whose Symbol matches are written, in
				// input, output, balance order, so the cells line up with the header only when
				// each connection has one matching entry.
				for (int index = 0; index < tab.SymbolsToShow.Count; index++) {
					string s = tab.SymbolsToShow[index].Symbol;
					row = ws.AddRow(1,1);
					row.AddCell(start,TableContentStyle,s);
					row.AddCell(row.NextCell,TableContentStyle,tab.SymbolsToShow[index].FormattedName);
					foreach (var e in i.Input) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.ConvertedValue);
					}
					foreach (var e in i.Output) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.ConvertedValue);
					}
					foreach (var e in i.Balance) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.ConvertedValue);
					}
					row.AddCell(row.NextCell,TableContentStyle,tab.SymbolsToShow[index].UnitConversion.CurrentUnit);
					row = ws.AddRow(1,1);
					row.AddCell(start,TableContentStyle,s+" %");
					row.AddCell(row.NextCell,TableContentStyle,tab.SymbolsToShow[index].FormattedName + " %");
					foreach (var e in i.Input) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.Fraction*100);
					}
					foreach (var e in i.Output) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.Fraction*100);
					}
					foreach (var e in i.Balance) {
						if (e.Symbol != s) continue;
						row.AddCell(row.NextCell,TableContentStyle,e.Fraction*100);
					}
					row.AddCell(row.NextCell,TableContentStyle,"%");
				}
				// Leaves one empty row between block tables.
				row = ws.AddRow(1,1);
			}
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", maxx, rownum, _chartwidth, _chartheight);
		}

		/// <summary>
		/// Copies an objective-function table as text: row 0 of every column becomes the header row
		/// and rows 1 onward become content, starting two rows down at column 2.
		/// </summary>
		private void AddObjFun(ITimeTableSource tab, Worksheet ws)
		{
			int cols = tab.ITTS_GetColumnCount();
			int rows = tab.ITTS_GetRowCount();

			ITimeTableColumn[] columns = new ITimeTableColumn[cols];
			for (int i = 0; i < cols; ++i) columns[i] = tab.ITTS_GetColumn(i);

			Row row;
			row = ws.AddRow(2, 2);
			for (int i = 0; i < cols; ++i) {
				int start = row.NextCell;
				ws.SetColumnWidth(start, -1);
				row.AddCell(start, TableHeaderStyle, columns[i].ITTC_GetString(0));
			}
			for (int j = 1; j < rows; ++j) {
				row = ws.AddRow(1, 2);
				for (int i = 0; i < cols; ++i)
					row.AddCell(row.NextCell, TableContentStyle, columns[i].ITTC_GetString(j));
			}
		}

		/// <summary>
		/// Writes a time or XY chart's data with every series merged onto a shared X column. The
		/// chart and its legend go to separate images placed right of the data.
		/// </summary>
		private void AddTimechart(TimeChart chart, Worksheet ws, string tmpDir)
		{
			System.Drawing.SizeF legendSize;
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(800, 600))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
				legendSize = chart.Legend.Size(gfx);
			string chartfile = Path.Combine(tmpDir, "chart.png");
			string legendfile = Path.Combine(tmpDir, "legend.png");
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth, _chartheight))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				float w = chart.Width;
				float h = chart.Height;
				chart.Width = _chartwidth;
				chart.Height = _chartheight;
				chart.Paint(gfx,0,0,0);
				chart.Width = w;
				chart.Height = h;
				bmp.Save(chartfile);
			}
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap((int) legendSize.Width + 1, (int) legendSize.Height + 1))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				chart.Legend.Paint(gfx,0,0,legendSize,false);
				bmp.Save(legendfile);
			}
			const int streams = 2;

			bool remains = true;
			int start = 2;

			// One iterator per (time line, scenario data) pair, in header order; a null iterator
			// means that series has no points left.
			var line = new List<(TimeLine, BlockListIterator<PointD>)>();
			Row row;
			// The first header row starts one column further right than r2 and r3, so each
			// scenario name sits above its series column and not above the X column that r2 and r3
			// start with.
			row = ws.AddRow(2, start + streams - 1);
			var r2 = ws.AddRow(1, start + streams - 2);
			var r3 = ws.AddRow(1, start + streams - 2);
			r2.AddCell(r2.NextCell, TableHeaderStyle, chart.XAxle);
			r3.AddCell(r3.NextCell, TableHeaderStyle, chart.XAxleConversion == null || chart.XAxleConversion.CurrentUnit == "?" ? "" : chart.XAxleConversion.CurrentUnit);
			foreach (TimeLine l in chart.TimeLines)
			{
				foreach (var l2 in l.Data)
				{
					line.Add((l, l2.Item2.Start));
					row.AddCell(row.NextCell, TableHeaderStyle, l2.Item1.HorizontalName);
					r2.AddCell(r2.NextCell, TableHeaderStyle, l.FormattedName);
					r3.AddCell(r3.NextCell, TableHeaderStyle, l.UnitConversion == null || l.UnitConversion.CurrentUnit == "?" ? "" : l.UnitConversion.CurrentUnit);
				}
			}
			// Both pictures go right of the last series column, anchored on the first header row,
			// with the legend four columns right of the chart's start.
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", r2.NextCell + 2, row.RowIndex, _chartwidth, _chartheight);
			ws.AddPicture(Path.Combine(tmpDir, "legend.png"), "legend", r2.NextCell + 6, row.RowIndex, (int) legendSize.Width + 1, (int) legendSize.Height + 1);

			// Each pass writes one row at the smallest current X over all live series. A series
			// whose point has exactly that X writes its Y and advances; the others write an empty
			// cell. With series A at X 0, 1, 2 and B at 0, 2, the rows are X=0: A, B; X=1: A,
			// blank; X=2: A, B. Rows come out in ascending X only when each series is ordered by
			// X.
			while (remains)
			{
				remains = false;
				// X values are compared in native units and converted only for display, so unit
				// conversion cannot affect the merge.
				double nextX = double.PositiveInfinity;
				for (int i = 0; i < line.Count; ++i)
				{
					if (line[i].Item2 == null) continue;
					remains = true;
					if (nextX > line[i].Item2.Value.X) nextX = line[i].Item2.Value.X;
				}
				if (!remains) break;
				Row r = ws.AddRow(1, start + streams - 2);
				double rowX = chart.XAxleConversion == null ? nextX : chart.XAxleConversion.ConvertFromNative(nextX);
				r.AddCell(r.NextCell, TableContentStyle, rowX);
				for (int i = 0; i < line.Count; ++i)
				{
					// The X of a live point can only equal or exceed nextX, since nextX is the
					// minimum, so a greater X means the point waits for a later row.
					if (line[i].Item2 == null || line[i].Item2.Value.X > nextX)
					{
						r.AddCell(r.NextCell, TableContentStyle, "");
						continue;
					}
					double lineY = (line[i].Item1 != null && line[i].Item1.UnitConversion != null) ? line[i].Item1.UnitConversion.ConvertFromNative(line[i].Item2.Value.Y) : line[i].Item2.Value.Y;
					r.AddCell(r.NextCell, TableContentStyle, lineY);
					line[i] = (line[i].Item1, line[i].Item2.Next);
				}
			}
		}

		/// <summary>
		/// Writes SPA data with a separate X/Y column pair per scenario instead of a merged X
		/// column, and renders chart and legend into one image.
		/// </summary>
		private void AddSPA(SPATab chart, Worksheet ws, string tmpDir)
		{
			System.Drawing.SizeF legendSize;
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(800, 600))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
				legendSize = chart.Chart.Legend.Size(gfx);
			string chartfile = Path.Combine(tmpDir, "chart.png");
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(_chartwidth + (int) legendSize.Width + 1, _chartheight))
			using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp)) {
				gfx.FillRectangle(CommonColors.Br_Back,0,0,bmp.Width,bmp.Height);
				float w = chart.Chart.Width;
				float h = chart.Chart.Height;
				chart.Chart.Width = _chartwidth;
				chart.Chart.Height = _chartheight;
				chart.Chart.Paint(gfx,0,0,0);
				chart.Chart.Legend.Paint(gfx,_chartwidth,DPI.DefaultFontHeight*1.5f,legendSize,false);
				chart.Chart.Width = w;
				chart.Chart.Height = h;
				bmp.Save(chartfile);
			}
			const int streams = 2;

			bool remains = true;
			int start = 2;

			var line = new List<BlockListIterator<PointD>>();
			Row row;
			row = ws.AddRow(2, start + streams - 2);
			var r2 = ws.AddRow(1, start + streams - 2);
			var r3 = ws.AddRow(1, start + streams - 2);
			// Per scenario: the name plus an empty cell in the first header row, axis and line
			// names in the second, units in the third, where a "?" unit shows as empty.
			foreach (var l2 in chart.Line.Data)
			{
				line.Add(l2.Item2.Start);
				row.AddCell(row.NextCell, TableHeaderStyle, l2.Item1.HorizontalName);
				row.AddCell(row.NextCell, TableHeaderStyle, "");
				r2.AddCell(r2.NextCell, TableHeaderStyle, chart.Chart.XAxle);
				r2.AddCell(r2.NextCell, TableHeaderStyle, chart.Line.FormattedName);
				r3.AddCell(r3.NextCell, TableHeaderStyle, chart.Chart.XAxleConversion == null || chart.Chart.XAxleConversion.CurrentUnit == "?" ? "" : chart.Chart.XAxleConversion.CurrentUnit);
				r3.AddCell(r3.NextCell, TableHeaderStyle, chart.Line.UnitConversion == null || chart.Line.UnitConversion.CurrentUnit == "?" ? "" : chart.Line.UnitConversion.CurrentUnit);
			}
			ws.AddPicture(Path.Combine(tmpDir, "chart.png"), "chart", r2.NextCell + 2, row.RowIndex, _chartwidth + (int) legendSize.Width + 1, _chartheight);

			// Rows are written until every iterator is exhausted, and an exhausted series fills
			// its two cells with blanks. The loop always writes at least one row, which is empty
			// if no series has points.
			while (remains)
			{
				remains = false;
				var r = ws.AddRow(1, start + streams - 2);
				for (int i = 0; i < line.Count; ++i)
				{
					if (line[i] == null)
					{
						r.AddCell(r.NextCell, TableContentStyle, "");
						r.AddCell(r.NextCell, TableContentStyle, "");
					}
					else
					{
						double x = chart.Chart.XAxleConversion == null ? line[i].Value.X : chart.Chart.XAxleConversion.ConvertFromNative(line[i].Value.X);
						double y = chart.Line.UnitConversion == null ? line[i].Value.Y : chart.Line.UnitConversion.ConvertFromNative(line[i].Value.Y);
						r.AddCell(r.NextCell, TableContentStyle, x);
						r.AddCell(r.NextCell, TableContentStyle, y);
						line[i] = line[i].Next;
						// remains is decided after advancing, so a series that has just written
						// its last point does not by itself force another row.
						remains |= line[i] != null;
					}
				}
			}
		}

		/// <summary>
		/// Stores the engine's current value of p for scenario sc, creating the per-scenario map on
		/// first sight. A repeat call for the same pair overwrites the earlier entry.
		/// </summary>
		private void AddParameter(Dictionary<Parameter, Dictionary<SimRunMeta, string[]>> data, Parameter p, SimRunMeta sc)
		{
			if (!data.ContainsKey(p))
				data[p] = new Dictionary<SimRunMeta,string[]>();
			string o = GSE.Engine.Core.CSumo_Var_Get(p.SumoName);
			// Dimensioned parameters come back from the engine as one string split on ';' into
			// elements; scalars are kept as a one-element array.
			if (p.Rule.Dimensions.Count > 0) {
				data[p][sc] = o.Split(new char[] {';'});
			} else
				data[p][sc] = new string[] {o};
		}

		/// <summary>
		/// Records values for the global model's parameters first, then each unit's, using the
		/// engine state of the currently restored scenario.
		/// </summary>
		private void GatherModifiedParametersForScenario(Dictionary<Parameter, Dictionary<SimRunMeta, string[]>> data, SimRunMeta sc)
		{
			foreach (var tbl in GSE.WorkingTable.GlobalModel.Parameters.Tables) {
				foreach ( var param in tbl.Rows) {
					// A parameter is skipped only when it is at its default, not shown on the
					// simulate tab, and not yet recorded. Once any scenario records it, every
					// later call captures it as well.
					if (param.IsDefault(true) && !param.AvailableOnSimulateTab && !data.ContainsKey(param)) continue;
					AddParameter(data, param, sc);
				}
			}

			foreach (ProcUnit unit in GSE.WorkingTable.Units.Values) {
				foreach (var tbl in unit.Parameters.Tables)
				foreach (var param in tbl.Rows) {
					if (param.IsDefault(true) && !param.AvailableOnSimulateTab && !data.ContainsKey(param)) continue;
					AddParameter(data, param, sc);
				}
			}
		}

		/// <summary>
		/// Turns a title into a worksheet name: the characters in the set below become spaces, the
		/// result is cut to 25 characters, and repeated names get a counter.
		/// </summary>
		private string GetTabNameForString(string title)
		{
			char[] all = title.ToCharArray();
			for (int i = 0; i < all.Length; ++i) {
				// Excel rejects most of these characters in sheet names; "Flow: A/B" becomes "Flow
				// A B".
				if (@"\/[]!?*:".Contains(all[i])) all[i] = ' ';
			}
			title = new string(all);
			// Cutting to 25 characters leaves room for a " (n)" suffix within Excel's 31-character
			// sheet-name limit.
			if (title.Length > 25) title = title.Substring(0, 25);
			// Duplicates are detected case-insensitively. The first "Notes" is kept as is, and a
			// later "NOTES" becomes "NOTES (2)", because the counter starts at 1 and is raised
			// before use.
			string index = title.ToLowerInvariant();
			if (_tabnumbers.ContainsKey(index))
				return string.Format("{0} ({1})", title, ++_tabnumbers[index]);
			_tabnumbers[index] = 1;
			return title;
		}

		/// <summary>
		/// Checks writability by creating or overwriting the file at path and writing a line to it;
		/// any exception counts as not writable.
		/// </summary>
		private bool TestFileName(string path)
		{
			try {
				using (TextWriter writer = new StreamWriter(path))
				{
					writer.WriteLine("asd");
				}
				return true;
			} catch (Exception) { }
			return false;
		}

		private string GetFinalFilename(string path)
		{
			// A writable original path is used as is; numbering starts only when it cannot be
			// written.
			if (TestFileName(path)) return path;
			// "report.xlsx" becomes "report(1).xlsx", then "report(2).xlsx" and so on until one
			// can be written. A numbered name that does not exist yet and still cannot be written
			// means the folder itself cannot be written, and an IOException is thrown.
			string basefilename = path.Replace(".xlsx","");
			int i = 1;
			path = string.Format("{0}({1}).xlsx", basefilename, i);
			while (!TestFileName(path)) {
				if (!File.Exists(path)) throw new IOException("The report file cannot be written: " + path);
				++i;
				path = string.Format("{0}({1}).xlsx", basefilename, i);
			}
			return path;
		}
	}
}
