/*
 * Shows the input tables of a process unit picked on a shared drawing board and turns edits to
 * them into undoable commands. A board click or selection change calls SelectUnitForWatching,
 * which stores the unit in _elementinfoshown, fills lb_partable with table names and selects one;
 * that selection then makes lb_partable_SelectedIndexChanged load the table into dif_data. Adding,
 * renaming, deleting and enabling or disabling tables all run through UndoManager, and the undo,
 * redo and execute events reload the unit and check for parameters shared between dynamic tables.
 * The board pn is not created here: ConnectBDBToPanel docks it into pn_right and
 * DisconnectBDBFromPanel removes it, while the splitter fractions are stored in the project.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using DPoint = System.Drawing.Point;

using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Plants;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using SumoGUITools;
using SumoGUITools.Support;
using GUIUtility = SumoGUITools.GUIUtility;
using AlriBex.Support;

namespace Sumo.GUI.Panels.InputConfiguration
{
    /// <summary>
    /// Form for viewing input data consisting of constant tables and dynamic input data tables
    /// </summary>
    internal class InputDynamicSetup : Sumo.GUI.Basic.Panels.SumoTabPanel
    {
        /// <summary>
        /// Chooses which half of the double tab button tc_CustomDraw draws as selected: true for
        /// the dynamics half, false for the constants half.
        /// </summary>
        public bool Dynamics { get; set; }

        // Process unit whose input tables are shown in the panel
        private ProcUnit _elementinfoshown;

        /// <summary>
        /// Built in code rather than in InitializeComponent; the constructor puts it inside the
        /// mi_groupCommands submenu.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem mi_disableAllTable = new System.Windows.Forms.ToolStripMenuItem();
        /// <summary>
        /// Submenu added to cm_table after the designer's disable and delete items.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem mi_groupCommands = new System.Windows.Forms.ToolStripMenuItem();

        /// <summary>
        /// Window creation parameters with composited drawing
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // The base parameters are adjusted on every read, so both bit changes apply
                // whenever the window handle is created.
                CreateParams cp = base.CreateParams;
                cp.Style = cp.Style & ~0x02000000;  // Turn off WS_CLIPCHILDREN
                cp.ExStyle = cp.ExStyle | 0x02000000;
                return cp;
            }
        }

        public InputDynamicSetup()
        {   // Constructor
            InitializeComponent();

            // Gives the four panels to the four-panel layout, which places them by its split
            // fractions; Init and InputSetup_VisibleChanged load those fractions from the project.
            fp.SetControls(pn_left, pn_right, pn_locals, pn_table);

            // The owner-drawn list asks about each item whether to draw it bold;
            // lb_partable_IsBoldItem answers from the unit's tables.
            lb_partable.IsBoldItem.RegisterPermanent(lb_partable_IsBoldItem);
            fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);

            lb_modellibrary.BringToFront();
            ml_chooser.BringToFront();
            // pn_left's own scroll bar moves the model chooser's content, see
            // VerticalScrollBar_Scroll.
            pn_left.VerticalScrollBar.Scroll += VerticalScrollBar_Scroll;

            // dif_data reports new tables and renames; both handlers turn them into undoable
            // commands.
            dif_data.NewInputData.RegisterPermanent(dif_data_NewInputData);
            dif_data.InputNameChange.RegisterPermanent(dif_data_InputNameChange);
            
            // Right clicks open the table context menu through lb_partable_MouseClick.
            this.lb_partable.MouseUp += lb_partable_MouseClick;
            this.mi_deletetable.Click += mi_deletetable_Click;
            this.mi_disabletable.Click += mi_disabletable_Click;
            this.mi_disableAllTable.Click += mi_disableAllTable_Click;

            mi_groupCommands.DropDownItems.Add(mi_disableAllTable);
            cm_table.Items.Add(mi_groupCommands);

            // One handler serves all three undo events, so any command that is run, undone or
            // redone refreshes the panel when it belongs to this panel's context.
            UndoManager.Instance.Undone.RegisterPermanent(Instance_Undone);
            UndoManager.Instance.Redone.RegisterPermanent(Instance_Undone);
            UndoManager.Instance.Executed.RegisterPermanent(Instance_Undone);
        }

        /// <summary>
        /// Refresh when redone/undone
        /// </summary>
        private void Instance_Undone(object sender, UndoableCommandEventArgs e)
        {
            // Commands from other contexts are ignored.
            if (e.Command.InContext(this))
            {
                // Reloads the shown unit and asks for the table dif_data holds; if that table is
                // no longer in the unit's list, index 0 is selected instead.
                SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
                
                // Check for errors
                string result = DynamicInputChecker.Check(GSE.WorkingTable);
                // A non-empty result lists parameters that appear in several dynamic tables; the
                // user is warned but nothing is reverted.
                if (!string.IsNullOrEmpty(result))
                {
                    MessageBox.Show(string.Format("Some parameters appear in more than one dynamic table:\n{0}", result), "Sumo Warning", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Connect the selection panel to the global drawing board
        /// </summary>
        /// <param name="drawingBoard">the drawing board</param>
        public void ConnectBDBToPanel(Basic.Drawingboards.BasicDrawingBoard drawingBoard)
        {
            // A null board leaves the panel unchanged.
            if (drawingBoard == null)
                return;
            // The first board given is kept; a later call with another board still configures the
            // kept pn.
            if (pn == null)
                this.pn = drawingBoard;

            // Returning here when the board is already docked keeps the handlers below from being
            // registered twice.
            if (this.pn_right.Contains(pn))
                return;

            // Settings for this tab: units can be picked and moved but not rectangle-selected,
            // there are no popups or empty-port warnings, and plant modifiers are off.
            this.pn.AllowBasicUnitSelect = true;
            this.pn.WarnEmptyPorts = false;
            this.pn.AllowMoveElements = true;
            this.pn.AllowPopupPanels = false;
            this.pn.AllowRectangleUnitSelect = false;
            this.pn.EnablePlantModifiers(false);
            this.pn.BackColor = System.Drawing.Color.White;
            this.pn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pn.Location = new System.Drawing.Point(0, 10);
            this.pn.Name = "pn";
            this.pn.Size = new System.Drawing.Size(530, 251);
            this.pn.TabIndex = 1;
            // The board scrolls with pn_right's scroll bars.
            this.pn.SetScrollBars(this.pn_right.HorizontalScrollBar, this.pn_right.VerticalScrollBar);

            this.pn.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pn_MouseClick);

            // Selection changes on the plant view reload the table list via
            // Table_SelectionChanged.
            this.pn.PlantView.SelectionChanged.RegisterPermanent(Table_SelectionChanged);

            this.pn_right.Controls.Add(this.pn);
            pn.BringToFront();
            pn.Focus();
        }

        /// <summary>
        /// Removes the handlers added by ConnectBDBToPanel and takes the board out of pn_right; pn
        /// stays set, so a later ConnectBDBToPanel reuses it.
        /// </summary>
        public void DisconnectBDBFromPanel()
        {
            if (pn != null && this.pn_right.Contains(pn))
            {
                this.pn.PlantView.SelectionChanged.Unregister(Table_SelectionChanged);
                this.pn.MouseClick -= new MouseEventHandler(pn_MouseClick);
                this.pn_right.Controls.Remove(this.pn);
            }
        }

        public void Table_SelectionChanged(object sender, EventArgs e)
        {
            // No watched table is passed, so the first list entry gets selected.
            this.SelectUnitForWatching(pn.PlantView.Selected, null);
        }

        private void mi_deletetable_Click(object sender, EventArgs e)
        {   // deleting the table that is selected
            // With no list selection there is nothing to delete.
            if (lb_partable.SelectedItem == null)
                return;

            UndoManager.Instance.Execute
              (new Commands.CommandDeleteInputTable(_elementinfoshown, lb_partable, dif_data));
        }

        /// <returns>The currently selected input table</returns>
        private InputDataTable GetCurrentTable()
        {
            List<InputDataTable> dataTables;
            // Tables come from the board's selected unit, or from the plant-wide unit when nothing
            // is selected; lb_partable_IsBoldItem uses the same fallback.
            if (pn.PlantView.Selected != null)
            {
                dataTables = pn.PlantView.Selected.InputData;
            }
            else
            {
                dataTables = GSE.WorkingTable.Plantwide.InputData;
            }

            // The list index is used as the table index; -1 (no selection) or an index past the
            // end gives null.
            int index = lb_partable.SelectedIndex;

            if ((index >= 0) && (index < dataTables.Count))
            {
                return dataTables[index];
            }
            return null;
        }

        /// <summary>
        /// enable or disable input table
        /// </summary>
        private void mi_disabletable_Click(object sender, EventArgs e)
        {
            if (lb_partable.SelectedItem == null)
                return;

            InputDataTable table = GetCurrentTable();

            // The new state is the inverse of the current one and is applied as an undoable
            // command.
            bool newEnabled = !table.Enabled;
            UndoManager.Instance.Execute(new Commands.ToggleEnabledInputTableCommand(table, newEnabled));

            // Redraw so lb_partable_IsBoldItem shows the new bold or gray state.
            lb_partable.Refresh();
        }       

        /// <summary>
        /// mouse click in the table list box which opens the context menu belonging to the list box
        /// </summary>
        private void lb_partable_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button opens the menu.
            if (e.Button == MouseButtons.Right)
            {
                // The item under the cursor is selected first so the menu acts on it; off the
                // items IndexFromPoint gives -1, GetCurrentTable returns null and no menu is
                // shown.
                lb_partable.SelectedIndex = lb_partable.IndexFromPoint(e.X, e.Y);

                InputDataTable table = GetCurrentTable();
                if (table == null)
                {
                    return;
                }
                
                // A disabled table with a model error cannot be re-enabled, so the item is greyed
                // out with an explanatory text; an enabled table with a model error can still be
                // disabled.
                if (table.ModelError && !table.Enabled)
                {   // the table may not be enabled
                    mi_disabletable.Text = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_MENUITEM_MODELERROR");
                    mi_disabletable.Enabled = false;
                }
                else
                {
                    if (table.Enabled) 
                    {
                        mi_disabletable.Text = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_MENUITEM_DISABLETABLE");
                        mi_disabletable.Enabled = true;
                    } 
                    else 
                    {
                        mi_disabletable.Text = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_MENUITEM_ENABLETABLE");
                        mi_disabletable.Enabled = true;
                    }
                }
                // Menu opens at the click point inside the list box.
                cm_table.Show(lb_partable, e.Location);
            }
        }

        /// <summary>
        /// forces refresh of the input table by reloading the table from the selection panel
        /// </summary>
        public void ForceRefreshTable()
        {
            // Keeps the shown unit but passes no watched table, so the first table is selected.
            SelectUnitForWatching(_elementinfoshown, null);
        }

        /// <summary>
        /// Draws the tab title as a double button for constants and dynamics
        /// </summary>
        public void tc_CustomDraw(object sender, CustomDyTabPageTitleEventArgs e)
        {
            // Only this panel's tab gets the custom title.
            if (e.Index != MyTabIndex)
                return;

            DyTabControl tabControl = sender as DyTabControl;
            // The double button is drawn only while this tab is selected; otherwise e.CustomDraw
            // is left untouched.
            if (tabControl == null || tabControl.SelectedTabIndex != MyTabIndex)
                return;

            string constantsTitle = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_TITLE_CONSTANTS");
            string dynamicsTitle = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_TITLE_DYNAMICS");
            bool hovered = tabControl.HoveredTabIndex == e.Index;

            DySelected constantsState;
            // The half that is not active shows as hovered when the pointer is in the upper half
            // of the button. Example: with a button height of 40 and dynamics active, a hover Y of
            // 12 is below 20 and highlights constants.
            if (!Dynamics)
                constantsState = DySelected.Selected;
            else if (hovered && tabControl.HoverPoint.Y < e.ButtonPos.Height / 2)
                constantsState = DySelected.Hovered;
            else
                constantsState = DySelected.Normal;

            DySelected dynamicsState;
            // Mirrors the constants rule for the lower half; a Y exactly at half height highlights
            // neither half.
            if (Dynamics)
                dynamicsState = DySelected.Selected;
            else if (hovered && tabControl.HoverPoint.Y > e.ButtonPos.Height / 2)
                dynamicsState = DySelected.Hovered;
            else
                dynamicsState = DySelected.Normal;

            tabControl.DrawDoubleButton(constantsTitle, dynamicsTitle, constantsState, dynamicsState, e);
            // Tells the tab control that the title has already been drawn here.
            e.CustomDraw = true;
        }

        /// <summary>
        /// Renames the shown input table
        /// </summary>
        private void dif_data_InputNameChange(object sender, StringEventArgs e)
        {
            // Renames through an undoable command, then reloads so the list shows the new name
            // with the same table selected.
            UndoManager.Instance.Execute(new Commands.ChangeDynamicDataNameCommand(dif_data.InputData, e.Message));
            SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
        }

        /// <summary>
        /// Adds a newly created input table to the shown unit
        /// </summary>
        private void dif_data_NewInputData(object sender, EventArgs e)
        {
            // Without a table from the form there is nothing to add.
            if (dif_data.InputData == null)
                return;

            // The table is tied to the current project before the command adds it to the shown
            // unit, and the reload then selects it.
            dif_data.InputData.Project = GSE.Project;
            UndoManager.Instance.Execute(new Commands.AddDynamicDataTableCommand(dif_data.InputData, _elementinfoshown, GSE.Project));
            SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
        }

        /// <summary>
        /// Called every time the tab becomes visible; reloads the tables of the selected unit.
        /// </summary>
        protected override void OnTabPanelEntered()
        {
            // Resets the shown unit, the list and the form so tables from an earlier visit don't
            // stay on screen.
            _elementinfoshown = null;
            lb_partable.Items.Clear();
            dif_data.Hide();
            
            // Falls back to the global board when none has been connected.
            if (this.pn == null)
                pn = GSE.DrawingBoard;

            SelectUnitForWatching(pn.PlantView.Selected,null);
        }

        /// <summary>
        /// When the panel becomes visible, updates the model chooser scrolling and restores the splitter positions
        /// </summary>
        private void InputSetup_VisibleChanged(object sender, EventArgs e)
        {
            // Runs only when the panel becomes visible, not when it is hidden.
            if (this.Visible)
            {
                // Recomputes the chooser's scroll range as if pn_left had been resized.
                this.pn_left_Resize(sender, e);
                fp.HorizontalSplit = GSE.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = GSE.Project.VerticalSplitterPercentagle;
            }
        }

        /// <summary>
        /// paint the small figure
        /// </summary>
        private void pb_elemshow_Paint(object sender, PaintEventArgs e)
        {
            if (_elementinfoshown != null)
            {
                // Anti-aliased text for the unit name.
                e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                ProcUnit.PUPaintOptions options = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless;
                // Units that are not working get the error paint style.
                if (!_elementinfoshown.IsWorking()) options = options | ProcUnit.PUPaintOptions.Errorous;
                // The rotation is set to zero for this preview and restored after painting, so the
                // angle stored on the unit keeps its value.
                float angles = _elementinfoshown.SpecAngles;
                _elementinfoshown.SpecAngles = 0f;
                // Centre is half the unit size offset by 10 horizontally and by two default font
                // heights vertically, drawn at scale 1.
                _elementinfoshown.PaintRec(e.Graphics,
                    _elementinfoshown.Size.Width / 2.0f + 10.0f, _elementinfoshown.Size.Height / 2.0f + 2.0f * Sumo.Support.DataManipulation.Constants.DPI.DefaultFontHeight,
                    _elementinfoshown.Size.Width, _elementinfoshown.Size.Height, 1.0f,
                    options);
                    _elementinfoshown.SpecAngles = angles;
            }
        }

        /// <summary>
        /// Scroll the model chooser when the scroll bar of pn_left is scrolled
        /// </summary>
        private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // The chooser's content offset follows the scroll bar value.
            ml_chooser.ScrollUp = (int)this.pn_left.VerticalScrollBar.Value;
            ml_chooser.Refresh();
        }

        /// <summary>
        /// When the pn_left panel is resized, the model chooser must be resized too.
        /// </summary>        
        /// <param name="sender">triggering object</param>
        /// <param name="e">event arguments</param>
        private void pn_left_Resize(object sender, EventArgs e)
        {
            try
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: input dynamics");

                // The scroll range is the chooser's estimated content height minus its visible
                // height, with a floor of zero. Example: content 500 and height 210 give 290;
                // content 150 gives 0.
                float psm = this.ml_chooser.EstimatedHeight - this.ml_chooser.Height;
                if (psm < 0)
                {
                    psm = 0;
                }

                // If the current position is past the new range, the bar and the chooser are both
                // pulled back to its end.
                if (psm < pn_left.VerticalScrollBar.Value)
                {   // chooser was resized to be shorter, and has to be scrolled up so it wouldn't extend out of the sky
                    pn_left.VerticalScrollBar.Value = psm;
                    ml_chooser.ScrollUp = psm;
                }

                // The bar gets the new range and the chooser's visible height.
                this.pn_left.VerticalScrollBar.PreferredMaximum = psm;
                this.pn_left.VerticalScrollBar.ViewArea = this.ml_chooser.Height;
                this.pn_left.VerticalScrollBar.Refresh();
            }
            catch (Exception ex)
            {
                // Resize failures are logged and shown to the user instead of leaving the event
                // handler.
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Selection change in the table selection box. Choose which table is shown in the table display
        /// </summary>
        private void lb_partable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 (no selection) leaves dif_data unchanged.
            if (lb_partable.SelectedIndex > -1)
            {
                // The index must also be within the shown unit's tables; otherwise the form is
                // cleared.
                if (lb_partable.SelectedIndex < _elementinfoshown.InputData.Count)
                {
                    dif_data.ShowTable(_elementinfoshown.InputData[lb_partable.SelectedIndex]);
                }
                else
                {
                    dif_data.ClearTable();
                }
            }
        }

        /// <summary>
        /// Work area mouse click: selects the unit whose tables are shown
        /// </summary>        
        private void pn_MouseClick(object sender, MouseEventArgs e)
        {
            // The click is handled only when no drag is active or a unit move is prepared or under
            // way; other drag states ignore it.
            if (pn.DraggingState == Basic.Drawingboards.DragEnum.None || pn.DraggingState == Basic.Drawingboards.DragEnum.PrepareUnitMove || pn.DraggingState == Basic.Drawingboards.DragEnum.UnitMove || pn.DraggingState == Basic.Drawingboards.DragEnum.PrepareUnitMoveDisabled)
            {
                // Converts window pixels to plant coordinates for hit-testing.
                PointF pf = pn.PlantView.TableCoords(e.X, e.Y);

                //Informing the canvas just in case there is any problem with selecting unit; this is important when flowsheet gets cleared as it avoids crash of the program
                pn.PlantView.SelectUnit(pf.X, pf.Y,false);
                // The selection is cleared and only the unit that was hit is added back, so at
                // most one unit stays selected.
                pn.PlantView.ClearUnitSelection();
                InputDataTable watch = null;
                if (pn.PlantView.Selected != null)
                {   // select new unit
                    pn.PlantView.AddUnitToSelection(pn.PlantView.Selected);
                    List<InputDataTable> idts = pn.PlantView.Selected.InputData;
                    if (idts.Count > 0)
                    {
                        // The first enabled table is watched; if all are disabled, watch stays
                        // null and SelectUnitForWatching selects index 0.
                        foreach (InputDataTable idt in idts)
                        {
                            if (idt.Enabled)
                            {
                                watch = idt;
                                break;
                            }
                        }
                    }
                }

                this.SelectUnitForWatching(pn.PlantView.Selected, watch);
                pn.Refresh();
                HoverFocusHelper.RestoreFocus();
            }
        }

        /// <summary>
        /// Change element information shown in the panel
        /// </summary>
        /// <param name="pu">The piece of ProcUnit which information is shown.
        /// the method removes the elementinfoshown if the ProcUnit is null</param>
        /// <param name="watch">Which table is watched by default</param>
        private void SelectUnitForWatching(ProcUnit pu, InputDataTable watch)
        {
            // Stored before the null check, so a null unit also clears _elementinfoshown.
            _elementinfoshown = pu;
            if (pu == null)
            {
                lb_partable.Items.Clear();
                pb_elemshow.Visible = false;
                dif_data.Visible = false;
                return;
            }

            // The form is told by identifier which unit owns the tables.
            dif_data.OwnerProcUnit = pu.Identifier;

            lb_partable.Items.Clear();
            // The left split is the wider of the unit's drawing width and its name's text width,
            // plus 20. Example: a unit 80 wide with a name measured at 120 gives a splitter
            // distance of 140.
            int liw = (int)_elementinfoshown.Size.Width;
            System.Drawing.Size ts = System.Windows.Forms.TextRenderer.MeasureText(_elementinfoshown.VisibleName, SumoGUITools.GUIUtility.DefaultFont);
            if (ts.Width > liw) liw = ts.Width;
            this.sc_table.SplitterDistance = liw + 20;
            dif_data.Show();

            if (_elementinfoshown.InputData.Count > 0)
            {
                int index = 0;
                int selindex = 0;
                // Names are added in InputData order, so a list index equals a table index;
                // GetCurrentTable and lb_partable_SelectedIndexChanged rely on this.
                foreach (InputDataTable idt in _elementinfoshown.InputData)
                {
                    lb_partable.Items.Add(idt.Name);
                    // Matching is by reference; if watch is null or not found, index 0 is
                    // selected.
                    if (idt == watch)
                        selindex = index;
                    index++;
                }
                // Clear left the index at -1, so this assignment changes it and raises
                // SelectedIndexChanged, which loads the table into dif_data.
                lb_partable.SelectedIndex = selindex;
            }
            else
            {
                // A unit with no tables shows an empty form.
                dif_data.ClearTable();
            }

            this.pb_elemshow.Visible = true;
            this.pb_elemshow.Refresh();
        }

        /// <summary>
        /// Clear the panel and system element
        /// </summary>
        public void ClearControl()
        {
            // Hides the views but leaves _elementinfoshown set, unlike
            // SelectUnitForWatching(null).
            lb_partable.Items.Clear();
            pb_elemshow.Visible = false;
            dif_data.Hide();

        }

        /// <summary>
        /// The panel writes nothing into the string builder
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab) { /* Not used */ }

        public void FromXML(System.Xml.XmlNode node) { /* Not used */ }

        /// <summary>
        /// Add languageutility support to the controls
        /// </summary>
        public void Init()
        {
            // Each control is registered with its translation key so its text follows the current
            // language.
            LanguageSupport ls = LanguageSupport.Instance();
            ls.AddControl(this.lb_modellibrary, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_UNUSED_PANEL");
            ls.AddControl(this.lb_modelinfo, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_INPUT_TABLES_LIST");
            ls.AddControl(this.mi_deletetable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DELETETABLE");
            ls.AddControl(this.mi_disabletable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DISABLETABLE");
            ls.AddControl(this.mi_disableAllTable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DISABLE_ALL_TABLE");
            ls.AddControl(this.mi_groupCommands, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_GROUPCOMMANDS");

            // Splitter fractions are restored only when a project is loaded.
            if (GSE.Project != null)
            {
                fp.HorizontalSplit = GSE.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = GSE.Project.VerticalSplitterPercentagle;
            }
        }

        private void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
        {
            if (GSE.WorkingTable == null)
                return;

            // Same unit choice as GetCurrentTable; the list index is read as a table index.
            ProcUnit unit = (this.pn.PlantView.Selected != null) ? this.pn.PlantView.Selected : GSE.WorkingTable.Plantwide;

            // Indexes past the unit's tables keep default drawing.
            if (unit.InputData.Count <= e.Index)
            {
                return;
            }

            // Tables that are enabled and have no model error are drawn bold; all others are gray.
            if (!unit.InputData[e.Index].ModelError && unit.InputData[e.Index].Enabled)
            {
                e.Bold = true;
            }
            else
            {
                e.Color = System.Drawing.Color.Gray;
            }
        }

        private void fp_SplitterMoved(object sender, EventArgs e)
        {
            // Every splitter move writes both fractions to the project, which Init and
            // InputSetup_VisibleChanged read back.
            GSE.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
            GSE.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            this.dif_data.DPIChanged(sender, e);
            // Item height scales a 16 px base by the DPI factor, for example 24 at a scale of 1.5.
            lb_partable.ItemHeight = (int)(16 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
        }

        private void mi_disableAllTable_Click(object sender, EventArgs e)
        {
            // Commands run inside one UndoGroupContext, and only enabled tables get a command, so
            // tables that were already disabled are left alone.
            using (new UndoGroupContext())
            {
                // Covers every unit in the working table, not only the one shown.
                foreach (ProcUnit pu in GSE.WorkingTable.Units.Values)
                {
                    foreach (InputDataTable idt in pu.InputData)
                    {
                        if (idt.Enabled)
                            UndoManager.Instance.Execute(
                                new Commands.ToggleEnabledInputTableCommand(idt, false));
                    }
                }
            }
            // Redraws the list styles and the board after the change.
            lb_partable.Refresh();
            pn_right.Refresh();
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four-panel layout: pn_left holds the model chooser, pn_locals the table list,
        /// pn_table a split between the unit preview and the data form, and pn_right stays empty
        /// until a board is docked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
            this.lb_partable = new Sumo.GUI.Basic.CategoryViewers.DyListBox();
            this.lb_modelinfo = new System.Windows.Forms.Label();
            this.pn_table = new Sumo.GUI.Basic.Panels.DyPanel();
            this.sc_table = new System.Windows.Forms.SplitContainer();
            this.pb_elemshow = new System.Windows.Forms.PictureBox();
            this.dif_data = new Sumo.GUI.Panels.InputConfiguration.DataInputForm();
            this.pn_left = new Sumo.GUI.Basic.Panels.DyPanel();
            this.ml_chooser = new Sumo.GUI.Basic.CategoryViewers.ModelLibraryViewer();
            this.lb_modellibrary = new System.Windows.Forms.Label();
            this.cm_table = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_disabletable = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_deletetable = new System.Windows.Forms.ToolStripMenuItem();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.pn_locals.SuspendLayout();
            this.pn_table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc_table)).BeginInit();
            this.sc_table.Panel1.SuspendLayout();
            this.sc_table.Panel2.SuspendLayout();
            this.sc_table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).BeginInit();
            this.pn_left.SuspendLayout();
            this.ml_chooser.SuspendLayout();
            this.cm_table.SuspendLayout();
            this.fp.SuspendLayout();
            this.SuspendLayout();
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(471, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(452, 231);
            this.pn_right.TabIndex = 0;
            // 
            // pn_locals
            // 
            this.pn_locals.AutoVertical = false;
            this.pn_locals.BackColor = System.Drawing.Color.White;
            this.pn_locals.Controls.Add(this.lb_partable);
            this.pn_locals.Controls.Add(this.lb_modelinfo);
            this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
            this.pn_locals.Location = new System.Drawing.Point(10, 251);
            this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
            this.pn_locals.Name = "pn_locals";
            this.pn_locals.ShowScrollbars = false;
            this.pn_locals.Size = new System.Drawing.Size(451, 231);
            this.pn_locals.TabIndex = 0;
            // 
            // lb_partable
            // 
            this.lb_partable.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lb_partable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_partable.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lb_partable.FormattingEnabled = true;
            this.lb_partable.Location = new System.Drawing.Point(0, 21);
            this.lb_partable.Margin = new System.Windows.Forms.Padding(4);
            this.lb_partable.Name = "lb_partable";
            this.lb_partable.Size = new System.Drawing.Size(451, 210);
            this.lb_partable.TabIndex = 5;
            this.lb_partable.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lb_partable_MouseClick);
            this.lb_partable.SelectedIndexChanged += new System.EventHandler(this.lb_partable_SelectedIndexChanged);
            // 
            // lb_modelinfo
            // 
            this.lb_modelinfo.AutoSize = true;
            this.lb_modelinfo.BackColor = System.Drawing.Color.White;
            this.lb_modelinfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_modelinfo.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_modelinfo.ForeColor = System.Drawing.Color.Navy;
            this.lb_modelinfo.Location = new System.Drawing.Point(0, 0);
            this.lb_modelinfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_modelinfo.Name = "lb_modelinfo";
            this.lb_modelinfo.Size = new System.Drawing.Size(138, 21);
            this.lb_modelinfo.TabIndex = 4;
            this.lb_modelinfo.Text = "model parameters";
            // 
            // pn_table
            // 
            this.pn_table.AutoVertical = false;
            this.pn_table.BackColor = System.Drawing.Color.White;
            this.pn_table.Controls.Add(this.sc_table);
            this.pn_table.ITCPage_Color = System.Drawing.Color.White;
            this.pn_table.Location = new System.Drawing.Point(471, 251);
            this.pn_table.Margin = new System.Windows.Forms.Padding(4);
            this.pn_table.Name = "pn_table";
            this.pn_table.ShowScrollbars = false;
            this.pn_table.Size = new System.Drawing.Size(452, 231);
            this.pn_table.TabIndex = 0;
            // 
            // sc_table
            // 
            this.sc_table.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_table.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc_table.IsSplitterFixed = true;
            this.sc_table.Location = new System.Drawing.Point(0, 0);
            this.sc_table.Margin = new System.Windows.Forms.Padding(4);
            this.sc_table.Name = "sc_table";
            // 
            // sc_table.Panel1
            // 
            this.sc_table.Panel1.Controls.Add(this.pb_elemshow);
            // 
            // sc_table.Panel2
            // 
            this.sc_table.Panel2.Controls.Add(this.dif_data);
            this.sc_table.Size = new System.Drawing.Size(452, 231);
            this.sc_table.SplitterDistance = 176;
            this.sc_table.SplitterWidth = 5;
            this.sc_table.TabIndex = 2;
            // 
            // pb_elemshow
            // 
            this.pb_elemshow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb_elemshow.Location = new System.Drawing.Point(0, 0);
            this.pb_elemshow.Margin = new System.Windows.Forms.Padding(4);
            this.pb_elemshow.Name = "pb_elemshow";
            this.pb_elemshow.Size = new System.Drawing.Size(176, 231);
            this.pb_elemshow.TabIndex = 1;
            this.pb_elemshow.TabStop = false;
            this.pb_elemshow.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_elemshow_Paint);
            // 
            // dif_data
            // 
            this.dif_data.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dif_data.InputData = null;
            this.dif_data.Location = new System.Drawing.Point(0, 0);
            this.dif_data.Margin = new System.Windows.Forms.Padding(5);
            this.dif_data.Name = "dif_data";
            this.dif_data.OwnerProcUnit = 0;
            this.dif_data.Size = new System.Drawing.Size(271, 231);
            this.dif_data.TabIndex = 0;
            this.dif_data.ValidateHeaders = true;
            // 
            // pn_left
            // 
            this.pn_left.AutoVertical = false;
            this.pn_left.BackColor = System.Drawing.Color.White;
            this.pn_left.Controls.Add(this.ml_chooser);
            this.pn_left.Controls.Add(this.lb_modellibrary);
            this.pn_left.ITCPage_Color = System.Drawing.Color.White;
            this.pn_left.Location = new System.Drawing.Point(10, 10);
            this.pn_left.Margin = new System.Windows.Forms.Padding(4);
            this.pn_left.Name = "pn_left";
            this.pn_left.ShowScrollbars = false;
            this.pn_left.Size = new System.Drawing.Size(451, 231);
            this.pn_left.TabIndex = 0;
            this.pn_left.Resize += new System.EventHandler(this.pn_left_Resize);
            // 
            // ml_chooser
            // 
            this.ml_chooser.BackColor = System.Drawing.Color.White;
            this.ml_chooser.CategorySpace = 24F;
            this.ml_chooser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ml_chooser.ItemHeight = 20F;
            this.ml_chooser.LanguageComponent = "MODELSETUP";
            this.ml_chooser.Location = new System.Drawing.Point(0, 21);
            this.ml_chooser.Margin = new System.Windows.Forms.Padding(5);
            this.ml_chooser.Name = "ml_chooser";
            this.ml_chooser.ScrollUp = 0F;
            this.ml_chooser.Selected = null;
            this.ml_chooser.ShowModelOpen = false;
            this.ml_chooser.Size = new System.Drawing.Size(451, 210);
            this.ml_chooser.TabIndex = 4;
            // 
            // lb_modellibrary
            // 
            this.lb_modellibrary.AutoSize = true;
            this.lb_modellibrary.BackColor = System.Drawing.Color.White;
            this.lb_modellibrary.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_modellibrary.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_modellibrary.ForeColor = System.Drawing.Color.Navy;
            this.lb_modellibrary.Location = new System.Drawing.Point(0, 0);
            this.lb_modellibrary.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_modellibrary.Name = "lb_modellibrary";
            this.lb_modellibrary.Size = new System.Drawing.Size(103, 21);
            this.lb_modellibrary.TabIndex = 3;
            this.lb_modellibrary.Text = "model library";
            // 
            // cm_table
            // 
            this.cm_table.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_table.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_disabletable,
            this.mi_deletetable});
            this.cm_table.Name = "inputTableContextMenu";
            this.cm_table.Size = new System.Drawing.Size(178, 52);
            // 
            // mi_disabletable
            // 
            this.mi_disabletable.Name = "mi_disabletable";
            this.mi_disabletable.Size = new System.Drawing.Size(177, 24);
            this.mi_disabletable.Text = "enable/disable";
            // 
            // mi_deletetable
            // 
            this.mi_deletetable.Name = "mi_deletetable";
            this.mi_deletetable.Size = new System.Drawing.Size(177, 24);
            this.mi_deletetable.Text = "delete table";
            // 
            // fp
            // 
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.Controls.Add(this.pn_locals);
            this.fp.Controls.Add(this.pn_table);
            this.fp.Controls.Add(this.pn_left);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(933, 492);
            this.fp.TabIndex = 3;
            this.fp.VerticalSplit = 0.5F;
            // 
            // InputDynamicSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "InputDynamicSetup";
            this.Size = new System.Drawing.Size(933, 492);
            this.VisibleChanged += new System.EventHandler(this.InputSetup_VisibleChanged);
            this.pn_locals.ResumeLayout(false);
            this.pn_locals.PerformLayout();
            this.pn_table.ResumeLayout(false);
            this.sc_table.Panel1.ResumeLayout(false);
            this.sc_table.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_table)).EndInit();
            this.sc_table.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).EndInit();
            this.pn_left.ResumeLayout(false);
            this.pn_left.PerformLayout();
            this.ml_chooser.ResumeLayout(false);
            this.cm_table.ResumeLayout(false);
            this.fp.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private Sumo.GUI.Basic.Panels.DyPanel pn_left;
        private System.Windows.Forms.Label lb_modellibrary;
        private Sumo.GUI.Basic.Panels.DyPanel pn_right;
        private Sumo.GUI.Basic.Panels.DyPanel pn_locals;
        private System.Windows.Forms.Label lb_modelinfo;
        private Sumo.GUI.Basic.Panels.DyPanel pn_table;
        private Sumo.GUI.Basic.CategoryViewers.ModelLibraryViewer ml_chooser;
        /// <summary>
        /// Not created in this class; ConnectBDBToPanel or OnTabPanelEntered assigns it.
        /// </summary>
        private Sumo.GUI.Basic.Drawingboards.BasicDrawingBoard pn;
        private System.Windows.Forms.SplitContainer sc_table;
        private System.Windows.Forms.PictureBox pb_elemshow;
        /// <summary>
        /// Data form for the selected table; it also raises the new-table and rename events.
        /// </summary>
        private DataInputForm dif_data;
        private System.Windows.Forms.ContextMenuStrip cm_table;
        private System.Windows.Forms.ToolStripMenuItem mi_deletetable;
        /// <summary>
        /// Owner-drawn list of table names whose order matches the shown unit's InputData.
        /// </summary>
        private Sumo.GUI.Basic.CategoryViewers.DyListBox lb_partable;
        private System.Windows.Forms.ToolStripMenuItem mi_disabletable;
        private Sumo.GUI.Basic.Panels.FourPanelControl fp;
    }
}
