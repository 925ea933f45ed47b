using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sumo;
using Sumo.Engine;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Main;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using SumoGUITools.Support;
using Xunit;

namespace Tests.Sumo
{
    public class MonitorTests
    {
        /// <summary>
        /// Right-clicks a chart tab's header on the Monitor panel's strip, which selects it and
        /// opens the tab menu, and clicks the menu's item.
        /// </summary>
        internal static void TabMenu(int tab, string item)
        {
            var strip = GSE.OutputSetup.GetChartTabs();
            Rectangle header = strip.GetTabRect(tab);
            User.Call(strip, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, header.X + header.Width / 2, header.Y + header.Height / 2, 0));
            var menu = User.Get<ContextMenuStrip>(GSE.OutputSetup, "cm_tabs");
            Assert.True(menu.Visible, "tab menu on tab " + tab);
            User.Click(GSE.OutputSetup, item + "_Click");
            menu.Close();
        }

        /// <summary>
        /// M9: the output tree of the built model; the Monitor panel's eight add buttons; the
        /// tree's variables and a unit of the board dropped on the charts; a table shown on the
        /// pipes; a dynamic run feeding them; a line's settings taken, and undone once measured
        /// data has been imported; the x axis set; data and image exported; the chart layout
        /// saved, reopened (its pie painted) and saved again unchanged.
        /// </summary>
        public class Charts : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                GSE.Settings.INI.Values["OpenProjectInNewWindow"] = "false";
                var monitor = GSE.OutputSetup;
                Enter(form, DyTabNames.Monitor);
                WaitFor(() => GSE.Engine.Initialized && monitor.vtree.Enabled);
                monitor.vtree.OnQuickJump("2");
                var tank = Field<DisplayTreeNode>(monitor.vtree, "_fullselected");
                Result.Add("tree " + tank.GetText() + ": " + string.Join(",", tank.Children.Select(c => c.GetText())));

                foreach (string name in new[] { "bt_table", "bt_timechart", "bt_xychart", "bt_piechart", "bt_barchart", "bt_sankey", "bt_spa", "bt_blocksankey" })
                {
                    var button = Field<Control>(monitor, name);
                    int count = MainForm.CurrentProject.Results.Outputs.Count;
                    User.Mouse(Field<Control>(monitor, "tlp_buttons"), new Point(button.Left + button.Width / 2, button.Top + button.Height / 2));
                    WaitFor(() => MainForm.CurrentProject.Results.Outputs.Count > count, 5);
                }
                OutputTab[] tabs = MainForm.CurrentProject.Results.Outputs.ToArray();
                Result.Add("tabs " + string.Join(",", tabs.Select(t => t.Text)));

                Func<string, VariableItemsArgs> entry = name =>
                {
                    var items = new List<VariableItem>();
                    Call(monitor.vtree, "CreateVariables_Rec", tank.Children.Single(c => c.GetText() == name), items);
                    return new VariableItemsArgs(items);
                };
                var concentrations = entry("Initial concentrations");
                var unit = new DropDrawingboardObjectArgs(GSE.WorkingTable.Units[2]);
                var volume = new VariableItemsArgs(entry("Tank").Variables.Where(v => v.Symbol == "V").ToList());
                object[] drops = { volume, concentrations, concentrations, concentrations, unit, volume, unit, unit };
                Result.Add("drops " + string.Join(",", tabs.Zip(drops, (tab, dragged) => Drop(tab, dragged, new Point(tab.Width / 2, tab.Height / 2))).Distinct()));
                TabMenu(1, "mi_onpipes");
                Result.Add("on pipes " + (GSE.DrawingBoard.VariablesOnPipeLabels == tabs[0]) + " " + GSE.DrawingBoard.Popups.Count);

