/*
 * Handles the main window's menu, keyboard, timer and settings events. It applies stored user
 * settings to tabs and menus, maps the zoom bar to a zoom factor, keeps the recent-projects list
 * in a file guarded by a named mutex, and coordinates shutdown. Several handlers are also called
 * as plain methods: ApplyUserSettings calls the zoom-type click handlers, and the key handler
 * sends shortcuts to the same menu handlers. The save state links closing and the save timer:
 * closing waits on a dialog while a save runs, and the timer gives up after sixty ticks.
 * SavedProject reads the list through LoadRecentProjects, puts the new file first and writes the
 * list back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Sumo.GSE;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    partial class MainForm
    {


        /// <summary>
        /// Pushes the stored INI settings into menus, tab buttons and chart tabs; each step assigns
        /// state outright instead of toggling it, so calling this again after the settings dialog
        /// gives the same result.
        /// </summary>
        private void ApplyUserSettings()
        {
 
            // A missing or unknown ZoomStyle falls through to the mouse-centred zoom; going
            // through the click handlers keeps the menu check marks and ZoomType in step.
            switch (Settings.INI.GetString("ZoomStyle", ""))
            {
                case "TopLeft":
                    mi_zoomtopleft_Click(this, null);
                    break;
                case "Mouse":
                default:
                    mi_zoommouse_Click(this, null);
                    break;
            }

            // The comparison is case-insensitive, so "Symbol" and "SYMBOL" both select symbols;
            // anything else, including a missing key, selects names.
            switch (Settings.INI.GetString("VariableIdentifier", "").ToLowerInvariant())
            {
                case "name":
                default:
                    SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Name;
                    break;
                case "symbol":
                    SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Symbol;
                    break;
            }

            // Model setup, configure and plantwide buttons stay hidden under a Viewer licence
            // whatever the INI says, and the NoModelOptions command-line switch also hides model
            // setup; every visibility key defaults to hidden.
            tp_modelsetup.ButtonVisible = !GSE.CommandLineArguments.NoModelOptions && Settings.INI.GetBoolean("ModelSetup_Visible", false) && GSE.License.Result != Engine.LicenseTypeResult.Viewer;
            tp_drawingboard.ButtonVisible = Settings.INI.GetBoolean("Configure_Visible", false) && GSE.License.Result != Engine.LicenseTypeResult.Viewer;
            tp_plantwide.ButtonVisible = Settings.INI.GetBoolean("Plantwide_Visible", false) && GSE.License.Result != Engine.LicenseTypeResult.Viewer;
            // The input and input-constants tab buttons share the single InputSetup_Visible key.
            tp_inputconstants.ButtonVisible = tp_input.ButtonVisible = Settings.INI.GetBoolean("InputSetup_Visible", false);
            tp_monitor.ButtonVisible = Settings.INI.GetBoolean("OutputSetup_Visible", false);
            mi_variablename.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name;
            mi_variablesymbol.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol;
            // Search box entry 1 pairs with names and entry 2 with symbols, the same mapping
            // mi_variablename_Click uses.
            monitor.vtree.cb_search.SelectedIndex = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name ? 1 : 2;
            dboard.ApplyManualOptions();
            tc.ResetMap();

            //The line below is to correct for an issue where the user changes the variable name 
            //setting before loading an input file, so the tooltips would be colored red.
            if (GSE.Engine.Core.ModelLoaded == Sumo.Engine.ModelLoadedStatus.Initialized)
            {
                // Chart tabs only re-read the engine once a model is initialized; each tab page is
                // cast to OutputTab, so the monitor must hold only such pages.
                foreach (Basic.Panels.ITCPage c in monitor.GetChartTabs().TabPages)
                {
                    ((Charts.OutputTab)c).UpdateFromEngine(GSE.Engine);
                }
            }

            // Output-setup chart tabs get the new settings whether or not a model is loaded.
            foreach( Basic.Panels.ITCPage c in GSE.OutputSetup.GetChartTabs().TabPages)
            {
                ((Charts.OutputTab)c).ApplyUserSettings();
            }

            this.Refresh();
        }

        /// <summary>
        /// May be raised off the UI thread; Invoke re-enters this method on the UI thread and waits
        /// for it, so the label is only touched there.
        /// </summary>
        private void _table_GlobalModelChanged(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate () { _table_GlobalModelChanged(sender, e); });
                return;
            }

            Logic.Models.Model sumolib = _table.GlobalModel;

            // Shows "none" when no global model is set.
            lb_model.Text = sumolib == null ? "none" : sumolib.Name;

            this.Refresh();
        }

        private void mi_examples_Click(object sender, EventArgs e)
        {
            // The clicked item's ToString text is the key into the examples table, and that
            // entry's FullPath is loaded as a new project.
            LoadNewProject(this, new StringEventArgs(_examples.Examples[sender.ToString()].FullPath));
        }

        /// <summary>
        /// Maps the signed bar position to a scale factor with a different slope on each side of
        /// zero: -100 gives 1 - 0.95 = 0.05, 0 gives 1, and +100 gives 1 + 7 = 8.
        /// </summary>
        private double ZoomBarToZoomFactor(int value)
        {
            if (value < 0)
                return 1f + 0.95f * (value) * 0.01;
            if (value > 0)
                return 1f + 7 * (value) * 0.01;

            return 1;
        }
        /// <summary>
        /// Inverse of ZoomBarToZoomFactor: 0.525 gives (0.475 / 0.95) * 100 - 100 = -50 and 4.5
        /// gives (3.5 / 7) * 100 = 50; the int cast truncates toward zero, so a factor between
        /// steps lands on the step nearer 0.
        /// </summary>
        private int ZoomFactorToZoomBar(double factor)
        {
            if (factor < 1f)
                return (int)(((factor - 0.05f) / 0.95f) * 100) - 100;

            if (factor > 1f)
                return (int)(((factor - 1) / 7) * 100);

            return 0;
        }

        /// <summary>
        /// Re-entry guard for _zoombar_ValueChanged: while a zoom is being applied, any nested
        /// ValueChanged call does nothing, so the zoom is not applied twice.
        /// </summary>
        private bool _nozoombackfeed = false;
        private void _zoombar_ValueChanged(object sender, System.EventArgs e)
        {
            if (_nozoombackfeed == false)
            {
                _nozoombackfeed = true;
                // Mouse-position mode zooms around the table point under the board's centre so the
                // visible middle stays put; top-left mode zooms around the table origin (0, 0).
                if (SumoSettings.GUISettings.ZoomType == Support.DataManipulation.ZoomType.MousePosition)
                {
                    System.Drawing.PointF p = _basicDrawingBoard.PlantView.TableCoords(_basicDrawingBoard.Width / 2, _basicDrawingBoard.Height / 2);
                    _basicDrawingBoard.PlantView.ZoomAt(p.X, p.Y, (float)ZoomBarToZoomFactor(_zoombar.Value));
                }
                else
                    _basicDrawingBoard.PlantView.ZoomAt(0, 0, (float)ZoomBarToZoomFactor(_zoombar.Value));

                // The guard is cleared before Refresh, so only events raised during ZoomAt are
                // suppressed.
                _nozoombackfeed = false;
                this.Refresh();
            }
        }

        /// <summary>
        /// Same UI-thread marshalling as _table_GlobalModelChanged.
        /// </summary>
        private void UnitConverter_SystemChanged(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate() { UnitConverter_SystemChanged(sender, e); });
                return;
            }

            foreach (ToolStripMenuItem item in mi_unitsystem.DropDownItems)
            {
                // Checks only the item whose Text equals the current unit system;
                // unitsystemmenuitem_Click sets the system from the item's Tag, so an item shows
                // its check mark only when Text and Tag hold the same string.
                item.Checked = item.Text == Support.Conversion.UnitConverter.MasterInstance.CurrentUnitSystem;
            }
            this.Refresh();

        }

        private IList unitsystemmultilist = new ArrayList();

        private void unitsystemmenuitem_Click(object sender, EventArgs e)
        {
            // The Tag string becomes the converter's current system, and the board is asked to
            // redraw.
            Support.Conversion.UnitConverter.MasterInstance.CurrentUnitSystem = ((sender as ToolStripMenuItem).Tag as string);
            _basicDrawingBoard.PleaseRefresh();

        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set before anything else and cleared again only if the close is cancelled.
            _quiting = true;
            GSE.Logger.LogDebug("GUI_OPERATION", "Closing GUI - waiting for potential save to finish");
            // While a save is in progress a modal wait dialog blocks the close; tm_saveTimer_Tick
            // closes that dialog after sixty ticks if the save state never returns to None.
            if (SaveState != SaveState.None)
            {
                form_wff = new WaitForFinish();
                form_wff.ShowDialog();
            }


            // Any exception below is caught and ignored, so the form closes unless Cancel was
            // already set.
            try
            {
                // Autosave is stopped so no tick starts a save during shutdown; its previous state
                // is kept in case the user cancels.
                bool autosaveWasEnabled = tm_autosave.Enabled;
                tm_autosave.Stop();
                GSE.Logger.LogDebug("GUI_OPERATION", "Closing GUI");

                // A false result from handleCloseProject cancels the close and puts _quiting and
                // the autosave timer back as they were.
                if (handleCloseProject(false) == false)
                {
                    e.Cancel = true;
                    _quiting = false;
                    tm_autosave.Enabled = autosaveWasEnabled;
                }
                else
                {
                    // Only on a confirmed close are the background expander cancelled, the project
                    // factory cleared and each listed plugin told the GUI is closing.
                    _backgroundExpander.CancelAsync();
                    _projectFactory.Clear();

                    foreach (Plugins.Interfaces.ISumoPlugin plugin in Plugins.PluginList.Plugins)
                    {
                        plugin.GUIClosing();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes the zoom-type submenu act as a radio group: every item is unchecked, then this one
        /// is checked; each drop-down item must be a ToolStripMenuItem or the cast throws.
        /// </summary>
        private void mi_zoomtopleft_Click(object sender, EventArgs e)
        {
            foreach (object item in mi_zoomtype.DropDownItems)
            {
                ((ToolStripMenuItem)item).Checked = false;
            }
            mi_zoomtopleft.Checked = true;
            SumoSettings.GUISettings.ZoomType = Support.DataManipulation.ZoomType.TopLeftCorner;
        }

        /// <summary>
        /// Mouse-position counterpart of mi_zoomtopleft_Click with the same radio-group behaviour.
        /// </summary>
        private void mi_zoommouse_Click(object sender, EventArgs e)
        {
            foreach (object item in mi_zoomtype.DropDownItems)
            {
                ((ToolStripMenuItem)item).Checked = false;
            }
            mi_zoommouse.Checked = true;
            SumoSettings.GUISettings.ZoomType = Support.DataManipulation.ZoomType.MousePosition;
        }

        private bool DrawingBoardFocused()
        {
            return _basicDrawingBoard.Focused;
        }

        /// <summary>
        /// Follows ActiveControl down through nested container controls and returns the innermost
        /// one; for a form whose active control is a split container holding a focused text box, it
        /// returns the text box, and it returns null when a container has no active control.
        /// </summary>
        public static Control FindFocusedControl(Control control)
        {
            IContainerControl container = control as IContainerControl;
            while (container != null)
            {
                control = container.ActiveControl;
                container = control as IContainerControl;
            }
            return control;
        }

        /// <summary>
        /// Checks run in order, and the early returns matter: the input-constants panel gets first
        /// claim on the key, then Escape, Delete, Ctrl+Home and F2, then board-only function keys.
        /// Modifier state comes from Control.ModifierKeys at release time, so Ctrl must still be
        /// held when the key is let go.
        /// </summary>
        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (_basicDrawingBoard == null)
                return;
            bool drawingBoardFocused = DrawingBoardFocused();

            // When the input-constants panel is visible and reports the key as handled, no other
            // shortcut runs.
            if (GSE.InputConstants.Visible && GSE.InputConstants.KeyPressed(e.KeyCode))
               return;
 

            if (e.KeyCode == Keys.Escape)
            {
                mi_clearSelection_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Delete & drawingBoardFocused)
            {
                // Delete acts only when the drawing board itself has focus.
                mi_delete_Click(sender, e);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Home && Control.ModifierKeys.HasFlag(Keys.Control))
            {   //ZOOM to FIT PLANT
                mi_zoomToPlant_Click(sender, e);
            }
            else if (e.KeyCode == Keys.F2)
            {  //Rename unit
                // F2 renames a unit when either the board page is visible or the board is focused.
                if (dboard.Visible)
                {
                    _basicDrawingBoard.mi_renameUnit_Click(sender, e);
                    e.Handled = true;
                }
                else if (drawingBoardFocused)
                {
                    _basicDrawingBoard.mi_renameUnit_Click(sender, e);
                    e.Handled = true;
                }
            }
            else if (dboard.Visible | drawingBoardFocused)
            {
                // F7, F8, F9 and Ctrl+W return at once, so none of the later shortcut checks see
                // them; any other key falls through.
                switch (e.KeyCode)
                {
                    case Keys.F7:
                        _basicDrawingBoard.mi_horizontalmirror_Click(sender, e);
                        return;
                    case Keys.F8:
                        _basicDrawingBoard.mi_verticalmirror_Click(sender, e);
                        return;
                    case Keys.F9:
                        _basicDrawingBoard.mi_beautifulize_Click(sender, e);
                        return;
                    case Keys.W:
                        if (Control.ModifierKeys.HasFlag(Keys.Control))
                        {
                            _basicDrawingBoard.mi_showname_Click(sender, e);
                            return;
                        }
                        else
                            break;
 
                }

            }

            // The & binds tighter than &&, so copy and paste need both Ctrl and board focus.
            if (e.KeyCode == Keys.C && Control.ModifierKeys.HasFlag(Keys.Control) & drawingBoardFocused)
            {
                mi_copy_Click(sender, e);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.V && Control.ModifierKeys.HasFlag(Keys.Control) & drawingBoardFocused)
            {
                mi_paste_Click(sender, e);
                e.Handled = true;
            }
            // Ctrl+T forces a garbage collection and flips the debug breakpoint flag.
            if (e.KeyCode == Keys.T && Control.ModifierKeys.HasFlag(Keys.Control))
            {
#pragma warning disable 0618
                GC.Collect();
#pragma warning restore 0618
                 SumoSettings.GUISettings.DebugBreakpoint = !SumoSettings.GUISettings.DebugBreakpoint;
            }

            // Ctrl+Shift+D shows or hides the debug menu.
            if (e.KeyCode == Keys.D && Control.ModifierKeys.HasFlag(Keys.Control) && Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                mi_debug.Visible = !mi_debug.Visible;
            }
            if (e.KeyCode == Keys.M && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                bt_messagepane_Click(bt_messagepane, EventArgs.Empty);
            }
            if (e.KeyCode == Keys.E && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                LanguageSupport.Instance().SwapLanguages();
            }
            if (e.KeyCode == Keys.A && Control.ModifierKeys.HasFlag(Keys.Control) && Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                // Ctrl+Shift+A runs one autosave tick immediately.
                tm_autosave_Tick(this, EventArgs.Empty);
            }

            // Ctrl+1 to Ctrl+6 select tab index 0 to 5 from the key offset, e.g. Ctrl+3 gives
            // Keys.D3 - Keys.D1 = 2; holding Alt as well disables these.
            if (e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D6 && Control.ModifierKeys.HasFlag(Keys.Control) && !Control.ModifierKeys.HasFlag(Keys.Alt))
            {
                tc_TabPageSelected(this, new Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0, 0), e.KeyCode - Keys.D1, tc.SelectedTabIndex, true));
            }

            if (e.KeyCode == Keys.G && Control.ModifierKeys.HasFlag(Keys.Control) && Control.ModifierKeys.HasFlag(Keys.Alt) && Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                // Ctrl+Alt+Shift+G selects tab index 6, one past the digit shortcuts.
                tc_TabPageSelected(this, new Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0, 0), 6, tc.SelectedTabIndex, true));
            }
            // Ctrl+PageDown and Ctrl+PageUp both pass the current index as target and current tab,
            // differing only in the last flag: false here, true for PageUp.
            if (e.KeyCode == Keys.Next && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                tc_TabPageSelected(this, new Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0, 0), tc.SelectedTabIndex, tc.SelectedTabIndex, false));
            }
            if (e.KeyCode == Keys.Prior && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                tc_TabPageSelected(this, new Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0, 0), tc.SelectedTabIndex, tc.SelectedTabIndex, true));
            }
        }


        private void mi_anallang_Click(object sender, EventArgs e)
        {
            // The path is resolved one directory above the program's base directory.
            AnalyzeLanguage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../src/Sumo1/Sumo/Sumo/"));
        }

        private void mi_resetbuild_Click(object sender, EventArgs e)
        {
            // With no open project this does nothing.
            if (_currentProject != null)
            {
                _currentProject.IsPlantModified = true;
            }
        }

        private void mi_manual_Click(object sender, EventArgs e)
        {
            // The menu item's Tag holds a path relative to the install directory, opened with its
            // associated program.
            System.Diagnostics.Process.Start(System.IO.Path.Combine(Settings.InstallPath, ((ToolStripMenuItem)sender).Tag.ToString()));
        }

        private void tp_base_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: main tp_base");
        }

        private void lb_model_Click(object sender, EventArgs e)
        {
            tc.BlinkPage(tp_modelsetup);
        }

        private void mi_debugtooltip_Click(object sender, EventArgs e)
        {
            Basic.ToolTips.ToolTipWindow.debugArea = !Basic.ToolTips.ToolTipWindow.debugArea;
            mi_debugtooltip.Checked = Basic.ToolTips.ToolTipWindow.debugArea;
        }

        private void mi_installdir_Click(object sender, EventArgs e)
        {
            Process.Start(Settings.InstallPath);
        }

        private void mi_logdir_Click(object sender, EventArgs e)
        {
            Process.Start(Sumo.GSE.Settings.LogDirectory);
        }

        private void mi_usersettings_Click(object sender, EventArgs e)
        {
            // Width data comes from the table before the dialog opens; settings are re-applied
            // only when it returns OK.
            form_settings.PrepareWidthData(_table);
            if (form_settings.ShowDialog() == DialogResult.OK)
            {
                ApplyUserSettings();
            }
        }

        private void mi_procunitinfo_Click(object sender, EventArgs e)
        {
            // A single Selected unit wins; otherwise the first of SelectedUnits is used, and with
            // nothing selected the user is told and nothing else happens.
            Logic.Plants.ProcUnit pu = _basicDrawingBoard.PlantView.Selected;
            if (pu == null)
            {
                if (_basicDrawingBoard.PlantView.SelectedUnits.Any())
                {
                    pu = _basicDrawingBoard.PlantView.SelectedUnits.First();
                }
                else
                {
                    Support.Logging.SumoMessageBox.Show("You should select a process unit first");
                    return;
                }

            }
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            pairs.Add(new KeyValuePair<string, string>("Identifier", pu.Identifier.ToString()));
            pairs.Add(new KeyValuePair<string, string>("Sumo Name", pu.Name));
            pairs.Add(new KeyValuePair<string, string>("Excel File", pu.Shared.ExcelFile));
            pairs.Add(new KeyValuePair<string, string>("Category", pu.Shared.Category));
            pairs.Add(new KeyValuePair<string, string>("Component Name", pu.Shared.CompName));
            pairs.Add(new KeyValuePair<string, string>("Multi Process Unit - Interface", pu.Shared.MultiPU.CompName));
            pairs.Add(new KeyValuePair<string, string>("Multi Process Unit - Size", pu.Shared.MultiPU.ProcessUnits.Count.ToString()));
            pairs.Add(new KeyValuePair<string, string>("Label Text", pu.Label));
            pairs.Add(new KeyValuePair<string, string>("Display Port", pu.DisplayPort == null ? "(null)" : pu.DisplayPort.OriginalName));
            // The empty pair is a spacer row between the unit details and the per-unit model
            // checks.
            pairs.Add(new KeyValuePair<string, string>("", ""));
            foreach (Logic.Plants.ProcUnit spu in pu.Shared.MultiPU.ProcessUnits)
            {
                Dictionary<string, Logic.Plants.Attribute<string>> test;
                // A null or empty result means the model is valid for that unit and shows as "OK";
                // otherwise the returned text is shown; the out dictionary is not used.
                var text = spu.ModelBased.IsValidModelForUnit_String(pu.Parent, spu, out test);
                if (string.IsNullOrEmpty(text))
                {
                    pairs.Add(new KeyValuePair<string, string>(spu.Shared.CompName, "OK"));
                }
                else
                {
                    pairs.Add(new KeyValuePair<string, string>(spu.Shared.CompName, text));
                }
            }

            // Shown non-modally, so several info tables can be open at once.
            var form = new DebugTableForm();
            form.SetDataSource(pairs);
            form.Show();
        }

        /// <summary>
        /// Shows pipe and unit labels and checks the GUI-names item; the name change runs through
        /// the undo manager, followed by DropUndoCommand(null).
        /// </summary>
        private void mi_switchtoGUInames_Click(object sender, EventArgs e)
        {
            SumoSettings.WorkingTableSettings.PipeLabelVisible = true;
            SumoSettings.WorkingTableSettings.UnitLabelVisible = true;
            mi_switchtoGUInames.Checked = true;
            mi_switchtoSUMOnames.Checked = false;
            Support.Undomanager.UndoManager.Instance.Execute(new Support.Undomanager.EmptyNameChange(_table));
            Support.Undomanager.UndoManager.Instance.DropUndoCommand(null);
            this.Refresh();
        }

        /// <summary>
        /// Same as mi_switchtoGUInames_Click, but hides the labels and checks the other item.
        /// </summary>
        private void mi_switchtoSUMOnames_Click(object sender, EventArgs e)
        {
            SumoSettings.WorkingTableSettings.PipeLabelVisible = false;
            SumoSettings.WorkingTableSettings.UnitLabelVisible = false;
            mi_switchtoGUInames.Checked = false;
            mi_switchtoSUMOnames.Checked = true;
            Support.Undomanager.UndoManager.Instance.Execute(new Support.Undomanager.EmptyNameChange(_table));
            Support.Undomanager.UndoManager.Instance.DropUndoCommand(null);
            this.Refresh();
        }

        private void _errorpanel_ProjectInfoPanelClose(object sender, EventArgs e)
        {
            _errorpanel.Hide();
            // Closing the panel counts as reading its messages.
            _statusMgr.OnMessageRead();
        }

 

        private void bt_messagepane_Click(object sender, EventArgs e)
        {
            // Brought to front before toggling so that, once visible, it is drawn above sibling
            // controls; every toggle also marks messages read.
            _errorpanel.BringToFront();
            _errorpanel.Visible = !_errorpanel.Visible;
            _statusMgr.OnMessageRead();
        }


        /// <summary>
        /// Puts a just-saved file at the top of the recent list, drops any older copy of the same
        /// path and trims to RecentProjects_Max. It then rewrites the list file and refreshes the
        /// welcome page and the recent-projects menu.
        /// </summary>
        private void SavedProject(string filename)
        {

            // Files whose path contains the autosave directory never enter the list.
            if (filename.Contains(Settings.INI.GetString("AutoSave_Directory", ""))) //avoid the autosave files from appearing in the menu
                return;

            var oldlist = LoadRecentProjects();

            // Null means the read failed, unlike an empty list; returning here keeps a failed read
            // from overwriting the file with only this entry.
            if (oldlist == null)
            {
                //something went wrong
                return;
            }

            List<string> newlist = new List<string>(); //just to be sure we have the input in the correct path format as well as in the format it's loaded
                                                       //also we want to remove duplicates because we don't need to include a project twice. The last save should be the first entry


            filename = filename.Replace('/', Path.DirectorySeparatorChar);



            // Slashes were turned into the platform separator first, so the duplicate test below
            // compares paths in one form.
            newlist.Add(filename);

            var maxcount = Settings.INI.GetInteger("RecentProjects_Max", 0);
            var path = Settings.INI.GetString("RecentProjects_Data", "");

            // The comparison is exact and case-sensitive. With a maximum of 5 and eight old
            // entries, the new file plus four old ones are kept; a maximum of 0 or less keeps all.
            foreach (var oldfile in oldlist)
            {
                if (oldfile != filename)
                {
                    newlist.Add(oldfile);
                }
                if (maxcount > 0 && newlist.Count >= maxcount)
                    break;

            }
            // The named mutex is shared with LoadRecentProjects and, as a named system mutex, with
            // other running instances; after one second without it the list is not written and an
            // error is logged.
            using (System.Threading.Mutex _mutex = new System.Threading.Mutex(false, "Calsatia26recent"))
            {
                if (_mutex.WaitOne(1000, true))
                {
                    try
                    {
                        // StreamWriter replaces the whole file with the new list.
                        using (StreamWriter writer = new StreamWriter(path))
                        {
                            GSE.Logger.LogDebug("SETUP", "saving recent");
                            foreach (var file in newlist)
                            {
                                writer.WriteLine(file);
                                GSE.Logger.LogDebug("SETUP", file);
                            }
                            GSE.Logger.LogDebug("SETUP", "recent saved");
                        }

                        _welcome.FillRecentProjects(newlist);
                        Load_Recent_List_With_Context_Menu();
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                        GSE.Logger.LogError("SETUP", "Unable to reach " + path + "for saving");
                    }
                    // Released whether or not the write succeeded, since exceptions are caught
                    // above.
                    _mutex.ReleaseMutex();
                    return;
                }
                GSE.Logger.LogError("SETUP", "Didn't get the mutex for saving");
            }
        }

        /// <summary>
        /// Returns the stored recent paths; returns an empty list when the file did not exist,
        /// after creating it empty; returns null when the file could not be read or the mutex was
        /// not obtained within one second.
        /// </summary>
        private List<string> LoadRecentProjects()
        {

            List<string> files = new List<string>();
            var path = Settings.INI.GetString("RecentProjects_Data", "");

            using (System.Threading.Mutex _mutex = new System.Threading.Mutex(false, "Calsatia26recent"))
            {
                if (_mutex.WaitOne(1000, true))
                {
                    try
                    {
                        if (!AlriBex.Support.SumoFileHandler.Exists(path))
                        {
                            StreamWriter writer = new StreamWriter(path);
                            Sumo.GSE.Logger.LogDebug("SETUP", "create empty recent");
                            writer.Close();
                            _mutex.ReleaseMutex();
                            return files;
                        }
                        else
                        {
                            StreamReader reader = new StreamReader(path);
                            Sumo.GSE.Logger.LogDebug("SETUP", "loading recent");
                            string line = null;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Blank lines are skipped and the rest trimmed; autosave paths are
                                // filtered here too, so any already in the file stay out of the
                                // menu.
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    line = line.Trim();
                                    if (!line.Contains(Settings.INI.GetString("AutoSave_Directory", ""))) //avoid the autosave files from appearing in the menu
                                        files.Add(line);
                                    Sumo.GSE.Logger.LogDebug("SETUP", line);
                                }

                            }
                            reader.Close();
                            Sumo.GSE.Logger.LogDebug("SETUP", "recent loaded");
                            _mutex.ReleaseMutex();

                            return files;
                        }
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                        GSE.Logger.LogError("SETUP", "Unable to reach " + path);
                        // Each return inside the lock releases the mutex first.
                        _mutex.ReleaseMutex();
                        return null;
                    }
                }
                GSE.Logger.LogError("SETUP", "Didn't get the mutex" + path);
                return null;
            }


        }

        private void gCCollectToolStripMenuItem_Click(object sender, EventArgs e)
        {
#pragma warning disable 0618
            GC.Collect();
#pragma warning restore 0618
        }

        private void bt_messagepane_Paint(object sender, PaintEventArgs e)
        {
            // Draws the button image inset by 2 pixels on every side.
            Support.DataManipulation.GraphicsExpander.DrawImageSafe(e.Graphics, bt_messagepane.Image, 2, 2, bt_messagepane.Width - 4, bt_messagepane.Height - 4);
        }

        private void _welcome_WE_LicenseExtend(object sender, EventArgs e)
        {
            NoLicenseWindow.Show("@TR_LICENSE_EXTENDLICENSE", tb_machinecode.Text, true);

            // A closed licence after the licence dialog closes the main window.
            if (Sumo.GSE.License.Result == Engine.LicenseTypeResult.Close)
            {
                this.Close();
            }

            // The licence display is refreshed after the dialog whatever its result.
            UpdateLicenseDisplay();
        }

        private void mi_zoomToPlant_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.ZoomToPlantView();
        }

        private void mi_findUnitOrPipe_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.ActivateSearchField();
        }

        private void mi_corewindow_Click(object sender, EventArgs e)
        {
            // The window is re-initialised with the engine core each time, restored if minimized,
            // and raised.
            form_acw.Init(GSE.Engine.Core);
            form_acw.Show();
            if (form_acw.WindowState == FormWindowState.Minimized)
                form_acw.WindowState = FormWindowState.Normal;
            form_acw.BringToFront();
        }

        private void mi_projectdir_Click(object sender, EventArgs e)
        {
            // Needs an open project, since _currentProject is dereferenced without a check.
            Process.Start(_currentProject.ProjectDataPath);
        }

        private void mi_modellib_Click(object sender, EventArgs e)
        {
            // Uses the first configured process-code location.
            Process.Start(Path.Combine(GSE.Settings.ProcessCodes[0].Path, "Model base"));
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Skipped with no project or while a file is loading.
            if (_currentProject == null || _loadingFile == true)
                return;

            //check if somehow per change in the file system, the plantwide code file has been modified. If so mark this project as modified

            var currentMD5 = Support.Conversion.DConv.MD5ofFile(_currentProject.GetPlantWideCodeFilePathInvariant());
            // On a hash mismatch the new hash is stored so the change is reported once, the
            // project is marked modified, and the translator drops its copy of that file's source.
            if (currentMD5 != _currentProject.PlantwideMD5)
            {
                _currentProject.PlantwideMD5 = currentMD5;
                _currentProject.IsPlantModified = true;
                GSE.UnitExpander.Translator.RemoveSourceCode(_currentProject.GetPlantWideCodeFilePathInvariant());
            }
        }

        private void mi_connectionCircles_Click(object sender, EventArgs e)
        {
            // The chained assignment flips the setting and copies the new value onto the menu
            // check in one step.
            mi_connectionCircles.Checked = SumoSettings.WorkingTableSettings.ShowConnCircles = !SumoSettings.WorkingTableSettings.ShowConnCircles;
            this.Refresh();
        }

        private void lb_status_TextChanged(object sender, EventArgs e)
        {
            lb_statusCopy.Text = lb_status.Text;
        }

        private void mi_userscript_Click(object sender, EventArgs e)
        {
            form_script.Show();
            form_script.BringToFront();
        }

        private void _welcome_WE_ManualClicked(object sender, StringEventArgs e)
        {
            try
            {
                // Failures to open the target are logged, not shown to the user.
                Process.Start(e.Message);
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: main");
        }




        private void showDPIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("DPI: " + Sumo.Support.DataManipulation.Constants.DPI.DPIScale.ToString());
        }

        private void mi_updateParameters_Click(object sender, EventArgs e)
        {
            // Updates parameters for every unit in the table.
            foreach (var row in _table.Units)
            {
                GSE.UnitExpander.UpdateUnitParameters(_table, row.Value);
            }
        }

        private void mi_notes_Click(object sender, EventArgs e)
        {
            form_notes.Show();
            if (form_notes.WindowState == FormWindowState.Minimized)
                form_notes.WindowState = FormWindowState.Normal;
            form_notes.BringToFront();
        }

        private void mi_welcomepage_Click(object sender, EventArgs e)
        {
            tc.HideAllPages();
        }



        private void mi_variablename_Click(object sender, EventArgs e)
        {
            SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Name;
            // Same name-mode state as ApplyUserSettings sets: search entry 1 and the Name item
            // checked.
            monitor.vtree.cb_search.SelectedIndex = 1;
            mi_variablename.Checked = true;
            mi_variablesymbol.Checked = false;
            //the line below is to correct for an issue where the user changes the variable name 
            //setting before loading an input file, so the tooltips would be colored red
            if (GSE.Engine.Core.ModelLoaded == Sumo.Engine.ModelLoadedStatus.Initialized)
            {
                foreach (Basic.Panels.ITCPage c in monitor.GetChartTabs().TabPages)
                {
                    ((Charts.OutputTab)c).UpdateFromEngine(GSE.Engine);
                }
            }

            this.Refresh();
        }

        /// <summary>
        /// Counts consecutive timer ticks spent in a save state other than None.
        /// </summary>
        private uint _st_time = 0;
        /// <summary>
        /// Acts as a save timeout: after 60 ticks outside None, the state is forced back to None
        /// and the wait dialog form_wff is closed; any tick in None restarts the count.
        /// </summary>
        private void tm_saveTimer_Tick(object sender, EventArgs e)
        {
            if (_savestate == SaveState.None)
            {
                _st_time = 0;
            }
            else
            {
                _st_time++;

                if (_st_time >= 60)
                {
                    _savestate = SaveState.None;
                    if (form_wff != null)
                    {
                        form_wff.Quit();
                    }
                    _st_time = 0;

                }

            }

        }

        private void mi_tools_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Path.Combine(GSE.Settings.InstallPath, "Process Code", "Tools"));
        }

        /// <summary>
        /// Copies current engine values into parameters whose names end in "_0"; for
        /// "reactor__param__X_0" the suffix is cut and "__param__" becomes "__", giving engine
        /// variable "reactor__X".
        /// </summary>
        private void mi_updateinitialconditions_Click(object sender, EventArgs e)
        {
            foreach (var pu in _table.Units.Values)
            {
                foreach (var par in pu.Parameters.ParameterBySymbol.Values)
                {
                    if (par.SumoName.EndsWith("_0"))
                    {
                        var name = par.SumoName.Substring(0, par.SumoName.Length - 2).Replace("__param__", "__");
                        // Parameters without a matching engine variable keep their value;
                        // parameters with dimensions then rebuild their array values.
                        if (GSE.Engine.Core.Variables.ContainsKey(name))
                        {
                            par.Value = GSE.Engine.Core.CSumo_Var_Get(name);
                            if (par.Rule.Dimensions.Count > 0)
                            {
                                par.CreateArrayValues(true);
                            }
                        }
                    }
                }
            }
            // Raising a selection change makes the views show the new values.
            _basicDrawingBoard.PlantView.Ev_SelectionChanged(true);
        }

        private void mi_advanced_DropDownOpening(object sender, EventArgs e)
        {
            // Initial-condition update is offered only while a model is loaded, since it reads
            // engine variables.
            mi_updateinitialconditions.Enabled = Sumo.GSE.Engine.IsModelLoaded;
        }

        /// <summary>
        /// Opens the custom library folder named by the ProcessCode2 setting, first creating a
        /// starter layout of process-unit, model-base and system-files folders under it when the
        /// folder is missing.
        /// </summary>
        private void mi_customlib_Click(object sender, EventArgs e)
        {
            var path = Settings.INI.GetString("ProcessCode2", "");
            if (AlriBex.Support.SumoFileHandler.DirectoryExists(path) == false)
            {
                AlriBex.Support.SumoFileHandler.CreateLocalDirectory(Path.Combine(path, @"Process Units\My Process Unit Category\My Process Unit"), false);
                AlriBex.Support.SumoFileHandler.CreateLocalDirectory(Path.Combine(path, @"Model base\My Model Category"), false);
                AlriBex.Support.SumoFileHandler.CreateLocalDirectory(Path.Combine(path, @"System files"), false);
            }

            Process.Start(path);
        }
    }
}
