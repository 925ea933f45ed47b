using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sumo;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Main;
using Sumo.Logic.SystemCodes;
using Sumo.Engine;
using Sumo.GUI.Charts.ObjFuns;
using Sumo.GUI.Charts.Timecharts;
using SumoGUITools.LightControls;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using SumoXMLDebugger;
using Xunit;

namespace Tests.Sumo
{
    /// <summary>
    /// A job that goes through the main window's panels as the user does: tabs, buttons, menus
    /// and drops through the controls' own events, the message pane read back.
    /// </summary>
    public abstract class PanelJob : SumoJob
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Runs job T as SumoJob.Start does.
        /// </summary>
        public static string[] Outcome<T>() where T : SumoJob
        {
            return Start<T>();
        }

        /// <summary>
        /// Clicks the tab's button on the main tab control: its upper half, or the lower half that
        /// opens the second page of a split button, found through the control's own button map.
        /// </summary>
        internal static void Enter(MainForm form, DyTabNames tab, bool top = true)
        {
            var buttons = Field<Control>(form.tc, "pb_buttons");
            var at = typeof(DyTabControl).GetMethod("GetTabAt", Any);
            int y = buttons.Height * (top ? 1 : 3) / 4;
            Press(buttons, new Point(Enumerable.Range(0, buttons.Width).First(x => (int)at.Invoke(form.tc, new object[] { new Point(x, y) }) == (int)tab), y));
        }

        /// <summary>
        /// Fails the job with what was not so (an exception that crosses to the runner's domain).
        /// </summary>
        internal static void Expect(bool holds, string what)
        {
            if (!holds)
                throw new InvalidOperationException("expected: " + what);
        }

