/*
 * Drives the main window through its settings, Advanced and debug menus, and checks the unit
 * converter on its own. Each nested PanelJob runs a scripted session in Job and appends one line
 * to Result per step. The matching [Fact] starts it through SumoJob.Start and compares the whole
 * list against an expected array, so the order of the steps and the exact text of each line both
 * matter. A dialog is answered by registering a User.Answer callback before the click that opens
 * it, and a file dialog by User.AnswerFile. Find and All are shared helpers for looking up
 * controls and walking trees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo;
using Sumo.Engine;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Main;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.TheSumoGame;
using SumoXMLDebugger;
using Xunit;

namespace Tests.Sumo
{
    public class OptionsAndAdvancedTests
    {
        /// <summary>
        /// Searches every nested control under owner by name; Single throws when no control or more
        /// than one carries that name, so a missing or duplicated control fails the test at once
        /// instead of yielding null.
        /// </summary>
        static T Find<T>(Control owner, string name) where T : Control => (T)owner.Controls.Find(name, true).Single();

        /// <summary>
        /// Opens the main window's Advanced menu, which enables its items as it opens, and clicks
        /// the item the handler is named after.
        /// </summary>
        static void AdvancedMenu(MainForm form, string handler)
        {
            var menu = User.Get<ToolStripMenuItem>(form, "mi_advanced");
            // The drop-down is shown first so its opening code enables the items before the
            // handler runs; it is hidden afterwards so the next step starts with the menu closed.
            menu.ShowDropDown();
            User.Click(form, handler);
            menu.HideDropDown();
        }

        /// <summary>
        /// Flattens a tree depth-first in pre-order, each node before its children; the expected
        /// namespace list (Sumo, Plant, param, Demo, ...) depends on this order.
        /// </summary>
        static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>
        /// M11: the user settings form saved to the INI and applied; the unit systems menu; the
        /// language menu relabelling the window.
        /// </summary>
        public class Options : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                // The answer is registered before the click that opens the settings form; it
                // changes four fields and confirms with OK, so they are written to the INI.
                User.Answer(settings =>
                {
                    Find<ComboBox>(settings, "cb_zoom").SelectedIndex = 0;
                    Find<ComboBox>(settings, "cb_variableId").SelectedIndex = 1;
                    Find<ComboBox>(settings, "cb_unitsystem").SelectedItem = "US";
                    Find<NumericUpDown>(settings, "nud_spamaxx").Value = 5000;
                    Find<Button>(settings, "bt_ok").PerformClick();
                    return true;
                });
                User.Click(form, "mi_usersettings_Click");
                // A second session raises SPAMaxX to 7000 but cancels; the expected "SPAMaxX =
                // 5000" shows that Cancel discards the change.
                User.Answer(settings =>
                {
                    Find<NumericUpDown>(settings, "nud_spamaxx").Value = 7000;
                    Find<Button>(settings, "bt_cancel").PerformClick();
                    return true;
                });
                User.Click(form, "mi_usersettings_Click");
                var keys = new[] { "ZoomStyle", "VariableIdentifier", "Default_UnitSystem", "SPAMaxX" };
                // INI lines are kept in file order, not in the order of keys, which is why
                // Default_UnitSystem comes first in the expected line. Text after '#' is cut and
                // runs of spaces collapse, so "SPAMaxX   = 5000  # note" becomes "SPAMaxX = 5000".
                Result.Add("ini " + string.Join(",", File.ReadAllLines(GSE.Settings.INI.LastLoadedFile).Where(l => keys.Any(l.StartsWith))
                    .Select(l => string.Join(" ", l.Split('#')[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))));
                // The global:: prefix is needed because inside namespace Tests.Sumo a bare Sumo
                // would resolve to Tests.Sumo.
                Result.Add("applied " + Field<ToolStripMenuItem>(form, "mi_zoomtopleft").Checked + " " + global::Sumo.Support.DataManipulation.SumoSettings.GUISettings.VariableIdentifier
                    + " " + Field<ToolStripMenuItem>(form, "mi_variablesymbol").Checked);

                var systems = Field<ToolStripMenuItem>(form, "mi_unitsystem").DropDownItems.Cast<ToolStripMenuItem>().ToList();
                // Clicking US leaves only that item checked and makes the system-default unit for
                // g/m3 read mg/L.
                systems.Single(i => i.Text == "US").PerformClick();
                Result.Add("unit system " + UnitConverter.MasterInstance.CurrentUnitSystem + " " + string.Join(",", systems.Select(i => i.Text + ":" + i.Checked))
                    + " " + UnitConverter.MasterInstance.GetConversion("g/m3", "!!SystemDefault!!").CurrentUnit);

                var languages = Field<ToolStripMenuItem>(form, "mi_language");
                // The menu text is overwritten first, so the expected "Language" proves that
                // choosing English relabelled the menu rather than leaving an old label in place.
                languages.Text = "untranslated";
                languages.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "English").PerformClick();
                Result.Add("language " + LanguageSupport.Instance().CurrentLanguage + " " + languages.Text);
            }
        }

        [Fact]
        public void SettingsAreSavedToTheIniAndUnitSystemsAndLanguagesAreChosenFromTheMenu()
        {
            // One expected line for each Result.Add in Options.Job, in the same order.
            Assert.Equal(new[] {
                "ini Default_UnitSystem = US,ZoomStyle = TopLeft,VariableIdentifier = Symbol,SPAMaxX = 5000",
                "applied True Symbol True",
                "unit system US in code:False,SI:False,US:True mg/L",
                "language English Language" }, SumoJob.Start<Options>());
        }

        /// <summary>
        /// The unit-system rules M11 rests on: a system shows a native unit in its own unit, or
        /// unconverted where it has none; a system named "in hour" shows time in hours, others in
        /// days; the offset conversion (°C to F) goes both ways, also once a system lists F and
        /// days under the native units the converter starts with; one label takes one factor; an
        /// unknown native unit is an error.
        /// </summary>
        [Fact]
        public void UnitSystemsShowEachNativeUnitInTheirOwnUnit()
        {
            // A fresh converter, so the only conversions for these systems are the four added
            // below.
            var units = new UnitConverter();
            units.Add("g/m3", "US", "mg/L", 1);
            // m3 is converted only under "US in hours": 2 m3 × 264.172 = 528.344 gal, and
            // converting 528.344 back gives 2.0.
            units.Add("m3", "US in hours", "gal", 264.172);
            units.Add("°C", "US", "F", 1.8);
            units.Add("d", "US", "d", 1);
            // Under "US in hours", g/m3 has no entry, so it is shown unconverted as "g/m3", while
            // the time unit "ms" is shown as "h".
            units.CurrentUnitSystem = "US in hours";
            var shown = new List<object> { units.GetCurrentUnitForInCodeUnit("g/m3"), units.FromInCode(2, "!!SystemDefault!!", "m3"),
                units.ToInCode(528.344, "!!SystemDefault!!", "m3"), units.GetCurrentUnitForInCodeUnit("ms") };
            // Under "US", g/m3 shows as mg/L and "ms" as "d". The °C to F conversion applies the
            // 1.8 factor with the usual 32 offset: 100 °C gives 212 F, and 212 F back gives 100
            // °C.
            units.CurrentUnitSystem = "US";
            shown.AddRange(new object[] { units.GetConversion("g/m3").CurrentUnit, units.GetCurrentUnitForInCodeUnit("ms"),
                units.FromInCode(100, "F", "°C"), units.ToInCode(212, "F", "°C") });
            Assert.Equal(new object[] { "g/m3", 528.344, 2.0, "h", "mg/L", "d", 212.0, 100.0 }, shown);
            // g/m3 already has the label mg/L with factor 1, so giving that label factor 1000
            // under another system throws.
            Assert.Throws<InvalidOperationException>(() => units.Add("g/m3", "SI", "mg/L", 1000));
            // "kg" is not a native unit the converter knows, so the conversion fails with a
            // FormatException.
            Assert.Throws<FormatException>(() => units.FromInCode(1, "kg", "t"));
        }

        /// <summary>
        /// M12: on the built model, the core console sends a command; the initial conditions take
        /// the core's values; the user script runs with a start; the notes reach the plant;
        /// variables are shown by name or by symbol.
        /// </summary>
        public class Advanced : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                Enter(form, DyTabNames.Monitor);
                WaitFor(() => GSE.Engine.Initialized);
                // The console form is read from its field before the menu shows it, so the later
                // checks look at that same instance.
                var console = Field<AdvancedCoreWindow>(form, "form_acw");
                AdvancedMenu(form, "mi_corewindow_Click");
                var command = Find<TextBox>(console, "tb");
                command.Text = "set Sumo__Plant__Tank1__S_S 7";
                // Enter, sent as a key press, submits the command; the next line waits up to 5
                // seconds for the core to report the new value.
                User.Call(command, "OnKeyPress", new KeyPressEventArgs('\r'));
                WaitFor(() => GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Tank1__S_S") == "7", 5);
                // The console's timer handler is run once directly, so its variable tree and log
                // have caught up with the core before they are read.
                User.Click(console, "tm_Tick");
                var tree = Find<TreeView>(console, "sht");
                // Every core variable must appear exactly once in the tree; its FullPath splits
                // the double-underscore name into levels, so the expected path is
                // Sumo\Plant\Tank1\S_S.
                Result.Add("console " + console.Visible + " tree " + GSE.Engine.Core.CSumo_Get_Variables().All(v => tree.Nodes.Find(v, true).Length == 1)
                    + " " + tree.Nodes.Find("Sumo__Plant__Tank1__S_S", true)[0].FullPath + " S_S " + GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Tank1__S_S")
                    + " " + Find<RichTextBox>(console, "rtb").Text.Contains("] > set Sumo__Plant__Tank1__S_S 7"));

                // S_S_0 starts at 10; after the update it holds 7, the value set through the
                // console above, so these steps must run after the console step.
                var initial = GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1").Parameters.ParameterBySymbol["S_S_0"];
                Result.Add("S_S_0 " + initial.SumoName + " " + initial.Value);
                AdvancedMenu(form, "mi_updateinitialconditions_Click");
                Result.Add("initial conditions " + Field<ToolStripMenuItem>(form, "mi_updateinitialconditions").Enabled + " " + initial.Value);

                AdvancedMenu(form, "mi_userscript_Click");
                // The script is set before the run starts, and the finish counter is registered
                // before Start, so this run's end is counted and V reads 2000 afterwards.
                GSE.ScriptForm.SetText("set Sumo__Plant__Tank1__param__V 2000;", false);
                int finished = 0;
                GSE.Engine.SimulationFinished.RegisterPermanent((s, e) => finished++);
                Enter(form, DyTabNames.Simulate);
                Start(7);
                Result.Add("script " + GSE.ScriptForm.Visible + " " + WaitFor(() => finished == 1, 20) + " V " + GSE.Engine.Core.CSumo_Var_Get("Sumo__Plant__Tank1__param__V"));

                User.Click(form, "mi_notes_Click");
                var note = Find<RichTextBox>(GSE.NoteForm, "rtb");
                note.Text = "Check the aeration";
                // Losing focus is what hands the note text to the plant; GetNoteRtf then shows
                // whether it arrived.
                User.Call(note, "OnLostFocus", EventArgs.Empty);
                Result.Add("notes " + GSE.NoteForm.Visible + " " + GSE.PlantSetup.GetNoteRtf().Contains("Check the aeration") + " " + GSE.NoteForm.Text);

                Enter(form, DyTabNames.Monitor);
                User.Click(GSE.OutputSetup, "bt_timechart_Click");
                // Last() is the time chart that the button has just appended to the outputs.
                var chart = (TimeChartTab)MainForm.CurrentProject.Results.Outputs.Last();
                var volume = VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Plant__Tank1__param__V");
                Drop(chart, new VariableItemsArgs(new List<VariableItem> { volume }), new System.Drawing.Point(chart.Width / 2, chart.Height / 2));
                // Each menu choice relabels the chart line, moves the search box selection (1 for
                // name, 2 for symbol) and swaps which of the two items is checked.
                foreach (string handler in new[] { "mi_variablename_Click", "mi_variablesymbol_Click" })
                {
                    AdvancedMenu(form, handler);
                    Result.Add(handler + " " + chart.Chart.Chart.TimeLines[0].FormattedName + " " + GSE.OutputSetup.vtree.cb_search.SelectedIndex
                        + " " + Field<ToolStripMenuItem>(form, "mi_variablename").Checked + " " + Field<ToolStripMenuItem>(form, "mi_variablesymbol").Checked);
                }
            }
        }

        [Fact]
        public void ConsoleScriptNotesNamesAndInitialConditionsWorkOnTheBuiltModel()
        {
            Assert.Equal(new[] {
                "console True tree True Sumo\\Plant\\Tank1\\S_S S_S 7 True",
                "S_S_0 Sumo__Plant__Tank1__param__S_S_0 10",
                "initial conditions True 7",
                "script True True V 2000",
                "notes True True Notes - Demo plant",
                "mi_variablename_Click Volume (Tank1..param) 1 True False",
                "mi_variablesymbol_Click V (Tank1..param) 2 False True" }, SumoJob.Start<Advanced>());
        }

        /// <summary>
        /// M12: the XML debugger on the built model (namespaces, variables, blocks, equations, the
        /// dependency walker) and the debug menu (unit info table, debug charts, extra charts).
        /// </summary>
        public class Debugger : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                Enter(form, DyTabNames.Monitor);
                WaitFor(() => GSE.Engine.Initialized);
                var advanced = Field<ToolStripMenuItem>(form, "mi_advanced");
                advanced.ShowDropDown();
                // The debugger item is found by its Ctrl+Shift+X shortcut rather than by its text.
                advanced.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.ShortcutKeys == (Keys.Control | Keys.Shift | Keys.X)).PerformClick();
                advanced.HideDropDown();
                var debugger = Application.OpenForms.OfType<XmlDebuggerForm>().Single();
                User.Click(debugger, "mi_loadcurrent_Click");
                var namespaces = Find<TreeView>(debugger, "tv_ns");
                var blocks = Find<TreeView>(debugger, "tv_blocks");
                Result.Add("namespaces " + string.Join(",", All(namespaces.Nodes).Select(n => n.Text)));
                Result.Add("blocks " + string.Join(",", blocks.Nodes.Cast<TreeNode>().Select(n => n.Text)));

                // Clicking the Tank1 namespace lists its variables in the variable control.
                User.Call(namespaces, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(All(namespaces.Nodes).First(n => n.Text == "Tank1"), MouseButtons.Left, 1, 0, 0));
                var variables = Find<VariableListControl>(debugger, "vlc").VariableList;
                Result.Add("variables " + string.Join(",", variables.Items.Cast<SumoVariable>().Select(v => v.Name)));
                // Selecting S_S fills the attribute grid and the private equation list, which is
                // read by reflection for its count (4 here).
                variables.SelectedItem = variables.Items.Cast<SumoVariable>().First(v => v.Name == "S_S");
                var equations = Field<System.Collections.IList>(debugger, "_equationsToShow");
                Result.Add("variable " + string.Join("|", Find<DataGridView>(debugger, "dgv_varattr").Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value)) + ", equations " + equations.Count);
                // Clicking the first section under the Algebraic block replaces the equation list,
                // so the same list now holds 19 equations.
                User.Call(blocks, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(All(blocks.Nodes).First(n => n.Text == "Algebraic").Nodes[0], MouseButtons.Left, 1, 0, 0));
                Result.Add("section " + string.Join("|", Find<DataGridView>(debugger, "dgv_section").Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value)) + ", equations " + equations.Count);

                // TranslationOptions is set before both builds and read back after each one; the
                // expected "options c" shows that neither build changes it.
                GSE.Settings.INI.Values["TranslationOptions"] = "c";
                foreach (string build in new[] { "sorted", "nonsorted" })
                {
                    User.Click(debugger, "mi_build" + build + "_Click");
                    // Each build writes debug_sorted.xml or debug_nonsorted.xml to the project
                    // data folder. The window title's text after its last '(' names the build, for
                    // example "not sorted)", and only the sorted file contains symbol attributes.
                    Result.Add(debugger.Text.Split('(').Last() + " " + All(namespaces.Nodes).Count() + " namespaces, symbols "
                        + File.ReadAllText(Path.Combine(MainForm.CurrentProject.ProjectDataPath, "debug_" + build + ".xml")).Contains(" symbol=") + ", options " + GSE.Settings.INI.GetString("TranslationOptions", ""));
                }
                User.Click(debugger, "dependencyWalkerToolStripMenuItem_Click");
                var walker = Field<DependencyWalkerForm>(debugger, "_dwf");
                var search = Field<VariableListControl>(walker, "vlc");
                // Typing the name filters the walker's list, and selecting the first match shows
                // what that variable depends on and what uses it.
                search.Controls.OfType<TextBox>().Single().Text = "Tank1__r_S_S";
                search.VariableList.SelectedIndex = 0;
                Func<string, string> listed = name =>
                {
                    var list = Field<ListBox>(walker, name);
                    return string.Join(",", list.Items.Cast<object>().Select(list.GetItemText));
                };
                Result.Add("walker " + walker.Visible + " " + Field<Label>(walker, "lb_current").Text + " on " + listed("lb_dependsOn") + " by " + listed("lb_usedBy"));

                // The unit info table reports whichever unit is selected on the board, here unit 2
                // (Tank1).
                GSE.DrawingBoard.PlantView.Selected = GSE.WorkingTable.Units[2];
                User.Click(form, "mi_procunitinfo_Click");
                var info = Find<DataGridView>(Application.OpenForms.OfType<DebugTableForm>().Single(), "dgv");
                Result.Add("unit info " + string.Join(",", info.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells[0].Value != "Excel File").Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value)));
                var debug = Field<ToolStripMenuItem>(form, "mi_debug").DropDownItems.Cast<ToolStripItem>();
                debug.Single(i => i.Text == "Add Debug Charts").PerformClick();
                string extra = Path.Combine(Root, "Extra.sumochart");
                // A minimal chart file with one table tab referring to S_S; loading it adds the
                // tab "Extra" after the "Debug counters" tab.
                File.WriteAllText(extra, "<SumoProject><ResultsData><tabletab name=\"Extra\"><table><column name=\"Tank1\" reference=\"Sumo__Plant__Tank1__S_S\" arrayindex=\"-1\" width=\"-1\"/></table></tabletab></ResultsData></SumoProject>");
                User.AnswerFile(extra);
                debug.Single(i => i.Text == "Load Extra Charts").PerformClick();
                // Skip(1) leaves out the strip's first page, which is not a chart tab.
                Result.Add("charts " + string.Join(",", GSE.OutputSetup.GetChartTabs().TabPages.Skip(1).Select(t => t.ITCPage_Text)));
            }
        }

        [Fact]
        public void XmlDebuggerAndDebugMenuWorkOnTheBuiltModel()
        {
            Assert.Equal(new[] {
                "namespaces Sumo,Plant,param,Demo,Influent1,param,out,Tank1,param,dt,in,out,ras,Settler1,param,in,uf,out,Pipe1,Pipe2,Pipe4,Effluent1,in,Pipe3",
                "blocks LoadBlock,ZeroTime,Integrated,Algebraic,SumoXMLDebugger",
                "variables S_S,X_B,growth,decay,r_S_S,r_X_B,Q,L_V",
                "variable Sumo__Plant__Tank1__S_S (#17)|StateVariable (#0)|REALARRAY (#3)|N/A|none||0, equations 4",
                "section Algebraic|1|Core|, equations 19",
                "sorted) 24 namespaces, symbols True, options c",
                "not sorted) 24 namespaces, symbols False, options c",
                "walker True Sumo__Plant__Tank1__r_S_S (SystemState) on Sumo__Plant__Tank1__growth,Sumo__Plant__param__Demo__Y by Sumo__Plant__Tank1__dt__S_S",
                "unit info Identifier=2,Sumo Name=Tank1,Category=Basic,Component Name=Tank,Multi Process Unit - Interface= Tank,Multi Process Unit - Size=1,Label Text=Tank1,Display Port=(null),=,Tank=OK",
                "charts Debug counters,Extra" }, SumoJob.Start<Debugger>());
        }

        /// <summary>
        /// M14: Ctrl+Alt+Shift+G, typed on the main window, opens the hidden game tab; a round is
        /// played to its end and counted.
        /// </summary>
        public class Game : PanelJob
        {
            private protected override void Job(MainForm form)
            {
                var tab = Field<Control>(form, "tp_game");
                // Real key-down and key-up events are sent to the window by its handle through an
                // external process, with pauses between them; WaitForExit blocks until the whole
                // chord has been sent.
                Process.Start(new ProcessStartInfo("xdotool", "windowfocus " + form.Handle + " sleep 0.3 keydown ctrl+alt+shift+g sleep 0.3 keyup g sleep 0.3 keyup ctrl+alt+shift")
                    { UseShellExecute = false }).WaitForExit();
                Result.Add("game tab " + WaitFor(() => tab.Visible, 5) + " " + form.tc.SelectedTabIndex);

                var game = tab.Controls.OfType<TheSumoPanel>().Single();
                // A click in the middle starts a round: gameresult is 0 and the timer is enabled.
                User.Call(game, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, game.Width / 2, game.Height / 2, 0));
                Result.Add("round " + Field<int>(game, "gameresult") + " " + Field<Timer>(game, "tm").Enabled);
                // Timer ticks are driven by hand until the absolute value of gameresult reaches 2,
                // with at most 5000 ticks so a round that never ends cannot hang the test.
                for (int tick = 0; tick < 5000 && Math.Abs(Field<int>(game, "gameresult")) != 2; tick++)
                    User.Click(game, "tm_Tick");
                int result = Field<int>(game, "gameresult");
                // Integer division gives the expected level: a result of 2 gives level 2, and a
                // result of -2 gives level 0.
                Result.Add("ended " + Math.Abs(result) + ", level counted " + (Field<int>(game, "level") == 1 + result / 2));
            }
        }

        [Fact]
        public void CtrlAltShiftGOpensTheGameTabAndARoundIsPlayed()
        {
            // The game tab is expected at index 6 of the main tab control.
            Assert.Equal(new[] { "game tab True 6", "round 0 True", "ended 2, level counted True" },
                SumoJob.Start<Game>());
        }
    }
}
