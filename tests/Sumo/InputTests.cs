using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Main;
using Sumo.Logic.Plants;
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
            var unit = GSE.WorkingTable.Units.Values.Single(u => u.Name == name);
            var view = GSE.DrawingBoard.PlantView;
            view.ClearUnitSelection();
            view.Selected = unit;
            view.AddUnitToSelection(unit);
            view.Ev_SelectionChanged(true);
            return unit;
        }

        static string Core(string variable) => GSE.Engine.Core.CSumo_Var_Get(variable);

        /// <summary>
        /// M5: the plant-wide tab's buttons add equation tabs of each scheme, named by the scheme
        /// and the smallest free number; a sum over a dropped unit is built into the model; a tab
        /// is renamed and deleted, and the deletion undone.
        /// </summary>
        public class PlantWide : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                Enter(form, DyTabNames.PlantWide);
                var panel = GSE.PlantWide;
                foreach (var handler in new[] { "bt_srt_Click", "bt_hrt_Click", "bt_sum_Click", "bt_ratio_Click", "bt_map_Click", "bt_flowdependence_Click", "bt_sum_Click" })
                    Call(panel, handler, null, EventArgs.Empty);
                Call(panel, "bt_advratio_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Func<string> tabs = () => string.Join(",", panel.GetEquationPages().Select(t => t.Title + ":" + t.Chart.Scheme));
                Result.Add(tabs());

                var sum = panel.GetEquationPages().First(t => t.Title == "Sum1");
                var commands = new List<ICommand>();
                ((EqSum)sum.Chart.RootElement).ObjectDropped(new DropDrawingboardObjectArgs(GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1")), commands);
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                commands.ForEach(c => UndoManager.Instance.Execute(c));
                UndoManager.Instance.FinishGroupCommandExecution();
                sum.VariableChoices[0].Action("Q");

                var tc = Field<DyPanelTC>(panel, "tc");
                tc.SelectTab(panel.GetEquationPages().IndexOf(sum), false);
                Call(panel, "mi_rename_Click", null, EventArgs.Empty);
                Field<TextBox>(panel, "tb_renametab").Text = "Total flow";
                Call(panel, "tb_renametab_KeyPress", null, new KeyPressEventArgs('\r'));
                Result.Add("renamed " + sum.Title + ", model name " + sum.SumoName);

                tc.SelectTab(panel.GetEquationPages().FindIndex(t => t.Title == "Ratio1"), false);
                Call(panel, "mi_delete_Click", null, EventArgs.Empty);
                Result.Add("deleted " + !tabs().Contains("Ratio1:RATIO") + ", " + panel.GetEquationPages().Count + " tabs");
                UndoManager.Instance.GetLastExecutedInContext(null).Undo();
                Result.Add("undone " + tabs().Contains("Ratio1:RATIO") + ", " + panel.GetEquationPages().Count + " tabs");

                Result.Add("built " + BuildAndLoad(form));
                var xml = new SumoXML();
                xml.Load(MainForm.CurrentProject.ModelXmlPath);
                Result.Add("model " + string.Join(",", new[] { "Sumo__Plant__Sum1", "Sumo__Plant__AdvRatio1", "Sumo__Plant__Sum2" }.Where(GSE.Engine.Variables.ContainsKey))
                    + ", Sum1 reads " + string.Join(",", xml.Variables["Sumo__Plant__Sum1"].OnLeftSide.SelectMany(e => e.RightSide).Select(v => v.FullName).Distinct()));
            }
        }

        [Fact]
        public void PlantWideTabsAreAddedBuiltRenamedAndDeleted()
        {
            Assert.Equal(new[] {
                "SRT1:SRT,HRT1:HRT,Sum1:SUM,Ratio1:RATIO,Map1:MAP,FlowDependence1:FLOWDEPENDENCE,Sum2:SUM,AdvRatio1:ADVRATIO",
                "renamed Total flow, model name Sum1",
                "deleted True, 7 tabs",
                "undone True, 8 tabs",
                "built True",
                "model Sumo__Plant__Sum1,Sumo__Plant__AdvRatio1, Sum1 reads Sumo__Plant__Tank1__Q" }, PanelJob.Outcome<PlantWide>());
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
                BuildAndLoad(form);
                Enter(form, DyTabNames.Input);
                var influent = Select("Influent1");
                var constants = GSE.InputConstants;
                var grid = constants.stv_parameters.DataGridView;
                Result.Add("tables " + string.Join(",", Field<ListBox>(constants, "lb_partable").Items.Cast<object>()) + ", rows " + string.Join(",", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value)));
                grid.Rows[0].Cells[3].Value = "1500";
                Result.Add("edited Q " + influent.Parameters.ParameterBySymbol["Q"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q"));
                grid.ClearSelection();
                grid.Rows[0].Cells[3].Selected = true;
                constants.stv_parameters.CopyToClipboard();
                grid.ClearSelection();
                grid.Rows[2].Cells[3].Selected = true;
                constants.stv_parameters.PasteFromClipboard();
                Result.Add("pasted X_B " + influent.Parameters.ParameterBySymbol["X_B"].Value + ", core " + Core("Sumo__Plant__Influent1__param__X_B"));
                Call(constants, "bt_resettodefault_Click", null, EventArgs.Empty);
                Result.Add("reset Q " + influent.Parameters.ParameterBySymbol["Q"].Value + " X_B " + influent.Parameters.ParameterBySymbol["X_B"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q") + " " + Core("Sumo__Plant__Influent1__param__X_B"));

                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                var dynamics = GSE.InputSetup;
                var dataForm = Field<object>(dynamics, "dif_data");
                var list = Field<ListBox>(dynamics, "lb_partable");
                Clipboard.SetText("time\tQ\nd\tm3/d\n0\t1000\n1\t2000\n");
                Call(dataForm, "bt_paste_Click", null, EventArgs.Empty);
                var table = influent.InputData.Single();
                Result.Add("time table " + string.Join(",", list.Items.Cast<object>()) + ": " + string.Join(",", Enumerable.Range(0, table.Columns[1].Count).Select(i => table.Columns[0].GetNativeValue(i) + " " + table.Columns[1].GetNativeValue(i))));
                Field<ComboBox>(dataForm, "cb_interpolation").SelectedIndex = 1;
                Field<CheckBox>(dataForm, "cb_cycle").Checked = true;
                Field<TextBox>(dataForm, "tb_cycletime").Text = "12";
                Call(dataForm, "tb_cycletime_Leave", null, EventArgs.Empty);

                var loads = new List<string>();
                GSE.Engine.Core.BeforeCommandSent.RegisterPermanent((s, e) => { if (e.Message.StartsWith("loadtsv")) loads.Add(e.Message.Substring(e.Message.IndexOf(" -"))); });
                int runs = 0;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) => runs++);
                Enter(form, DyTabNames.Simulate);
                Call(GSE.Simulate, "isb_start_Clicked", GSE.Simulate, 1);
                WaitFor(() => runs == 1);
                Result.Add("loaded" + string.Join("", loads) + ", file " + string.Join("/", File.ReadAllLines(table.Filename)));

                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                list.SelectedIndex = 0;
                Call(dynamics, "mi_disabletable_Click", null, EventArgs.Empty);
                loads.Clear();
                Enter(form, DyTabNames.Simulate);
                Call(GSE.Simulate, "isb_start_Clicked", GSE.Simulate, 1);
                WaitFor(() => runs == 2);
                Result.Add("disabled " + !table.Enabled + ", loaded " + loads.Count);

                Enter(form, DyTabNames.Input);
                Enter(form, DyTabNames.Input, false);
                Select("Influent1");
                list.SelectedIndex = 0;
                Call(dynamics, "mi_deletetable_Click", null, EventArgs.Empty);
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
                Clipboard.SetText("time\tQ\nh\tMGD\n0\t0.264172\n12\t0.528344\n");
                Call(paste, "bt_paste_Click", null, EventArgs.Empty);
                var column = influent.InputData.Single().Columns;
                Result.Add("h, MGD: " + string.Join(",", Enumerable.Range(0, 2).Select(i => column[0].GetNativeValue(i) + " " + Math.Round(column[1].GetNativeValue(i), 6))));

                string wrong = "time\tQ\nd\tm3/h\n0\t40\n";
                Clipboard.SetText(wrong);
                Call(paste, "bt_paste_Click", null, EventArgs.Empty);
                var refused = new InputDataTable(GSE.Project);
                Result.Add("m3/h: tables " + influent.InputData.Count + ", " + refused.PastedData(wrong, true, influent) + " " + refused.LastError);

                Enter(form, DyTabNames.Input);
                Select("Influent1");
                var menu = Field<ToolStripMenuItem>(form, "mi_unitsystem");
                menu.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == "US").PerformClick();
                var grid = GSE.InputConstants.stv_parameters.DataGridView;
                Result.Add("US: " + grid.Rows[0].Cells[3].Value + " " + grid.Rows[0].Cells[4].Value + ", " + grid.Rows[1].Cells[3].Value + " " + grid.Rows[1].Cells[4].Value);
                grid.Rows[0].Cells[3].Value = "0.5";
                Result.Add("0.5 MGD: Q " + influent.Parameters.ParameterBySymbol["Q"].Value + ", core " + Core("Sumo__Plant__Influent1__param__Q"));
            }
        }

        [Fact]
        public void InputsAreConvertedToTheUnitsInTheCode()
        {
            Assert.Equal(new[] {
                "h, MGD: 0 1000,43200000 2000",
                "m3/h: tables 1, False Data input unit row conversion error: Q, m3/h, m3/d",
                "US: 0.264 MGD, 10.000 mg/L",
                "0.5 MGD: Q 1892.70626712899, core 1892.70626712899" }, PanelJob.Outcome<Units>());
        }
    }
}
