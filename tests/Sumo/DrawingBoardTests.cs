/*
 * These tests drive the drawing board and the model setup tab of the main form through their
 * controls, context menus and public methods. Each nested job runs inside SumoJob.Start and
 * appends strings to Result, and the matching Fact compares that list with its expected lines.
 * UndoRedo takes the undo manager's newest command and reports the state after the edit, after
 * Undo and after Redo, so one line shows whether an edit reverses and comes back. Menu converts
 * plant coordinates to picture box pixels under the current zoom. Within each job the steps build
 * on each other: later edits act on units, names and selections that earlier steps left behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Main;
using Sumo.Support.EventArguments;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Support.Undomanager;
using Xunit;

namespace Tests.Sumo
{
    /// <summary>
    /// M3 and M4: the drawing board (Configure tab) and the model setup tab, through the panels'
    /// controls; each edit is undone and redone through the command the undo manager holds.
    /// </summary>
    public class DrawingBoardTests
    {
        /// <summary>
        /// The newest command: its message and the state after it, after its Undo and after its
        /// Redo (the undo manager's own Undo asks the licence first, which the core stand-in
        /// refuses).
        /// </summary>
        static string UndoRedo(Func<string> state)
        {
            // The edit made just before the call must be the one the manager recorded last;
            // otherwise the line would describe an earlier command.
            ICommand command = UndoManager.Instance.GetLastExecutedInContext(null);
            string done = state();
            command.Undo();
            string undone = state();
            command.Redo();
            // The line reads message | after edit | after Undo | after Redo. In "Undo rotate:
            // Tank2 | 1 | 0 | 1", the rotation count goes from 1 down to 0 and back, so the first
            // and last values must agree.
            return command.Message() + " | " + done + " | " + undone + " | " + state();
        }

        /// <summary>
        /// Right-clicks the board at a point of the plant (a spot of a unit, the middle of a pipe, a
        /// free place), which opens that thing's menu, and clicks the menu's item.
        /// </summary>
        static void Menu(PointF at, string item)
        {
            var board = GSE.DrawingBoard;
            // PictureBoxCoords turns plant coordinates into pixels of the picture box under the
            // current zoom. Point.Round picks the nearest pixel, and whatever lies under that
            // pixel decides which menu opens.
            PanelJob.Press(board, Point.Round(board.PlantView.PictureBoxCoords(at.X, at.Y)), MouseButtons.Right);
            // The item is found by its control name, so a menu without that item fails here rather
            // than clicking something else.
            PanelJob.Choose(User.Get<ToolStripItem>(board, item));
        }

        /// <summary>A point of the unit off the middle height, where pipes run to its ports.</summary>
        static PointF Spot(ProcUnit unit) => new PointF(unit.Left + unit.Width / 4, unit.Top + unit.Height / 4);

        /// <summary>
        /// Add units, connect and disconnect pipes, move, rotate, mirror, rename, copy and paste,
        /// delete, each undone and redone.
        /// </summary>
        public class Edits : UserJob
        {
            /// <summary>
            /// The job acts on the project the form has open; the Identifier filters below hide the
            /// plant it already has.
            /// </summary>
            private protected override void Use(MainForm form)
            {
                PanelJob.Enter(form, DyTabNames.DrawingBoard);
                var board = GSE.DrawingBoard;
                var view = board.PlantView;
                var table = GSE.WorkingTable;
                // Drops a palette unit at (x, 200) and returns the view's selection, which relies
                // on a successful drop selecting the new unit.
                Func<string, int, ProcUnit> drag = (name, x) =>
                {
                    PanelJob.Expect(PanelJob.Drop(board, new ObjectSelectedEventArgs { Object = UnitPalette.Instance().Units[name] }, new Point(x, 200)), "the board takes " + name);
                    return view.Selected;
                };
                // Only non-pipe units with an Identifier above 8 are listed. In the expected lines
                // these are the units this job adds, such as Tank2.
                Func<string> units = () => string.Join(",", table.Units.Values.Where(u => u.Identifier > 8 && !UnitPalette.Instance().IsPipeUnit(u)).Select(u => u.Name));
                // Each pipe is written as the unit owning its output, then ">", then the unit
                // owning its input, for example Tank2>Effluent2.
                Func<string> pipes = () => string.Join(",", table.Pipes.Values.Where(p => p.Identifier > 8).Select(p => p.Output.Owner.Name + ">" + p.Input.Owner.Name));

                var tank = drag("tank", 200);
                Result.Add(UndoRedo(units));
                var effluent = drag("effluent", 400);
                // The pipe is connected through the table directly rather than by the mouse, from
                // the tank's first output connector to the effluent's first connector.
                table.Connect(tank.Connectors.First(c => c.CType == ConIO.Outp), effluent.Connectors[0]);
                // Single throws unless the connect left exactly one pipe on that output.
                var pipe = tank.Connectors.First(c => c.CType == ConIO.Outp).Pipes.Single();
                Result.Add(UndoRedo(pipes));
                // The pipe's midpoint opens the pipe's own menu, not a unit's.
                Menu(pipe.MidPoint, "mi_disconnectPipe");
                Result.Add(UndoRedo(pipes));
                // The pipe is connected again after the disconnect was redone, so the copy and the
                // delete below also handle a pipe.
                table.Connect(tank.Connectors.First(c => c.CType == ConIO.Outp), effluent.Connectors[0]);

                view.ClearUnitSelection();
                view.AddUnitToSelection(tank);
                // The offset goes between StartMoveSelectedUnits and StopMoveSelectedUnits so that
                // the move is recorded as one command.
                view.StartMoveSelectedUnits();
                tank.Left += 50;
                view.StopMoveSelectedUnits();
                // The left edge is taken after the move, so the traced value is 0 after the move
                // and after Redo, and -50 after Undo.
                float left = tank.Left;
                Result.Add(UndoRedo(() => (tank.Left - left).ToString()));
                Menu(Spot(tank), "mi_rotateClockwise");
                Result.Add(UndoRedo(() => tank.Rotates.ToString()));
                Menu(Spot(tank), "mi_horizontalmirror");
                Result.Add(UndoRedo(() => tank.HorizontalMirror + " " + tank.VerticalMirror));
                // The rename goes through the board's method, which records a rename command,
                // rather than setting Name directly.
                board.ChangeUnitName(tank, "Reactor");
                Result.Add(UndoRedo(() => tank.Name));

                // Tank is still selected, so both units and the pipe between them are copied. The
                // pasted names gain "_1", as in Reactor_1>Effluent2_1.
                view.AddUnitToSelection(effluent);
                Menu(Spot(effluent), "mi_copy");
                // The point lies 100 past the right edge of every unit, a free place whose menu
                // offers paste.
                Menu(new PointF(table.Units.Values.Max(u => u.Left + u.Width) + 100, effluent.Top), "mi_paste");
                Result.Add(UndoRedo(() => units() + " " + pipes()));

                // Only the tank is deleted, and its pipe Reactor>Effluent2 goes with it, while the
                // pasted copies stay.
                view.ClearUnitSelection();
                view.AddUnitToSelection(tank);
                // The delete is started by the name of its click handler rather than through a
                // context menu.
                User.Click(form, "mi_delete_Click");
                Result.Add(UndoRedo(() => units() + " " + pipes()));
            }
        }

        [Fact]
        public void DrawingBoardEditsAreUndoneAndRedone()
        {
            // The pasted units and pipe keep the originals' names with "_1" added; the deleted
            // line lacks Reactor and its pipe.
            string pasted = "Reactor,Effluent2,Reactor_1,Effluent2_1 Reactor>Effluent2,Reactor_1>Effluent2_1";
            string deleted = "Effluent2,Reactor_1,Effluent2_1 Reactor_1>Effluent2_1";
            Assert.Equal(new[] {
                "Undo add unit: Tank2 | Tank2 |  | Tank2",
                "Undo pipe connect: Effluent2, Tank2 | Tank2>Effluent2 |  | Tank2>Effluent2",
                "Undo pipe disconnect: Effluent2, Tank2 |  | Tank2>Effluent2 | ",
                "Undo move unit: Tank2 | 0 | -50 | 0",
                "Undo rotate: Tank2 | 1 | 0 | 1",
                "Undo mirror: Tank2 | False True | False False | False True",
                "Undo rename unit: Tank2, Reactor | Reactor | Tank2 | Reactor",
                "Undo paste | " + pasted + " | Reactor,Effluent2 Reactor>Effluent2 | " + pasted,
                "Undo remove unit: Tank | " + deleted + " | " + pasted + " | " + deleted }, SumoJob.Start<Edits>());
        }

        /// <summary>
        /// Zoom, unit and pipe names, tidy and distribute, notes, the plant image export and the
        /// tank's options panel: its attribute and its option table, each set as a click does.
        /// </summary>
        public class View : UserJob
        {
            private protected override void Use(MainForm form)
            {
                PanelJob.Enter(form, DyTabNames.DrawingBoard);
                var board = GSE.DrawingBoard;
                var view = board.PlantView;
                var table = GSE.WorkingTable;
                // Single throws if no unit or several carry the name, so a failed rename would
                // stop the job here.
                Func<string, ProcUnit> unit = name => table.Units.Values.Single(u => u.Name == name);

                // Per the expected lines, a bar value of 50 gives a zoom of 4.50.
                User.Get<TrackBar>(form, "_zoombar").Value = 50;
                Result.Add("zoom " + view.Zoom.ToString("0.00"));

                foreach (string item in new[] { "mi_pipenames", "mi_showProcUnitnames" })
                {
                    // Pending paints are handled first, so only a paint caused by the click below
                    // is counted.
                    Application.DoEvents();
                    int painted = 0;
                    PaintEventHandler paint = (s, e) => painted++;
                    board.Paint += paint;
                    User.Get<ToolStripMenuItem>(form, item).PerformClick();
                    // The board counts as redrawn if at least one Paint event arrives after the
                    // click before WaitFor gives up.
                    Result.Add(item + " redrawn " + WaitFor(() => painted > 0, 2));
                    board.Paint -= paint;
                }
                // The expected "True False" means every pipe shows its name and no listed unit
                // does after both toggles.
                Result.Add("names " + table.Pipes.Values.All(p => p.ShowName) + " " + table.Units.Values.Where(u => u.Identifier > 0 && !UnitPalette.Instance().IsPipeUnit(u)).Any(u => u.ShowName));
                view.ClearUnitSelection();
                view.AddUnitToSelection(unit("Tank1"));
                Menu(Spot(unit("Tank1")), "mi_showname");
                Result.Add(UndoRedo(() => unit("Tank1").ShowName.ToString()));

                // Tidying acts on the whole selection; in the expected line Effluent1's Top goes
                // from 120 to 130.
                view.SelectAll();
                Menu(Spot(unit("Effluent1")), "mi_beautifulize");
                Result.Add(UndoRedo(() => unit("Effluent1").Top.ToString()));

                view.ClearUnitSelection();
                foreach (string name in new[] { "Influent1", "Tank1", "Settler1" })
                    view.AddUnitToSelection(unit(name));
                // Tank1 is placed at 300 outside any command, so undoing the distribution restores
                // 300 and redoing gives 220.
                unit("Tank1").Left = 300;
                Menu(Spot(unit("Tank1")), "mi_hdistribute");
                Result.Add(UndoRedo(() => unit("Tank1").Left.ToString()));

                view.ClearUnitSelection();
                // The view's Selected value, the selection set and the changed event are all set,
                // so the options panel fills in for Tank1.
                view.Selected = unit("Tank1");
                view.AddUnitToSelection(unit("Tank1"));
                view.Ev_SelectionChanged(true);
                var options = User.Get<PUSelectPanel>(GSE.PlantSetup, "pn_puselect");
                // Controls are matched on their exact Text; the listing below trims and skips
                // blank or hidden ones.
                Func<string, Control> option = text => options.Controls.Cast<Control>().Single(c => c.Text == text);
                Result.Add("options " + options.Parent.Enabled + " " + string.Join(",", options.Controls.Cast<Control>().Where(c => c.Visible && c.Text.Trim() != "").Select(c => c.Text.Trim())));
                PanelJob.Press(option("Aerated"));
                Result.Add(UndoRedo(() => unit("Tank1").Attributes.GetAttributeValue("Aerated").ToString()));
                // Picking Plug flow changes the selected item of the tank's Mixing group, and Undo
                // returns it to Completely mixed.
                PanelJob.Press(option("Plug flow"));
                Result.Add(UndoRedo(() => unit("Tank1").ModelBased.GUIGroups["Mixing"].Selected.Name));

                // The flag is cleared so the check below shows that typing the notes alone marks
                // the project modified.
                MainForm.CurrentProject.IsProjectModified = false;
                User.Get<RichTextBox>(GSE.PlantSetup, "rtb_notes").Text = "Aeration at night";
                Result.Add("notes " + MainForm.CurrentProject.IsProjectModified + " " + GSE.PlantSetup.GetNoteRtf().Contains("Aeration at night"));

                // The handler takes only boxes with an OK button and returns false for any other
                // box. It records the title, labels and text fields, then accepts the defaults.
                User.Answer(box =>
                {
                    var ok = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "OK");
                    if (ok == null)
                        return false;
                    Result.Add("input " + box.Text + ": " + string.Join(" ", box.Controls.OfType<Label>().Select(c => c.Text).Concat(box.Controls.OfType<TextBox>().Select(c => c.Text))));
                    ok.PerformClick();
                    return true;
                });
                // The export writes image.png into the project's data path, which the bitmap below
                // opens.
                User.Get<ToolStripMenuItem>(form, "mi_exportDrawingboardImage").PerformClick();
                // The pipes are drawn in the opaque default colour of the settings.
                Color pipe = PipeColorPalette.DefaultColor;
                // Every pixel is compared by ARGB with the default pipe colour; more than 100
                // exact matches count as drawn pipes. The exact match is only checked if that
                // colour is fully opaque (alpha 255).
                using (var image = new Bitmap(Path.Combine(MainForm.CurrentProject.ProjectDataPath, "image.png")))
                    Result.Add("image " + image.Width + ", pipe pixels " + (pipe.A == 255 && Enumerable.Range(0, image.Width * image.Height).Count(i => image.GetPixel(i % image.Width, i / image.Width).ToArgb() == pipe.ToArgb()) > 100));
            }
        }

        [Fact]
        public void DrawingBoardViewNamesLayoutNotesImageAndAttributes()
        {
            Assert.Equal(new[] {
                "zoom 4.50",
                "mi_pipenames redrawn True", "mi_showProcUnitnames redrawn True",
                "names True False",
                "Undo showname: Tank1 | True | False | True",
                "Undo move unit: Effluent1 | 130 | 120 | 130",
                "Undo distribute units horizontal | 220 | 300 | 220",
                "options True Mixing,Completely mixed,Plug flow,Aerated",
                "Undo change attribute: Tank1, Aerated, True | True | False | True",
                "Undo change puoption: Tank1 | Plug flow | Completely mixed | Plug flow",
                "notes True True",
                "input Export Drawingboard Image: Set Image zoom: 100%",
                "image 534, pipe pixels True" }, SumoJob.Start<View>());
        }

        /// <summary>
        /// M4: the model library's categories, a model option picked and a model parameter edited on
        /// the model setup tab.
        /// </summary>
        public class ModelSetupTab : UserJob
        {
            private protected override void Use(MainForm form)
            {
                PanelJob.Enter(form, DyTabNames.ModelSetup);
                var project = MainForm.CurrentProject;
                var library = User.Get<ModelLibraryViewer>(GSE.ModelSetup, "ml_chooser");
                // Each category is written with its open or closed state and the names of its
                // models.
                Result.Add("library " + string.Join(",", library.Categories.Select(c => c.Key + (c.Value.Closed ? " closed" : " open") + ": " + string.Join(",", c.Value.Objects.Select(o => ((Model)o.Object).Name)))));
                // Both flags are cleared so that each line below shows what one change alone sets.
                project.IsPlantModified = project.IsProjectModified = false;
                var gas = GSE.SystemCode.ModelOptions.Tables["Gas phase"];
                // Pressing the option's label selects it. The expected line has the plant's gas
                // phase and the option symbol move together, and the plant flagged for a rebuild.
                PanelJob.Press(gas.Table["OXYGEN"].Label);
                Result.Add(UndoRedo(() => GSE.WorkingTable.GasPhase + " " + gas.Selected.Symbol) + " rebuild " + project.IsPlantModified);

                project.IsPlantModified = project.IsProjectModified = false;
                // Choosing the first parameter table fills the grid the edit below writes to.
                User.Get<ListBox>(GSE.ModelSetup, "lb_partable").SelectedIndex = 0;
                var table = User.Get<SumoFinalTableView>(GSE.ModelSetup, "stv_globalParameters");
                // The parameter object is taken before the edit, so Undo and Redo are read on the
                // same object.
                var parameter = table.DataSource[0].Tag;
                DataGridView grid = table.DataGridView;
                // Writing the value cell acts as a user edit. Per the expected line, the value
                // goes from 6 to 7.5, marking the project changed but asking for no rebuild.
                grid.Rows[0].Cells[grid.Columns["@TR_TABLEVIEW_HEADER_VALUE"].Index].Value = "7.5";
                Result.Add(UndoRedo(() => parameter.Name + " " + parameter.Value) + " changed " + project.IsProjectModified + " rebuild " + project.IsPlantModified);
            }
        }

        [Fact]
        public void ModelOptionAndParameterChangeOnModelSetup()
        {
            Assert.Equal(new[] {
                "library Full plant models open: Demo",
                "Modeloption: Pure oxygen | oxygen OXYGEN | air AIR | oxygen OXYGEN rebuild True",
                "Undo parameter change: Maximum growth rate | Maximum growth rate 7.5 | Maximum growth rate 6 | Maximum growth rate 7.5 changed True rebuild False" }, SumoJob.Start<ModelSetupTab>());
        }

        /// <summary>
        /// The rules under the edits: which edits ask for a rebuild, the unit name rules, and the
        /// undo manager dropping an edit while the licence is inactive.
        /// </summary>
        public class Rules : UserJob
        {
            private protected override void Use(MainForm form)
            {
                var project = MainForm.CurrentProject;
                var board = GSE.DrawingBoard;
                var view = board.PlantView;
                var tank = GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1");
                // Per the expected lines, a move marks only the project modified, while a rename
                // marks the plant too.
                project.IsPlantModified = project.IsProjectModified = false;
                view.ClearUnitSelection();
                view.AddUnitToSelection(tank);
                view.StartMoveSelectedUnits();
                tank.Left += 10;
                view.StopMoveSelectedUnits();
                Result.Add("move " + project.IsProjectModified + " " + project.IsPlantModified);
                board.ChangeUnitName(tank, "Reactor");
                Result.Add("rename " + project.IsProjectModified + " " + project.IsPlantModified);

                // Every rejected name raises one warning that lands in Result. "Reactor" raises
                // none, being the unit's current name, and "Tank_2" is accepted, so it is the name
                // kept.
                board.Warning.RegisterPermanent((s, e) => Result.Add(e.Message));
                foreach (string name in new[] { "Reactor", "Settler1", "Pipe1", "_Tank", "Tank_", "Big__tank", "Big tank", "param", "Demo", "", "Tank_2" })
                    board.ChangeUnitName(tank, name);
                Result.Add("name " + tank.Name);

                // With the engine's core attached, the undo manager checks the licence before
                // recording the rename. Per the expected lines it is refused: the licence box gets
                // Cancel, the quit box gets No, the name stays Tank_2 and the form ends disposed.
                UndoManager.Instance.Core = GSE.Engine.Core;
                PanelJob.Reply(Result, "Cancel");
                PanelJob.Reply(Result, "No");
                board.ChangeUnitName(tank, "Reactor3");
                Result.Add("inactive " + tank.Name + " closed " + form.IsDisposed);
            }
        }

        [Fact]
        public void EditRulesNamesAndInactiveLicence()
        {
            Assert.Equal(new[] {
                "move True False", "rename True True",
                "Drawingboard invalid name procunit name: Settler1",
                "Drawingboard invalid name pipe name: Pipe1",
                "Drawingboard invalid name starts with special: _Tank",
                "Drawingboard invalid name starts with special: Tank_",
                "Drawingboard invalid name invalid character: Big__tank",
                "Drawingboard invalid name invalid character: Big tank",
                "Drawingboard invalid name keyword: param",
                "Drawingboard invalid name modelname: Demo",
                "Drawingboard invalid name noname given: ",
                "name Tank_2",
                "box License: The license is no longer active (code 1). Restore it to go on; when asked, OK checks it again and Cancel closes the program.",
                "box Quit: " + ProjectTests.QuitBox,
                "inactive Tank_2 closed True" }, SumoJob.Start<Rules>());
        }
    }
}
