/*
 * Drives the main window's input side through PanelJob: plant-wide equation tabs, controllers and
 * calcs, constant and dynamic inputs, array and matrix parameters, a plant time table, loop
 * breaking and unit conversion. Each nested job runs through PanelJob.Outcome and appends strings
 * to Result as it goes. The Fact beside it compares that list with its expected array, so any
 * change in a job's order or wording changes the expected lines. Select and DropOn reproduce a
 * click on the board and a drag onto an equation area. ControlConflictsLastAsLongAsTheirOwners
 * instead tests ControlData directly with no window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ionic.Zip;
using Sumo;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Main;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using SumoXMLDebugger;
using Xunit;

namespace Tests.Sumo
{
    public class InputTests
    {
        /// <summary>Selects a unit on the drawing board as a click on it does.</summary>
        static ProcUnit Select(string name)
        {
            // Single throws when no unit, or more than one, has this name, so a renamed or
            // duplicated unit fails the job here.
            var unit = GSE.WorkingTable.Units.Values.Single(u => u.Name == name);
            var view = GSE.DrawingBoard.PlantView;
            // The old selection is cleared and the new one set before the change event is raised
            // last, so listeners see only this unit.
            view.ClearUnitSelection();
            view.Selected = unit;
            view.AddUnitToSelection(unit);
            view.Ev_SelectionChanged(true);
            return unit;
        }

        /// <summary>
        /// Returns the core's text form, which the facts compare as text, for example "1500" for a
        /// scalar or "1;2.5;1" for an array.
        /// </summary>
        static string Core(string variable) => GSE.Engine.Core.CSumo_Var_Get(variable);

        /// <summary>
        /// Shows the plant-wide tab and drops what the drawing board's drag carries (a unit or a
        /// port) on the middle of an area of its equation, where the chart's last paint placed it.
        /// </summary>
        static void DropOn(GeneralEquationTab tab, IEqElement area, DropDrawingboardObjectArgs dragged)
        {
            // The page index in tc is taken to be the tab's position in GetEquationPages.
            User.Get<DyPanelTC>(GSE.PlantWide, "tc").SelectTab(GSE.PlantWide.GetEquationPages().IndexOf(tab), false);
            // Refresh paints the chart now, so the registered areas hold current rectangles before
            // one is looked up.
            tab.Chart.Refresh();
            // First throws when the element was never registered by the paint, for example when it
            // is not drawn on this tab.
            Rectangle place = User.Get<List<KeyValuePair<Rectangle, IEqElement>>>(tab.Chart, "_registeredAreas").First(a => a.Value == area).Key;
            // Drop returns false when OnDragOver leaves the effect at None; Expect turns that into
            // a failed job naming the tab.
            PanelJob.Expect(PanelJob.Drop(tab.Chart, dragged, new Point(place.X + place.Width / 2, place.Y + place.Height / 2)), tab.Title + " takes the drop");
        }

        /// <summary>Opens the plant-wide tab's menu on its header and clicks the item.</summary>
        static void TabMenu(GeneralEquationTab tab, string item)
        {
            var tc = User.Get<DyPanelTC>(GSE.PlantWide, "tc");
            Rectangle header = tc.GetTabRect(GSE.PlantWide.GetEquationPages().IndexOf(tab));
            // A right press raises MouseDown, MouseClick and MouseUp but no Click; Choose then
            // requires the menu item to be shown and enabled.
            PanelJob.Press(tc, new Point(header.X + header.Width / 2, header.Y + header.Height / 2), MouseButtons.Right);
            PanelJob.Choose(User.Get<ToolStripItem>(GSE.PlantWide, item));
        }

        /// <summary>
        /// M5: the plant-wide tab's buttons add equation tabs of each scheme, named by the scheme
        /// and the smallest free number; units and ports dropped on each tab, with the variables
        /// its scheme asks of the shipped units, are built into the model, whose code reads only
        /// variables it defines; a tab is renamed and deleted, and the deletion undone.
        /// </summary>
        public class PlantWide : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                // The tab is entered first, so the panel's buttons pass Press's check that they
                // are shown, enabled and inside MainForm.
                Enter(form, DyTabNames.PlantWide);
                var panel = GSE.PlantWide;
                // The panel's code takes the SRT button out of its layout, so no control raises
                // its click.
                Call(panel, "bt_srt_Click", null, EventArgs.Empty);
                // bt_sum appears twice; the second press adds Sum2, because names take the
                // smallest free number, giving the expected order SRT1, HRT1, Sum1, Ratio1, Map1,
                // FlowDependence1, Sum2, AdvRatio1.
                foreach (var button in new[] { "bt_hrt", "bt_openMath", "bt_sum", "bt_ratio", "bt_map", "bt_flowdep", "bt_sum", "bt_advratio" })
                    Press(Field<Control>(panel, button));
                // Each tab is described as "Title:Scheme", for example "Ratio1:RATIO".
                Func<string> tabs = () => string.Join(",", panel.GetEquationPages().Select(t => t.Title + ":" + t.Chart.Scheme));
                Result.Add(tabs());

                // Lookups go by current title, so Sum1 is captured in sum before the rename, after
                // which "Sum1" no longer finds it.
                Func<string, GeneralEquationTab> tab = title => panel.GetEquationPages().First(t => t.Title == title);
                Func<string, ProcUnit> unit = name => GSE.WorkingTable.Units.Values.Single(u => u.Name == name);
                var sum = tab("Sum1");
                DropOn(sum, sum.Chart.RootElement, new DropDrawingboardObjectArgs(unit("Tank1")));
                // Picks the symbol "Q" in the tab's first variable choice after the unit drop has
                // filled that choice.
                sum.VariableChoices[0].Action("Q");
                // The root element is cast to the scheme's equation type to reach its drop areas:
                // numerator (Upper) and denominator (Lower).
                var hrt = (EqRatiodDivision)tab("HRT1").Chart.RootElement;
                DropOn(tab("HRT1"), hrt.Upper, new DropDrawingboardObjectArgs(unit("Tank1")));
                DropOn(tab("HRT1"), hrt.Lower, new DropDrawingboardObjectArgs(unit("Influent1")));
                var ratio = (EqDivision)tab("Ratio1").Chart.RootElement;
                DropOn(tab("Ratio1"), ratio.Upper, new DropDrawingboardObjectArgs(unit("Settler1")));
                DropOn(tab("Ratio1"), ratio.Lower, new DropDrawingboardObjectArgs(unit("Influent1")));
                var map = (EqMap)tab("Map1").Chart.RootElement;
                DropOn(tab("Map1"), map.Source, new DropDrawingboardObjectArgs(unit("Influent1")));
                DropOn(tab("Map1"), map.Targets, new DropDrawingboardObjectArgs(unit("Tank1")));
                tab("Map1").VariableChoices[1].Action("V");
                var flow = (EqFlowDependence)tab("FlowDependence1").Chart.RootElement;
                DropOn(tab("FlowDependence1"), flow.Calculated, new DropDrawingboardObjectArgs(unit("Settler1")));
                // Connectors[0] drops a port of Influent1 rather than the unit itself.
                DropOn(tab("FlowDependence1"), flow.Base, new DropDrawingboardObjectArgs(unit("Influent1").Connectors[0]));
                var advanced = (EqDivision)tab("AdvRatio1").Chart.RootElement;
                // AdvRatio's root divides two subtractions; only the Upper area of each is filled.
                DropOn(tab("AdvRatio1"), ((EqSubtraction)advanced.Upper).Upper, new DropDrawingboardObjectArgs(unit("Tank1")));
                DropOn(tab("AdvRatio1"), ((EqSubtraction)advanced.Lower).Upper, new DropDrawingboardObjectArgs(unit("Influent1")));
                // SRT1 and Sum2 got no drops, so the expected list of working tabs leaves them
                // out.
                Result.Add("working " + string.Join(",", panel.GetEquationPages().Where(t => t.Chart.RootElement.IsWorking()).Select(t => t.Title)));

                TabMenu(sum, "mi_rename");
                var rename = Field<TextBox>(panel, "tb_renametab");
                rename.Text = "Total flow";
                Raise(rename, "OnKeyPress", new KeyPressEventArgs('\r'));
                // The title becomes "Total flow" while SumoName stays "Sum1", so the model
                // variable's name does not follow the rename.
                Result.Add("renamed " + sum.Title + ", model name " + sum.SumoName);

                TabMenu(tab("Ratio1"), "mi_delete");
                // Deleting Ratio1 takes the count from 8 to 7.
                Result.Add("deleted " + !tabs().Contains("Ratio1:RATIO") + ", " + panel.GetEquationPages().Count + " tabs");
                // The last command executed with a null context is the delete, and undoing it
                // restores Ratio1 and the count of 8.
                UndoManager.Instance.GetLastExecutedInContext(null).Undo();
                Result.Add("undone " + tabs().Contains("Ratio1:RATIO") + ", " + panel.GetEquationPages().Count + " tabs");

                // Of the five names checked, Sum2 got no drop and is expected to be absent from
                // the core.
                Result.Add("built " + BuildAndLoad(form) + ", core holds " + string.Join(",", new[] { "HRT1", "Sum1", "Ratio1", "AdvRatio1", "Sum2" }.Where(v => GSE.Engine.Variables.ContainsKey("Sumo__Plant__" + v))));
                var xml = new SumoXML();
                xml.Load(MainForm.CurrentProject.ModelXmlPath);
                foreach (var v in new[] { "HRT1", "Sum1", "Ratio1", "AdvRatio1", "Tank1__V", "Settler1__Q_uf" })
                    Result.Add(v + " reads " + string.Join(",", xml.Variables["Sumo__Plant__" + v].OnLeftSide.SelectMany(e => e.RightSide).Select(r => r.FullName.Replace("Sumo__Plant__", "")).Distinct()));
                // Role "MISSING" is expected on no variable, so the list after "missing " is
                // empty.
                Result.Add("missing " + string.Join(",", xml.Variables.Values.Where(v => v.Role == "MISSING").Select(v => v.FullName)));
            }
        }

        [Fact]
        public void PlantWideTabsAreAddedBuiltRenamedAndDeleted()
        {
            Assert.Equal(new[] {
                "SRT1:SRT,HRT1:HRT,Sum1:SUM,Ratio1:RATIO,Map1:MAP,FlowDependence1:FLOWDEPENDENCE,Sum2:SUM,AdvRatio1:ADVRATIO",
                "working HRT1,Sum1,Ratio1,Map1,FlowDependence1,AdvRatio1",
                "renamed Total flow, model name Sum1",
                "deleted True, 7 tabs",
                "undone True, 8 tabs",
                "built True, core holds HRT1,Sum1,Ratio1,AdvRatio1",
                "HRT1 reads Tank1__L_V,param__HRT1_ratio,Influent1__out__Q",
                "Sum1 reads Tank1__Q",
                "Ratio1 reads Settler1__Q,Influent1__param__Q",
                "AdvRatio1 reads Tank1__Q,Influent1__param__Q",
                "Tank1__V reads Influent1__param__Q",
                "Settler1__Q_uf reads param__FlowDependence1_min,param__FlowDependence1_max,param__FlowDependence1_prop,Influent1__out__Q,Settler1__param__Q_uf",
                "missing " }, PanelJob.Outcome<PlantWide>());
        }

        /// <summary>
        /// M5: the Controllers and Calculations buttons list the plant-wide units of those kinds;
        /// a controller and a calc placed from them get their tabs, are tied to the variables
        /// dropped on their MV and CV areas, and are built into the loaded model.
        /// </summary>
        public class Controllers : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                Enter(form, DyTabNames.PlantWide);
                var panel = GSE.PlantWide;
                // Presses the Controllers or Calcs toggle, records the names of the visible
                // buttons of that kind, and returns the only button; Single fails if there are
                // more.
                Func<string, SimulateButton> open = kind =>
                {
                    Press(Field<Control>(panel, "bt_open" + kind));
                    var buttons = Field<List<SimulateButton>>(panel, kind == "Controllers" ? "_controllerButtons" : "_calcButtons");
                    Result.Add(kind + " " + string.Join(",", buttons.Where(b => b.Visible).Select(b => ((ProcUnit)b.Tag).Shared.CompName)));
                    return buttons.Single();
                };
                // Pressing the returned button places the unit; the controller's tab is then
                // tabs[0] and the calc's tabs[1].
                Press(open("Controllers"));
                Press(open("Calcs"));
                var tabs = panel.GetEquationPages();
                Action<int, EqDropArea, string> drop = (tab, area, unit) => DropOn(tabs[tab], area, new DropDrawingboardObjectArgs(GSE.WorkingTable.Units.Values.Single(u => u.Name == unit)));
                Action<int, int, int, int> choose = (tab, choice, category, symbol) =>
                {
                    Field<DyPanelTC>(panel, "tc").SelectTab(tab, false);
                    var chart = tabs[tab].Chart;
                    var entry = ((List<GeneralEquation.GUIChoiceEntry>)chart.GetType().GetProperty("GUIChoiceEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart))[choice];
                    entry.ComboBox.SelectedIndex = category;
                    entry.ComboBox2.SelectedIndex = symbol;
                };
                var controller = (EqController)tabs[0].Chart.RootElement;
                drop(0, controller.MV, "Influent1");
                drop(0, controller.CV, "Tank1");
                // Tab 0, first choice, category 1, symbol 0: the expected line "PIcontroller1__CV
                // reads Tank1__S_S" ties the controller's CV to Tank1's S_S.
                choose(0, 0, 1, 0);
                drop(1, ((EqCalc)tabs[1].Chart.RootElement).CV, "Tank1");
                // Same category but symbol 1, which the expected "Runningaverage1__CV reads
                // Tank1__X_B" ties to X_B.
                choose(1, 0, 1, 1);
                Result.Add(string.Join(",", tabs.Select(t => t.Title + ":" + t.Chart.Scheme + " " + t.Chart.RootElement.IsWorking())));

                Result.Add("built " + BuildAndLoad(form) + ", core holds " + string.Join(",", new[] { "PIcontroller1__MV", "Runningaverage1__Avg" }.Where(v => GSE.Engine.Variables.ContainsKey("Sumo__Plant__" + v))));
                var xml = new SumoXML();
                xml.Load(MainForm.CurrentProject.ModelXmlPath);
                // The chain traced here runs Influent1__out__Q from Influent1__Q, and Influent1__Q
                // from PIcontroller1__MV, so the controller's output drives the influent flow.
                foreach (var v in new[] { "Influent1__out__Q", "Influent1__Q", "PIcontroller1__MV", "PIcontroller1__CV", "Runningaverage1__CV" })
                    Result.Add(v + " reads " + string.Join(",", xml.Variables["Sumo__Plant__" + v].OnLeftSide.SelectMany(e => e.RightSide).Select(r => r.FullName.Replace("Sumo__Plant__", "")).Distinct()));
            }
        }

        [Fact]
        public void ControllerAndCalcTabsAreTiedToVariablesAndBuilt()
        {
            Assert.Equal(new[] {
                "Controllers PI controller",
                "Calcs Running average",
                "PI controller:CONTROLLER True,Running average:CALCULATION True",
                "built True, core holds PIcontroller1__MV,Runningaverage1__Avg",
                "Influent1__out__Q reads Influent1__Q",
                "Influent1__Q reads PIcontroller1__MV",
                "PIcontroller1__MV reads PIcontroller1__param__MV0,PIcontroller1__param__K,PIcontroller1__param__SP,PIcontroller1__CV,PIcontroller1__I",
                "PIcontroller1__CV reads Tank1__S_S",
                "Runningaverage1__CV reads Tank1__X_B" }, PanelJob.Outcome<Controllers>());
        }

        /// <summary>A tab that owns a unit's parameter; map tabs own it uniquely.</summary>
        class Owner : IEqMarkOwner
        {
            /// <summary>
            /// Only IsUnique matters to the conflict rule; the other members return fixed empty
            /// values.
            /// </summary>
            readonly bool _unique;
            public Owner(bool unique) { _unique = unique; }
            public bool IsUnique() => _unique;
            public string GetBlameName() => "";
            public bool GetActive() => false;
            public void SetActive(bool active) { }
            public ProcUnit GetManipulatedUnit() => null;
            public string GetManipulatedSymbol() => "";
        }

        /// <summary>
        /// The ownership rule M5's tabs rest on: a parameter is in conflict while a unique owner
        /// shares it with another owner, and the conflict ends with its owners removed in any
        /// order.
        /// </summary>
        [Fact]
        public void ControlConflictsLastAsLongAsTheirOwners()
        {
            // Conversion is initialised with an empty map before ControlData is used, as in
            // ANameStepsUpNoFurtherThanItsNamespaces.
            HumanToAsciiConversion.Init(new SystemCode { SumoConv = new Dictionary<string, string>() });
            var data = new ControlData();
            Owner map1 = new Owner(true), map2 = new Owner(true), map3 = new Owner(true), sum = new Owner(false);
            var conflicted = new List<bool>();
            // Trace: map1 alone, false; plus map2, true; plus map3, true; minus map1, true with
            // map2 and map3 left; minus map2, false with map3 alone; plus map1, true; plus sum,
            // true; minus map3, true, since unique map1 shares with sum; minus sum, false.
            foreach (var step in new (bool add, Owner owner)[] { (true, map1), (true, map2), (true, map3), (false, map1), (false, map2),
                (true, map1), (true, sum), (false, map3), (false, sum) })
            {
                if (step.add)
                    data.Add("V", step.owner);
                else
                    data.Remove("V", step.owner);
                // Conflicted is read after every step, giving one entry per step, nine in all.
                conflicted.Add(data.Conflicted);
            }
            Assert.Equal(new[] { false, true, true, true, false, true, true, true, false }, conflicted);
        }

        /// <summary>
        /// M6: constant inputs of a unit selected on the board are edited, copied and pasted in
        /// its parameter table and reset to default, each reaching the loaded model; a time table
        /// pasted on the dynamic page gets interpolation and a cycle, is loaded into the core at
        /// the next run, then disabled and deleted.
        /// </summary>
        public class Inputs : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                // The model is built and loaded first so each edit can be read back from the core.
                BuildAndLoad(form);
                Enter(form, DyTabNames.Input);
                var influent = Select("Influent1");
                var constants = GSE.InputConstants;
                // In this grid, Cells[1] holds the row name and Cells[3] the value; Q is row 0 and
                // X_B row 2.
                var grid = constants.stv_parameters.DataGridView;
                Result.Add("tables " + string.Join(",", Field<ListBox>(constants, "lb_partable").Items.Cast<object>()) + ", rows " + string.Join(",", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value)));
                // Setting the cell value is enough for the new value to reach the parameter and
                // the core, as the expected "core 1500" shows.
                grid.Rows[0].Cells[3].Value = "1500";
                Result.Add("edited Q " + influent.Parameters.ParameterBySymbol["Q"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q"));
                // The selection is cleared before each copy and paste, so exactly one cell is
                // copied and exactly one is pasted into.
                grid.ClearSelection();
                grid.Rows[0].Cells[3].Selected = true;
                constants.stv_parameters.CopyToClipboard();
                grid.ClearSelection();
                grid.Rows[2].Cells[3].Selected = true;
                constants.stv_parameters.PasteFromClipboard();
                Result.Add("pasted X_B " + influent.Parameters.ParameterBySymbol["X_B"].Value + ", core " + Core("Sumo__Plant__Influent1__param__X_B"));
                // Reset to default brings Q and X_B back to 1000, in the unit and in the core.
                Press(Field<Control>(constants, "bt_resettodefault"));
                Result.Add("reset Q " + influent.Parameters.ParameterBySymbol["Q"].Value + " X_B " + influent.Parameters.ParameterBySymbol["X_B"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q") + " " + Core("Sumo__Plant__Influent1__param__X_B"));

                // The lower half of the Input button opens the dynamic page; the unit is selected
                // again so that page lists its tables.
                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                var dynamics = GSE.InputSetup;
                var dataForm = Field<object>(dynamics, "dif_data");
                var list = Field<ListBox>(dynamics, "lb_partable");
                // Header row, unit row (d, m3/d), then data rows; day 1 is stored as 86400000 ms,
                // giving "0 1000,86400000 2000".
                Clipboard.SetText("time\tQ\nd\tm3/d\n0\t1000\n1\t2000\n");
                // Opens the time-table list's menu on its first table and clicks the item.
                Action<ListBox, string> tableMenu = (tables, item) =>
                {
                    Rectangle first = tables.GetItemRectangle(0);
                    Press(tables, new Point(first.X + first.Width / 2, first.Y + first.Height / 2), MouseButtons.Right);
                    Choose(Field<ToolStripItem>(dynamics, item));
                };
                Press(Field<Control>(dataForm, "bt_paste"));
                // Single requires the paste to have created exactly one table.
                var table = influent.InputData.Single();
                Result.Add("time table " + string.Join(",", list.Items.Cast<object>()) + ": " + string.Join(",", Enumerable.Range(0, table.Columns[1].Count).Select(i => table.Columns[0].GetNativeValue(i) + " " + table.Columns[1].GetNativeValue(i))));
                // Interpolation index 1 appears in the load command as "-interpolation linear".
                Field<ComboBox>(dataForm, "cb_interpolation").SelectedIndex = 1;
                Field<CheckBox>(dataForm, "cb_cycle").Checked = true;
                var cycle = Field<TextBox>(dataForm, "tb_cycletime");
                // The cycle of 12 is sent as 43200000 ms, which is 12 × 3600000.
                cycle.Text = "12";
                Raise(cycle, "OnKeyPress", new KeyPressEventArgs('\r'));

                var loads = new List<string>();
                // Keeps each loadtsv command's text from " -" onward, that is its options.
                GSE.Engine.Core.BeforeCommandSent.RegisterPermanent((s, e) => { if (e.Message.StartsWith("loadtsv")) loads.Add(e.Message.Substring(e.Message.IndexOf(" -"))); });
                int runs = 0;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) => runs++);
                Enter(form, DyTabNames.Simulate);
                Start(1);
                WaitFor(() => runs == 1);
                // The table's file lines are joined with "/": a header of "msecs" and the core
                // variable name, then the two rows.
                Result.Add("loaded" + string.Join("", loads) + ", file " + string.Join("/", File.ReadAllLines(table.Filename)));

                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                // The disabled table is expected to send no loadtsv command on the next run.
                tableMenu(list, "mi_disabletable");
                loads.Clear();
                Enter(form, DyTabNames.Simulate);
                Start(1);
                WaitFor(() => runs == 2);
                Result.Add("disabled " + !table.Enabled + ", loaded " + loads.Count);

                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                tableMenu(list, "mi_deletetable");
                // Deleting removes the table from the unit and from the list, so both counts are
                // 0.
                Result.Add("deleted " + influent.InputData.Count + " " + list.Items.Count);
            }
        }

        [Fact]
        public void ConstantAndDynamicInputsReachTheModel()
        {
            Assert.Equal(new[] {
                "tables Influent, rows Flow,Substrate,Biomass",
                "edited Q 1500, core 1500",
                "pasted X_B 1500, core 1500",
                "reset Q 1000 X_B 1000, core 1000 1000",
                "time table Table1: 0 1000,86400000 2000",
                "loaded -interpolation linear -cyclestart 0 -cycletime 43200000 ;, file msecs\tSumo__Plant__Influent1__param__Q/0\t1000/86400000\t2000",
                "disabled True, loaded 0",
                "deleted 0 0" }, PanelJob.Outcome<Inputs>());
        }

        /// <summary>
        /// M5, M6: the board keeps working on a page whose tab button is clicked again: a unit
        /// selected on it shows its time tables on the dynamic page, and a plant-wide controller
        /// dropped on it selects its tab; a paste that fails keeps the table shown, whose cycle is
        /// then still set.
        /// </summary>
        public class Reentered : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                BuildAndLoad(form);
                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                var influent = Select("Influent1");
                var dynamics = GSE.InputSetup;
                var dataForm = Field<object>(dynamics, "dif_data");
                // The first paste creates a table; the second, with text that holds no table,
                // fails, and its box text leads the expected result.
                Clipboard.SetText("time\tQ\nd\tm3/d\n0\t1000\n1\t2000\n");
                Press(Field<Control>(dataForm, "bt_paste"));
                Clipboard.SetText("no table");
                Press(Field<Control>(dataForm, "bt_paste"));
                // The cycle checkbox is set after the failed paste; Cycle reading true shows the
                // table was still bound to the form.
                Field<CheckBox>(dataForm, "cb_cycle").Checked = true;
                Result.Add("failed paste, cycle " + influent.InputData.Single().Cycle);

                // The dynamic input button is clicked again while its page is already shown.
                Enter(form, DyTabNames.Input, false);
                Select("Tank1");
                Result.Add("Tank1 tables " + Field<ListBox>(dynamics, "lb_partable").Items.Count);

                Enter(form, DyTabNames.PlantWide);
                var panel = GSE.PlantWide;
                Press(Field<Control>(panel, "bt_openControllers"));
                Press(Field<List<SimulateButton>>(panel, "_controllerButtons").Single());
                Press(Field<Control>(panel, "bt_openCalcs"));
                Press(Field<List<SimulateButton>>(panel, "_calcButtons").Single());
                // The plant-wide button is clicked again while its page is shown, before the drop
                // on the board.
                Enter(form, DyTabNames.PlantWide);
                var tc = Field<DyPanelTC>(panel, "tc");
                // Dropping the controller unit on the board is expected to be taken and to select
                // the controller's tab.
                bool taken = Drop(GSE.DrawingBoard, new DropDrawingboardObjectArgs(GSE.WorkingTable.Units.Values.Single(u => u.Name == "PIcontroller1")), new Point(10, 10));
                Result.Add("controller dropped " + taken + ", tab " + panel.GetEquationPages()[tc.SelectedIndex].Title);
            }
        }

        [Fact]
        public void TheBoardWorksOnAPageEnteredAgainAndAFailedPasteKeepsTheTable()
        {
            Assert.Equal(new[] {
                "box Data input: Data input no data on clipboard",
                "failed paste, cycle True",
                "Tank1 tables 0",
                "controller dropped True, tab PI controller" }, PanelJob.Outcome<Reentered>());
        }

        /// <summary>
        /// M6: a unit's constant-input page shows its array parameters in the expander under
        /// their row and its matrix tables as one column per array; elements edited in either
        /// reach the parameter and the loaded model.
        /// </summary>
        public class ArraysAndMatrices : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                Result.Add("built " + BuildAndLoad(form));
                Enter(form, DyTabNames.Input);
                var settler = Select("Settler1");
                var constants = GSE.InputConstants;
                // Shows a grid as rows joined by "/", each row's cells after the first joined by
                // spaces in their formatted form.
                Func<DataGridView, string> show = grid => string.Join("/", grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Skip(1).Select(c => c.FormattedValue))));
                // The parameter prints its elements separated by spaces, while the core prints
                // them separated by semicolons, as in "h 1 2.5 1, core 1;2.5;1".
                Func<string, string> value = symbol => symbol + " " + settler.Parameters.ParameterBySymbol[symbol].Value + ", core " + Core("Sumo__Plant__Settler1__param__" + symbol);
                var list = Field<ListBox>(constants, "lb_partable");
                Result.Add("tables " + string.Join(",", list.Items.Cast<object>()) + ", rows " + string.Join(",", constants.stv_parameters.DataGridView.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value)));

                var view = typeof(SumoTableView<TableViewParameter>);
                // The private field is declared on SumoTableView<TableViewParameter> and is read
                // through that type; Single requires exactly one expandable row.
                var expand = ((Dictionary<Button, TableViewParameter>)view.GetField("_expansions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(constants.stv_parameters)).Keys.Single();
                Press(expand);
                var array = Field<SumoFinalArrayTable>(constants, "stv_arrays");
                Result.Add("array " + array.Visible + ": " + show(array.DataGridView));
                // Row 1 is layer #2, so h becomes 1, 2.5, 1.
                array.DataGridView.Rows[1].Cells[3].Value = "2.5";
                Result.Add(value("h"));

                // Index 1 selects the "Layers" table, which shows the matrix view.
                list.SelectedIndex = 1;
                var matrix = Field<SumoFinalMatrixTable>(constants, "stv_matrix");
                Result.Add("matrix " + matrix.Visible + ": " + string.Join(" ", matrix.DataGridView.Columns.Cast<DataGridViewColumn>().Skip(1).Select(c => c.HeaderText)) + "/" + show(matrix.DataGridView));
                // Row 0 holds units, so Rows[3] is #3, and Cells[2] is the settling velocity
                // column; v_s becomes 5, 5, 7.
                matrix.DataGridView.Rows[3].Cells[2].Value = "7";
                Result.Add(value("v_s"));
            }
        }

        [Fact]
        public void ArrayAndMatrixParametersAreEditedOnTheInputPage()
        {
            Assert.Equal(new[] {
                "built True",
                "tables Settler,Layers, rows Underflow,Non-settleable fraction,Number of layers,Layer height",
                "array True: Layer height #1 1.000 1.000 m/Layer height #2 1.000 1.000 m/Layer height #3 1.000 1.000 m",
                "h 1 2.5 1, core 1;2.5;1",
                "matrix True: Index Settling velocity Solids fraction/- m/d -/#1 5.000 0.500/#2 5.000 0.500/#3 5.000 0.500",
                "v_s 5 5 7, core 5;5;7" }, PanelJob.Outcome<ArraysAndMatrices>());
        }

        /// <summary>
        /// M6: a time table pasted for the plant itself (its icon selected on the board) takes an
        /// element of an array parameter that the project's plant-wide code declares: k[2] of the
        /// array k[] of dimension N.
        /// </summary>
        public class PlantWideArray : PanelJob
        {
            /// <summary>
            /// The example is not opened, since this job loads its own modified copy of it.
            /// </summary>
            protected override bool OpenExample => false;

            /// <summary>Adds a parameter table, N stages and a rate per stage, to a plant-wide workbook.</summary>
            static string AddStages(string workbook)
            {
                using (var zip = ZipFile.Read(workbook))
                {
                    Func<string, string> read = name => { using (var reader = new StreamReader(zip[name].OpenReader())) return reader.ReadToEnd(); };
                    string strings = read("xl/sharedStrings.xml"), sheet = read("xl/worksheets/sheet1.xml");
                    var added = new List<string>();
                    // New strings are appended after the existing entries, so the first one gets
                    // the current count as its index; with 40 entries, "$type" becomes 40 and
                    // "Parameters" 41.
                    int first = System.Text.RegularExpressions.Regex.Matches(strings, "<si>").Count;
                    string rows = "";
                    var table = new[] {
                        new[] { "$type", "Parameters", "$name", "Stages" },
                        new[] { "Symbol", "Name", "Default", "Unit", "Low limit", "High limit", "Rule" },
                        new[] { "N", "Number of stages", "3", "-", "1", "10", "Dimension" },
                        new[] { "k[]", "Stage rate", "1", "-", "0", "10", "[N]" } };
                    // The table fills rows 5 to 8; the column letter comes from 'A' plus the
                    // column number, enough for the seven columns used.
                    for (int row = 5; row < 5 + table.Length; row++)
                    {
                        rows += "<row r=\"" + row + "\">";
                        for (int column = 0; column < table[row - 5].Length; column++)
                        {
                            string value = table[row - 5][column], at = (char)('A' + column) + row.ToString();
                            // Numbers such as "3" and "10" are written inline; text such as "-" or
                            // "[N]" goes in as a shared-string reference.
                            if (double.TryParse(value, out _))
                                rows += "<c r=\"" + at + "\"><v>" + value + "</v></c>";
                            else
                            {
                                rows += "<c r=\"" + at + "\" t=\"s\"><v>" + (first + added.Count) + "</v></c>";
                                added.Add("<si><t>" + value + "</t></si>");
                            }
                        }
                        rows += "</row>";
                    }
                    // Rows go in just before the sheet data's end and strings just before the
                    // string table's end, so existing content is kept.
                    zip.UpdateEntry("xl/worksheets/sheet1.xml", sheet.Replace("</sheetData>", rows + "</sheetData>"));
                    zip.UpdateEntry("xl/sharedStrings.xml", strings.Replace("</sst>", string.Concat(added) + "</sst>"));
                    zip.Save();
                }
                return workbook;
            }

            private protected override void Job(MainForm form)
            {
                // A copy of the example whose plant-wide code has a parameter table of its own.
                string project = Path.Combine(Root, "Stages.mizu"), code = Path.Combine(Root, "plantwide.xlsx");
                File.Copy(Path.Combine(Install, "Examples", "Demo plant", "Demo plant.mizu"), project);
                // The project file is read as a zip archive; its plantwide.xlsx is extracted,
                // patched by AddStages and written back into the archive.
                using (var mizu = ZipFile.Read(project))
                {
                    using (var file = File.Create(code))
                        mizu["plantwide.xlsx"].Extract(file);
                    mizu.UpdateEntry("plantwide.xlsx", File.ReadAllBytes(AddStages(code)));
                    mizu.Save();
                }
                form.LoadNewProject(form, new global::Sumo.Support.EventArguments.StringEventArgs(project));
                // Waits until the load counter has moved and no file load is still running before
                // building.
                WaitFor(() => Field<int>(form, "_lcount") > 0 && !Field<bool>(form, "_loadingFile"));
                BuildAndLoad(form);
                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                var plant = GSE.WorkingTable.Plantwide;
                var view = GSE.DrawingBoard.PlantView;
                view.ClearUnitSelection();
                // The plant icon is selected the same way Select selects a unit.
                view.Selected = plant;
                view.AddUnitToSelection(plant);
                view.Ev_SelectionChanged(true);
                // Column k[2] with unit "-"; the expected core header Sumo__Plant__param__k(1)
                // shows element 2 addressed as index 1.
                Clipboard.SetText("time\tk[2]\nd\t-\n0\t1.5\n1\t2.5\n");
                Press(Field<Control>(Field<object>(GSE.InputSetup, "dif_data"), "bt_paste"));
                Result.Add("plant tables " + plant.InputData.Count + ": " + string.Join(",", plant.InputData.SelectMany(t => t.Columns.Skip(1)).Select(c => c.ITTC_GetString(0) + " " + c.GetCoreHeader() + " " + c.GetNativeValue(0) + " " + c.GetNativeValue(1))));
            }
        }

        [Fact]
        public void APlantTimeTableTakesAnElementOfAPlantWideArray()
        {
            Assert.Equal(new[] { "plant tables 1: k[2] Sumo__Plant__param__k(1) 1.5 2.5" }, PanelJob.Outcome<PlantWideArray>());
        }

        /// <summary>
        /// M7: a recycle drawn through the shipped volumeless units (a mixer before the settler,
        /// the underflow back into the mixer) is found by the recycle checker when the plant is
        /// built, and the chosen pipe is broken by a hidden loop breaker unit in the built and
        /// loaded model.
        /// </summary>
        public class LoopBreaker : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var table = GSE.WorkingTable;
                Func<string, ProcUnit> unit = name => table.Units.Values.Single(u => u.Name == name);
                // && binds before ||, so this takes pipes into Settler1, and the pipe leaving its
                // "uf" port; ToList lets Disconnect change the pipes while the copy is walked.
                foreach (var pipe in table.Pipes.Values.Where(p => p.Input.Owner.Name == "Settler1" || p.Output.Owner.Name == "Settler1" && p.Output.OriginalName == "uf").ToList())
                    table.Disconnect(pipe);
                // Tank1 feeds the mixer's in1, the mixer feeds the settler, and the underflow
                // returns to in2, closing the loop.
                var mixer = table.AddUnit(UnitPalette.Instance().Units["mixer"], true);
                table.Connect(unit("Tank1").GetConnector("out"), mixer.GetConnector("in1"));
                table.Connect(mixer.GetConnector("out"), unit("Settler1").GetConnector("in"));
                table.Connect(unit("Settler1").GetConnector("uf"), mixer.GetConnector("in2"));
                Result.Add("looping " + string.Join(",", table.Units.Values.Where(u => u.Shared.Looping).Select(u => u.Name)));
                // The checker is expected to pick Pipe4, from Mixer1 to Settler1.
                Result.Add("built " + BuildAndLoad(form) + ", loop breakers " + string.Join(",", PluginList.RecycleChecker.SuggestedBreakers.Select(p => p.Output.Owner.Name + ">" + p.Input.Owner.Name + " " + p.Name)));
                var xml = new SumoXML();
                xml.Load(MainForm.CurrentProject.ModelXmlPath);
                // The breaker unit takes the chosen pipe's name plus "_breaker".
                string breaker = PluginList.RecycleChecker.SuggestedBreakers.Single().Name + "_breaker";
                // The settler's inlet is expected to alias the breaker's output, while the mixer's
                // in2 still aliases the settler's underflow.
                Result.Add("Settler1 in " + xml.Variables["Sumo__Plant__Settler1__in__Q"].AliasedTo.FullName + ", Mixer1 in2 " + xml.Variables["Sumo__Plant__Mixer1__in2__Q"].AliasedTo.FullName
                    + ", core holds " + GSE.Engine.Variables.ContainsKey("Sumo__Plant__" + breaker + "__inp__Q"));
            }
        }

        [Fact]
        public void ARecycleIsBrokenByAHiddenLoopBreakerInTheBuild()
        {
            Assert.Equal(new[] {
                "looping Settler1,Mixer1",
                "built True, loop breakers Mixer1>Settler1 Pipe4",
                "Settler1 in Sumo__Plant__Pipe4_breaker__outp__Q, Mixer1 in2 Sumo__Plant__Settler1__uf__Q, core holds True" }, PanelJob.Outcome<LoopBreaker>());
        }

        /// <summary>
        /// Unit conversion: pasted time tables are stored in the core's units (time in ms, flows
        /// in m3/d) whatever units their unit row names, a unit the column can't be converted to
        /// is refused; in the US unit system the parameter table shows and takes flows in MGD.
        /// </summary>
        public class Units : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                BuildAndLoad(form);
                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                var influent = Select("Influent1");
                var paste = Field<object>(GSE.InputSetup, "dif_data");
                // Hours and MGD: row 12 h becomes 43200000 ms, and 0.264172 MGD becomes 1000 m3/d,
                // rounded to 6 places.
                Clipboard.SetText("time\tQ\nh\tMGD\n0\t0.264172\n12\t0.528344\n");
                Press(Field<Control>(paste, "bt_paste"));
                var column = influent.InputData.Single().Columns;
                Result.Add("h, MGD: " + string.Join(",", Enumerable.Range(0, 2).Select(i => column[0].GetNativeValue(i) + " " + Math.Round(column[1].GetNativeValue(i), 6))));

                // Three refused pastes: a unit row whose flow unit fails to convert, an unknown
                // column, and a row with more values than columns.
                foreach (string bad in new[] { "time\tQ\nd\tm3/h\n0\t40\n", "time\tNope\nd\t-\n0\t1\n", "time\tQ\nd\tm3/d\n0\t1\t2\n" })
                {
                    // A reply is queued before each paste, so each refusal's box is answered with
                    // OK and its text recorded.
                    Reply(Result, "OK");
                    Clipboard.SetText(bad);
                    Press(Field<Control>(paste, "bt_paste"));
                }
                Result.Add("refused, tables " + influent.InputData.Count);

                Enter(form, DyTabNames.Input);
                Select("Influent1");
                var menu = Field<ToolStripMenuItem>(form, "mi_unitsystem");
                // The US item is found by its Tag among the unit-system menu's items.
                menu.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == "US").PerformClick();
                var grid = GSE.InputConstants.stv_parameters.DataGridView;
                // Cells[3] holds the value and Cells[4] its unit, expected as "0.264 MGD" and
                // "10.000 mg/L".
                Result.Add("US: " + grid.Rows[0].Cells[3].Value + " " + grid.Rows[0].Cells[4].Value + ", " + grid.Rows[1].Cells[3].Value + " " + grid.Rows[1].Cells[4].Value);
                // 0.5 MGD is stored in the code's units as 1892.70626712899 m3/d, in the parameter
                // and in the core.
                grid.Rows[0].Cells[3].Value = "0.5";
                Result.Add("0.5 MGD: Q " + influent.Parameters.ParameterBySymbol["Q"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q"));
                // An empty value returns Q to its default of 1000.
                grid.Rows[0].Cells[3].Value = "";
                Result.Add("cleared: Q " + influent.Parameters.ParameterBySymbol["Q"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q"));
            }
        }

        [Fact]
        public void InputsAreConvertedToTheUnitsInTheCode()
        {
            Assert.Equal(new[] {
                "h, MGD: 0 1000,43200000 2000",
                "box Data input: Data input unit row conversion error: Q, m3/h, m3/d",
                "box Data input: The pasted column is not an input of this unit: Nope",
                "box Data input: A pasted data row does not hold one value for each column, line 2",
                "refused, tables 1",
                "US: 0.264 MGD, 10.000 mg/L",
                "0.5 MGD: Q 1892.70626712899, core 1892.70626712899",
                "cleared: Q 1000, core 1000" }, PanelJob.Outcome<Units>());
        }
    }
}