        /// <summary>
        /// Raises a control's own event method (OnClick, OnMouseDown, OnDragDrop ...) on it, as the
        /// window's message does.
        /// </summary>
        internal static void Raise(Control control, string method, EventArgs args)
        {
            try
            {
                typeof(Control).GetMethod(method, Any).Invoke(control, new object[] { args });
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>
        /// Clicks a control the user sees in the main window at a point of it (its middle by
        /// default): a button through its own click, any other control through the mouse events a
        /// click raises on it (a right click raises no Click).
        /// </summary>
        internal static void Press(Control control, Point? at = null, MouseButtons button = MouseButtons.Left)
        {
            Expect(control.Visible && control.Enabled && control.TopLevelControl is MainForm, control.Name + " is shown and enabled");
            Point point = at ?? new Point(control.Width / 2, control.Height / 2);
            var args = new MouseEventArgs(button, 1, point.X, point.Y, 0);
            if (control is ButtonBase && button == MouseButtons.Left)
            {
                Raise(control, "OnClick", args);
                return;
            }
            Raise(control, "OnMouseDown", args);
            if (button == MouseButtons.Left)
                Raise(control, "OnClick", args);
            Raise(control, "OnMouseClick", args);
            Raise(control, "OnMouseUp", args);
        }

        /// <summary>
        /// Clicks an item of the menu that the user has opened; it must be offered and enabled.
        /// </summary>
        internal static void Choose(ToolStripItem item)
        {
            Expect(item.Owner.Visible && item.Available && item.Enabled, item.Name + " is offered: menu shown " + item.Owner.Visible + ", enabled " + item.Enabled);
            item.PerformClick();
            (item.Owner as ToolStripDropDown)?.Close();
        }

        /// <summary>
        /// Drags what the user drags (a unit of the palette or board, variables) over a control to
        /// a point of it and drops it there, if the control takes it; returns whether it did.
        /// </summary>
        internal static bool Drop(Control target, object dragged, Point at)
        {
            Point screen = target.PointToScreen(at);
            var args = new DragEventArgs(new DataObject(dragged), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
            Raise(target, "OnDragEnter", args);
            Raise(target, "OnDragOver", args);
            if (args.Effect == DragDropEffects.None)
                return false;
            Raise(target, "OnDragDrop", args);
            return true;
        }

        /// <summary>
        /// Answers the next message box with the button of this text and records what it said.
        /// </summary>
        internal static void Reply(List<string> result, string button) => User.Answer(box =>
        {
            var answer = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
            if (answer == null)
                return false;
            result.Add("box " + User.Message(box));
            answer.PerformClick();
            return true;
        });

        /// <summary>
        /// Clicks the simulate panel's start button where its own map finds the mode (0 steady,
        /// 1 dynamic, 2 steady then dynamic on its wheel; 7 reset, 8 pause and continue beside it).
        /// </summary>
        internal static void Start(int mode)
        {
            var button = GSE.Simulate.isb_start;
            Expect(button.ButtonEnabled[mode], "start button " + mode + " is enabled");
            button.Refresh();
            var at = button.GetType().GetMethod("GetHoveredButton", Any);
            Point point = Enumerable.Range(0, button.Width * button.Height).Select(i => new Point(i % button.Width, i / button.Width))
                .First(p => (int)at.Invoke(button, new object[] { (float)p.X, (float)p.Y }) == mode);
            Press(button, point);
        }

        protected static object Call(object target, string method, params object[] args) => User.Call(target, method, args);

        protected static T Field<T>(object target, string field) => User.Get<T>(target, field);

        /// <summary>The messages the message pane holds, as "category type text".</summary>
        private protected static List<string> Messages(MainForm form)
        {
            var pane = Field<object>(form, "_errorpanel");
            lock (Field<List<SumoMessage>>(pane, "_messages"))
                return Field<List<SumoMessage>>(pane, "_messages").Select(m => m.Category + " " + m.MessageType + " " + m.Message).ToList();
        }

        /// <summary>Enters Simulate, which builds the plant, and waits until the core has initialised it.</summary>
        private protected static bool BuildAndLoad(MainForm form)
        {
            Enter(form, DyTabNames.Simulate);
            return WaitFor(() => GSE.Engine.IsModelLoaded && GSE.Engine.Initialized);
        }
    }

    public class BuildAndSimulateTests
    {
        /// <summary>
        /// M7: entering Input, Monitor or Simulate builds a changed plant: the translator writes
        /// the model XML, the compiler stand-in compiles it and the core stand-in loads it; the
        /// XML reads back through the XML debugger's SumoXML. Build errors reach the message pane;
        /// the recycle through the tank, which has a volume, needs no loop breaker.
        /// </summary>
        public class Build : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var project = MainForm.CurrentProject;
                int builds = 0;
                form.Builder.BuildStarted.RegisterPermanent((s, e) => builds++);
                Enter(form, DyTabNames.PlantWide);
                Result.Add("plant-wide builds " + builds);

                Result.Add("loaded " + BuildAndLoad(form) + ", builds " + builds);
                var xml = new SumoXML();
                xml.Load(project.ModelXmlPath);
                Result.Add(xml.Variables["Sumo__Plant__Tank1__S_S"].Role + " " + xml.Variables["Sumo__Plant__Tank1__in__Q"].AliasedTo.FullName);
                Result.Add("core holds the XML's variables " + xml.Variables.Values.Where(v => v.Role != "MISSING").All(v => GSE.Engine.Variables.ContainsKey(v.FullName)));
                Result.Add("influent Q " + GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Influent1__param__Q"));

                Enter(form, DyTabNames.Monitor);
                Result.Add("unchanged plant, builds " + builds);

                string order = Path.Combine(project.ProjectDataPath, "attachments", "puorder.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(order));
                File.WriteAllText(order, "Nowhere1\n");
                project.IsPlantModified = true;
                bool failed = false;
                form.Builder.BuildError.RegisterPermanent((s, e) => failed = true);
                Enter(form, DyTabNames.Input);
                Result.Add("error " + WaitFor(() => failed) + ", loaded " + GSE.Engine.IsModelLoaded + ", builds " + builds);
                Result.Add(Messages(form).Single(m => m.StartsWith("ModelBuilding")).Split('\n')[0].Split(new[] { " at " }, StringSplitOptions.None)[0].Trim());

                File.Delete(order);
                project.IsPlantModified = true;
                Result.Add("rebuilt " + BuildAndLoad(form) + ", messages " + Messages(form).Count(m => m.StartsWith("ModelBuilding")));

                PluginList.RecycleChecker.Explore();
                Result.Add("loop breakers " + string.Join(",", PluginList.RecycleChecker.SuggestedBreakers.Select(p => p.Name)));
            }
        }

        [Fact]
        public void EnteringSimulateBuildsTheModelAndBuildErrorsReachTheMessagePane()
        {
            Assert.Equal(new[] {
                "plant-wide builds 0",
                "loaded True, builds 1",
                "StateVariable Sumo__Plant__Influent1__out__Q",
                "core holds the XML's variables True",
                "influent Q 1000",
                "unchanged plant, builds 1",
                "error True, loaded False, builds 2",
                "ModelBuilding Error Model builder exception: PUOrder: 'Nowhere1' is unknown.",
                "rebuilt True, messages 0",
                "loop breakers " }, PanelJob.Outcome<Build>());
        }

        /// <summary>
        /// The naming rule M7's translation rests on: "__Parent__" steps one namespace up, and a
        /// name with no namespace above it to step to is translated, not looped on.
        /// </summary>
        [Fact]
        public void ANameStepsUpNoFurtherThanItsNamespaces()
        {
            HumanToAsciiConversion.Init(new SystemCode { SumoConv = new Dictionary<string, string>() });
            var names = System.Threading.Tasks.Task.Run(() => new[] { "Tank1__Layer__Parent__S_S", "__Parent__S_S" }.Select(n => HumanToAsciiConversion.Translate(n)).ToArray());
            Assert.True(names.Wait(10000), "translated");
            Assert.Equal("Tank1__S_S", names.Result[0]);
        }

        /// <summary>
        /// M8: the report and state buttons at the run panel's bottom; steady, dynamic, paused and
        /// continued, reset, and steady then dynamic runs from the start button, each datacomm
        /// callback feeding a time chart; system states saved and loaded; the chart exported; a
        /// scenario cloned, renamed, run and deleted; the Excel report written with XlRipper and
        /// read back by its reader.
        /// </summary>
        public class Simulate : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var project = MainForm.CurrentProject;
                var sim = GSE.Simulate;
                BuildAndLoad(form);
                // The report and state buttons stand at the bottom of the run panel, below the
                // run settings.
                var panel = Field<DyVerticalLayout>(sim, "pn_dynamic");
                Result.Add("report row " + (panel.ClientRectangle.Height - sim.bt_report.Bottom) + " above the panel's bottom");
                var ends = new List<string>();
                int callbacks = 0;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) => ends.Add(GSE.Engine.RunningMode + " " + GSE.Engine.GetCurrentSimTimeInMs() + " " + GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Influent1__param__Q")));
                sim.CallbackProcessed.RegisterPermanent((s, e) => callbacks++);
                Enter(form, DyTabNames.Monitor);
                Press(Field<Control>(GSE.OutputSetup, "bt_timechart"));
                var chart = (TimeChartTab)GSE.OutputSetup.GetChartTabs().TabPages.Last();
                var q = VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Plant__Influent1__param__Q");
                Drop(chart, new VariableItemsArgs(new List<VariableItem> { q }), new Point(chart.Width / 2, chart.Height / 2));
                var line = chart.Chart.Chart.TimeLines.Single();
                Enter(form, DyTabNames.Simulate);
                Func<int, int, string> run = (mode, runs) =>
                {
                    int before = ends.Count;
                    callbacks = 0;
                    Start(mode);
                    WaitFor(() => ends.Count == before + runs && !GSE.Engine.IsRunning);
                    return string.Join(", ", ends.Skip(before)) + ": " + callbacks + " datacomms, " + line.Points.Count + " points";
                };

                Result.Add("steady " + run(0, 1) + ", state saved " + File.Exists(project.GetSystemStatesPathInvariant("steady")));
                Result.Add("dynamic " + run(1, 1) + ", state saved " + File.Exists(project.GetSystemStatesPathInvariant("dynamic")));

                string tsv = Path.Combine(Root, "chart.tsv");
                chart.ExportTSV(tsv);
                var rows = File.ReadAllLines(tsv);
                Result.Add("exported " + rows.Length + " rows, last " + string.Join(" ", rows.Last().Split('\t').Skip(1)));

                bool paused = false;
                sim.CallbackProcessed.RegisterPermanent((s, e) =>
                {
                    if (!paused && e.Time >= 6 * 3600000.0)
                    {
                        paused = true;
                        form.Invoke((MethodInvoker)(() => Start(8)));
                    }
                });
                Start(1);
                WaitFor(() => paused && !GSE.Engine.IsRunning);
                Result.Add("paused at " + GSE.Engine.GetCurrentSimTimeInMs() + ", " + line.Points.Count + " points");
                callbacks = 0;
                int finished = ends.Count;
                Start(8);
                WaitFor(() => ends.Count > finished);
                Result.Add("continued " + ends.Last() + ": " + callbacks + " datacomms, " + line.Points.Count + " points");

                Result.Add("reset " + run(7, 1).Split(':')[0]);
                Result.Add("steady then dynamic " + run(2, 2).Split(':')[0]);

                string state = Path.Combine(project.ProjectDataPath, "saved.ss");
                GSE.Engine.SaveSystemState(state, true);
                GSE.Engine.SendCommand("set Sumo__Plant__Influent1__param__Q 1234");
                string loaded = null;
                GSE.Engine.SystemStateLoaded.RegisterPermanent((s, e) => loaded = e.Message);
                GSE.Engine.LoadSystemState(state, false);
                WaitFor(() => loaded != null);
                Result.Add("state loaded " + (loaded == state) + ", Q " + GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Influent1__param__Q"));

                var influent = GSE.WorkingTable.Units.Values.Single(u => u.Name == "Influent1");
                var flow = influent.Parameters.ParameterBySymbol["Q"];
                UndoManager.Instance.Execute(new ChangeParameterAOSTCommand(null, influent, flow, true));
                Func<string> scenarios = () => string.Join(",", sim.GetScenarios().Select(t => t.ITCPage_Text));
                Result.Add("scenarios " + scenarios());
                Action<int, string> menu = (tab, item) =>
                {
                    Rectangle header = sim.tc_scenarios.GetTabRect(tab);
                    Press(sim.tc_scenarios, new Point(header.X + header.Width / 2, header.Y + header.Height / 2), MouseButtons.Right);
                    Choose(Field<ToolStripItem>(sim, item));
                };
                menu(0, "mi_clone");
                sim.CurrentScenario.VariableSetters[flow].Value = 2000;
                menu(1, "mi_rename");
                var rename = Field<TextBox>(sim, "tb_renametab");
                rename.Text = "High flow";
                Raise(rename, "OnKeyPress", new KeyPressEventArgs('\r'));
                Result.Add("cloned and renamed " + scenarios());
                Result.Add("scenario runs " + run(0, 2));

                string report = Path.Combine(Root, "report.xlsx");
                User.AnswerFile(report);
                Reply(Result, "No");
                Press(sim.bt_report);
                Result[Result.Count - 1] = Result.Last().Replace(report, "report.xlsx");
                var book = new global::XlRipper.Reader.Workbook();
                book.LoadExcel(report);
                Func<string, string, string> cell = (sheet, at) => book.Sheets[sheet].Single(c => c.Ref == at).Value;
                Result.Add("report " + string.Join(",", book.Sheets.Keys));
                Result.Add("modified " + cell("Modified parameters", "B6") + " " + cell("Modified parameters", "D5") + " " + cell("Modified parameters", "D6") + ", " + cell("Modified parameters", "E5") + " " + cell("Modified parameters", "E6"));
                Result.Add("chart " + cell("Timechart", "C2") + " " + cell("Timechart", "C5") + ", " + cell("Timechart", "D2") + " " + cell("Timechart", "D5"));

                menu(1, "mi_delete");
                Result.Add("deleted " + scenarios());
            }
        }

        [Fact]
        public void RunsFeedTheChartScenariosRunAndTheReportReadsBack()
        {
            Assert.Equal(new[] {
                "report row 10 above the panel's bottom",
                "steady steady 0 1000: 1 datacomms, 1 points, state saved True",
                "dynamic dynamic 86400000 1000: 25 datacomms, 25 points, state saved True",
                "exported 27 rows, last 1 1000",
                "paused at 21600000, 7 points",
                "continued dynamic 86400000 1000: 18 datacomms, 25 points",
                "reset dynamic 0 1000",
                "steady then dynamic steady 0 1000, dynamic 86400000 1000",
                "state loaded True, Q 1000",
                "scenarios Default scenario,+",
                "cloned and renamed Default scenario,High flow,+",
                "scenario runs steady 0 1000, steady 0 2000: 2 datacomms, 1 points",
                "box Report: The report was written to report.xlsx. Open it now?",
                "report Project Overview,Notes,Modified parameters,Timechart",
                "modified Q Default scenario 1000, High flow 2000",
                "chart Default scenario 1000, High flow 2000",
                "deleted Default scenario,+" }, PanelJob.Outcome<Simulate>());
        }

        /// <summary>
        /// M10: in advanced mode a scenario's objective function (influent flow to a target of
        /// 1500) is minimised by the Nelder-Mead optimiser from a Latin-hypercube start, one
        /// steady run per point; an analysis scenario runs the setter's steps.
        /// </summary>
        public class Optimise : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var sim = GSE.Simulate;
                BuildAndLoad(form);
                var influent = GSE.WorkingTable.Units.Values.Single(u => u.Name == "Influent1");
                var flow = influent.Parameters.ParameterBySymbol["Q"];
                UndoManager.Instance.Execute(new ChangeParameterAOSTCommand(null, influent, flow, true));
                Enter(form, DyTabNames.Simulate, false);
                var scenario = sim.CurrentScenario;
                scenario.CB_ScenarioType.SelectedIndex = 1;
                var objective = scenario.ObjFunTab;
                Result.Add("advanced " + sim.Advanced + ", objective shown " + (sim.GetChartTabs().TabPages[0] == objective));

                var q = VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Plant__Influent1__param__Q");
                Drop(objective, new VariableItemsArgs(new List<VariableItem> { q }), new Point(objective.Width / 2, objective.Height / 2));
                objective.Refresh();
                RectangleF target = Field<TimeTable>(objective, "_timeTable").GetCellArea(2, 1);
                Raise(objective, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, (int)(target.X + target.Width / 2), (int)(target.Y + target.Height / 2), 0));
                var edit = Field<TextBox>(objective, "tb_edit");
                edit.Text = "1500";
                Raise(edit, "OnKeyPress", new KeyPressEventArgs('\r'));

                var setter = scenario.VariableSetters[flow];
                setter.Selected = true;
                setter.tb_min.Text = "500";
                Raise(setter.tb_min, "OnValidating", new System.ComponentModel.CancelEventArgs());
                setter.tb_max.Text = "3000";
                Raise(setter.tb_max, "OnValidating", new System.ComponentModel.CancelEventArgs());

                // A run's end is seen after the simulate panel has started the next one, so the
                // last end is the one that finds no simulation control running.
                var flows = new List<double>();
                bool idle = false;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) =>
                {
                    flows.Add(GSE.Engine.GetCurrentValue("Sumo__Plant__Influent1__param__Q"));
                    idle = !sim.ComplexSimulationRunning;
                });
                Start(0);
                WaitFor(() => idle, 120);
                Result.Add("first points in range " + flows.Take(2).All(f => f >= 500 && f <= 3000) + ", runs over 5 " + (flows.Count > 5));
                Result.Add("optimum within 50 of 1500 " + (Math.Abs(flows.Last() - 1500) < 50) + ", setter holds it " + (Math.Abs(setter.Value - flows.Last()) < 1e-6));

                scenario.CB_ScenarioType.SelectedIndex = 0;
                flows.Clear();
                idle = false;
                Start(0);
                WaitFor(() => idle);
                Result.Add("analysis " + string.Join(" ", flows));
            }
        }

        [Fact]
        public void OptimiserMinimisesTheObjectiveAndAnalysisRunsTheSteps()
        {
            Assert.Equal(new[] {
                "advanced True, objective shown True",
                "first points in range True, runs over 5 True",
                "optimum within 50 of 1500 True, setter holds it True",
                "analysis 500 1750 3000" }, PanelJob.Outcome<Optimise>());
        }
    }
}