                int finished = 0;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) => finished++);
                Enter(form, DyTabNames.Simulate);
                Start(1);
                var time = (TimeChartTab)tabs[1];
                var table = (TableTab)tabs[0];
                bool ran = WaitFor(() => finished == 1, 20);
                Result.Add("run " + ran + " points " + string.Join(",", time.Chart.Chart.TimeLines.Select(l => l.Points.Count))
                    + " table " + string.Join(",", table.Chart.Rows.SelectMany(r => r.Cells.Values.Select(c => c.Value))));
                // A save during a run would wait on the core while the core's finish message
                // waits on the window.
                if (!ran)
                    return;
                Enter(form, DyTabNames.Monitor);

                // Its lines flat at 0, the time chart opens its own menu on a right-click off them,
                // and the menu's export writes the data.
                monitor.GetChartTabs().SelectTab(2);
                var menu = Field<ContextMenuStrip>(time.Chart, "cm");
                var lineMenu = Field<ContextMenuStrip>(time.Chart, "cm_timeline");
                User.Mouse(time.Chart, new Point(time.Chart.Width / 2, time.Chart.Height / 2), 3);
                WaitFor(() => menu.Visible || lineMenu.Visible, 5);
                string opened = "flat chart menu " + menu.Visible + ", line menu " + lineMenu.Visible;
                lineMenu.Close();
                string flat = Path.Combine(Root, "Flat.tsv");
                if (menu.Visible)
                {
                    User.AnswerFile(flat);
                    Field<ToolStripMenuItem>(time.Chart, "mi_exportdata").PerformClick();
                }
                Result.Add(opened + ", exported " + (File.Exists(flat) ? File.ReadAllLines(flat).Length : 0));

                // A line's settings taken with OK from the menu of its legend row.
                RectangleF row = time.Chart.Chart.TimeLines[0].LegendPosition;
                User.Mouse(time.Chart, new Point((int)(row.X + row.Width / 2), (int)(row.Y + row.Height / 2)), 3);
                WaitFor(() => lineMenu.Visible, 5);
                User.Answer(window =>
                {
                    if (!(window is LineSettingsForm))
                        return false;
                    ((Button)window.Controls.Find("bt_ok", true).Single()).PerformClick();
                    return true;
                });
                Choose(Field<ToolStripMenuItem>(time.Chart, "mi_settings"));
                var settings = UndoManager.Instance.LastExecutedCommand;

                ClipboardWrapper.SetText("time\tLab S_S\nd\tg/m3\n0\t5\n0.5\t6\n");
                User.Answer(window =>
                {
                    User.Click(window.Controls.Find("dif_import", true).Single(), "bt_paste_Click");
                    ((Button)window.Controls.Find("bt_ok", true).Single()).PerformClick();
                    return true;
                });
                TabMenu(2, "mi_import");
                Result.Add("measured " + string.Join(",", time.Chart.Chart.TimeLines.Select(l => l.Name + ":" + l.Points.Count)));
                // The settings undone on the chart that has gained the measured line since, past
                // Edit › Undo's licence check as the other undo steps here.
                settings.Undo();
                Result.Add("settings " + settings.GetType().Name + " undone, lines " + time.Chart.Chart.TimeLines.Count);

                // Measured data imported into the table shown on the pipes: a row that names no
                // model variable.
                ClipboardWrapper.SetText("Symbol\tLab\tUnit\nCOD\t300\tg/m3\n");
                User.Answer(window =>
                {
                    User.Click(window, "bt_paste_Click");
                    ((Button)window.Controls.Find("bt_ok", true).Single()).PerformClick();
                    return true;
                });
                TabMenu(1, "mi_import");
                Result.Add("table measured " + string.Join(",", table.Chart.Rows.Select(r => (r.Variable == null ? r.FormattedName : r.Variable.Symbol) + ":" + string.Join("+", r.Cells.Values.Select(c => c.Value)))));

                User.Answer(window =>
                {
                    ((CheckBox)window.Controls.Find("cb_max", true).Single()).Checked = true;
                    ((NumericUpDown)window.Controls.Find("nud_max", true).Single()).Value = 12;
                    ((ComboBox)window.Controls.Find("cb_unit", true).Single()).SelectedItem = "h";
                    ((Button)window.Controls.Find("bt_ok", true).Single()).PerformClick();
                    return true;
                });
                User.Click(time.Chart, "mi_x_settings_Click");
                Result.Add("x axis " + time.Chart.Chart.MaxX + " " + time.Chart.Chart.XAxleConversion.CurrentUnit + " " + time.Chart.Chart.AutoXMax);

                string data = Path.Combine(Root, "Timechart.tsv"), image = Path.Combine(Root, "Timechart.png");
                User.AnswerFile(data);
                User.Click(time.Chart, "mi_exportdata_Click");
                User.AnswerFile(image);
                User.Click(time.Chart, "mi_exportImage_Click");
                string[] lines = File.ReadAllLines(data);
                using (var png = System.Drawing.Image.FromFile(image))
                    Result.Add("exported " + lines.Length + " " + lines[1] + " | " + lines[2] + " | " + lines[3] + ", image " + (png.Width > time.Chart.Width));

                string file = Path.Combine(Root, "Charts.mizu"), again = Path.Combine(Root, "Again.mizu");
                User.AnswerFile(file);
                User.Click(form, "mi_saveAs_Click");
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None && File.Exists(file), 20);
                int loads = User.Get<int>(form, "_lcount");
                User.AnswerFile(file);
                User.Click(form, "mi_openProject_Click");
                WaitFor(() => User.Get<int>(form, "_lcount") > loads && !User.Get<bool>(form, "_loadingFile"));
                tabs = MainForm.CurrentProject.Results.Outputs.ToArray();
                time = (TimeChartTab)tabs[1];
                Result.Add("reopened " + string.Join(",", tabs.Select(t => t.Text)) + " " + string.Join(",", time.Chart.Chart.TimeLines.Select(l => l.Name + ":" + l.Points.Count))
                    + " " + time.Chart.Chart.XAxleConversion.CurrentUnit + " on pipes " + (GSE.DrawingBoard.VariablesOnPipeLabels == tabs[0]) + " " + GSE.DrawingBoard.Popups.Count);
                // The charts of the closed project are gone; the reopened pie still paints.
                var pie = (PieChartTab)tabs[3];
                using (var bitmap = new Bitmap(200, 200))
                using (var graphics = Graphics.FromImage(bitmap))
                    pie.Chart.Chart.Paint(graphics, 0, 0);
                Result.Add("pie of " + pie.Chart.Chart.Data.Count + " painted");
                User.AnswerFile(again);
                User.Click(form, "mi_saveAs_Click");
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None && File.Exists(again), 20);
                Result.Add("layout " + Layout(file) + ", saved again " + (Layout(again) == Layout(file)));
            }

            /// <summary>Each saved chart tab with the number of times it names the tank.</summary>
            static string Layout(string archive) => string.Join(",", Regex.Matches(User.Text(archive, "sumoproject.proj"), @"<(\w+tab) .*?</\1>", RegexOptions.Singleline)
                .Cast<Match>().Select(m => m.Groups[1].Value + " " + Regex.Matches(m.Value, "Tank1|pu=\"2\"|sumosymbol=\"V\"").Count));
        }

        [Fact]
        public void ChartsAddedOnTheMonitorPanelAreFedByARunExportedSavedAndReopened()
        {
            Assert.Equal(new[] {
                "tree Tank1: in,ras,out,Tank,Initial concentrations,Process rates,Flows,Mass balances,Liquid volume",
                "tabs Table,Timechart,Xychart,Piechart,Barchart,Sankey,Spa,Blocksankey",
                "drops True",
                "on pipes True 4",
                "run True points 25,25 table 1000",
                "flat chart menu True, line menu False, exported 28",
                "measured Sumo__Plant__Tank1__S_S:25,Sumo__Plant__Tank1__X_B:25,Lab S_S:2",
                "settings CommandCopyTimechartSettings undone, lines 3",
                "table measured V:1000+NaN,Measured COD:NaN+300",
                "x axis 12 h None",
                "exported 28 Time \tS_S (Tank1)\tX_B (Tank1)\tLab S_S | h\tg/m3\tg/m3\tg/m3 | 0\t0\t0\t5, image True",
                "reopened Table,Timechart,Xychart,Piechart,Barchart,Sankey,Spa,Blocksankey Sumo__Plant__Tank1__S_S:25,Sumo__Plant__Tank1__X_B:25,Lab S_S:2 h on pipes True 4",
                "pie of 2 painted",
                "layout tabletab 4,timecharttab 4,xycharttab 4,piecharttab 4,barcharttab 2,sankeytab 1,spatab 1,blocksankeytab 1, saved again True" },
                SumoJob.Start<Charts>());
        }

        /// <summary>
        /// The Monitor panel's tab rules: a drop on the tab strip makes a table of what was
        /// dropped; a rename is committed by Enter, and a blank name or Escape keeps the old one;
        /// a clone copies the chart; a deleted tab comes back on undo, at the end; a tab dragged
        /// to the front reorders the project's outputs, which the frozen fake page stays out of;
        /// a deleted unit's series leave the cloned time and XY charts as they leave the charts.
        /// </summary>
        public class Tabs : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var monitor = GSE.OutputSetup;
                var strip = monitor.GetChartTabs();
                Enter(form, DyTabNames.Monitor);
                WaitFor(() => GSE.Engine.Initialized);
                Drop(strip, new DropDrawingboardObjectArgs(GSE.WorkingTable.Units[2]), new Point(strip.Width / 2, strip.Height / 2));
                User.Click(monitor, "bt_timechart_Click");
                Func<string> tabs = () => string.Join(",", strip.TabPages.Skip(1).Select(t => t.ITCPage_Text + (t is TableTab table ? ":" + string.Join("+", table.Chart.Columns.Select(c => c.Title)) : "")));
                Result.Add("dropped " + tabs());

                var name = Field<TextBox>(monitor, "tb_renametab");
                foreach (var (text, key) in new[] { (" ", '\r'), ("Tank", (char)27), ("Tank", '\r') })
                {
                    TabMenu(1, "mi_rename");
                    bool shown = name.Visible;
                    name.Text = text;
                    Call(name, "OnKeyPress", new KeyPressEventArgs(key));
                    Result.Add("rename '" + text + "' " + (int)key + " " + shown + " " + name.Visible + " " + tabs());
                }

                TabMenu(1, "mi_clone");
                Result.Add("cloned " + tabs() + " selected " + strip.SelectedIndex);
                TabMenu(1, "mi_delete");
                Result.Add("deleted " + tabs());
                // Edit › Undo asks the core's licence first, which the stand-in refuses.
                UndoManager.Instance.LastExecutedCommand.Undo();
                Result.Add("undone " + tabs() + " outputs " + string.Join(",", MainForm.CurrentProject.Results.Outputs.Select(t => t.Text)));

                // The last tab dragged in front of the first, past the frozen fake page.
                Rectangle from = strip.GetTabRect(3), to = strip.GetTabRect(1);
                Raise(strip, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X + from.Width / 2, from.Y + from.Height / 2, 0));
                Raise(strip, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X + 1, to.Y + to.Height / 2, 0));
                Raise(strip, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X + 1, to.Y + to.Height / 2, 0));
                Result.Add("reordered outputs " + string.Join(",", MainForm.CurrentProject.Results.Outputs.Select(t => t.Text)));

                // A time and an XY chart of the tank, each cloned: deleting the tank on the board
                // takes its series off the clones as off the charts.
                User.Click(monitor, "bt_xychart_Click");
                var tank = new VariableItemsArgs(new List<VariableItem> { VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Plant__Tank1__S_S") });
                foreach (var chart in strip.TabPages.OfType<OutputTab>().Where(t => t is TimeChartTab || t is XYChartTab).ToList())
                {
                    int index = strip.TabPages.IndexOf(chart);
                    strip.SelectTab(index);
                    Drop(chart, tank, new Point(chart.Width / 2, chart.Height / 4));
                    TabMenu(index, "mi_clone");
                }
                Func<string> series = () => string.Join(",", strip.TabPages.Select(t => t is TimeChartTab time ? time.Chart.Chart.TimeLines.Count.ToString() : t is XYChartTab xy ? xy.Chart.Chart.TimeLines.Count.ToString() : null).Where(n => n != null));
                Result.Add("chart series " + series());
                Enter(form, DyTabNames.DrawingBoard);
                GSE.DrawingBoard.PlantView.ClearUnitSelection();
                GSE.DrawingBoard.PlantView.AddUnitToSelection(GSE.WorkingTable.Units[2]);
                User.Click(form, "mi_delete_Click");
                Result.Add("tank deleted " + !GSE.WorkingTable.Units.ContainsKey(2) + ", chart series " + series());
            }
        }

        [Fact]
        public void ChartTabsAreDroppedRenamedClonedDeletedAndUndone()
        {
            Assert.Equal(new[] {
                "dropped Table:Tank1,Timechart",
                "rename ' ' 13 True False Table:Tank1,Timechart",
                "rename 'Tank' 27 True False Table:Tank1,Timechart",
                "rename 'Tank' 13 True False Tank:Tank1,Timechart",
                "cloned Tank:Tank1,Timechart,Tank:Tank1 selected 3",
                "deleted Timechart,Tank:Tank1",
                "undone Timechart,Tank:Tank1,Tank:Tank1 outputs Timechart,Tank,Tank",
                "reordered outputs Tank,Timechart,Tank",
                "chart series 1,1,1,1",
                "tank deleted True, chart series 0,0,0,0" }, SumoJob.Start<Tabs>());
        }
    }
}
