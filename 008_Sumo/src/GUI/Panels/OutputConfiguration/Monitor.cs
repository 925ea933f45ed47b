/*
 * Lets the user build output views as tabs in one tab strip: tables, time charts, XY charts, pie
 * and bar charts, Sankey, SPA and block Sankey. Each add button, tab-menu action, rename and
 * tab-strip drop is run as a command through UndoManager.Instance. The plant drawing board is
 * hosted in the right pane, and the variable tree in the lower-left pane; left-dragging a
 * connector, unit, pipe or popup entry off the board carries that object to the tab strip or a
 * tab. Init must run before the panel is used, because it stores the table and engine and adds the
 * frozen first page. The model-loaded, unloaded and build-started handlers fill, clear and enable
 * the tree, and splitter positions are kept in the project so they survive hiding and reloading.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Basic.VariableTrees;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Panels.OutputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.EventArguments;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.Buttons;
using Sumo.Engine;
using Sumo.Support.Undomanager;
using AlriBex.Support;
using SumoGUITools.Support;
using System.IO;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

namespace Sumo.GUI.Panels.OutputConfiguration
{
    internal partial class Monitor : SumoTabPanel
    {
        /// <summary>
        /// Set by Init. It is read by the popup lookup, the pipe-drag lookup, the measured-data
        /// import and the splitter persistence.
        /// </summary>
        WorkingTable _table;
        public BasicProject Project { get; set; }
        /// <summary>
        /// Created in Init as the first tab and kept frozen through FrozenTabs = 1. It is left out
        /// when Project.Results.Outputs is rebuilt after a reorder.
        /// </summary>
        public FakePage FakePage { get; private set; }
        /// <summary>
        /// One import window is created per panel and reused for every time-chart import;
        /// DPIChanged forwards to it as well.
        /// </summary>
        ImportDataWindow _idw = new ImportDataWindow();
        /// <summary>
        /// Drawing board hosted in pn_right. It is set by the first non-null board given to
        /// ConnectBDBToPanel, or taken from GSE.DrawingBoard in OnModelLoaded; once set, later
        /// calls reuse this same instance.
        /// </summary>
        BasicDrawingBoard pn;
        /// <summary>
        /// True only between a successful OnModelLoaded and the next OnModelUnloaded.
        /// OnTabPanelEntered uses it so selection sync is skipped while no model is loaded.
        /// </summary>
        bool _modelLoaded;
        ProtoEngine _engine;
        /// <summary>
        /// Unlike the other chart buttons, this button and the block Sankey button are created in
        /// the constructor rather than in InitializeComponent.
        /// </summary>
        SimulateButton bt_spa;


        SimulateButton bt_blocksankey;

        public Monitor()
        {
            InitializeComponent();
            // Passes the four panes to the four-panel control; the InitializeComponent locations
            // put buttons top-left, the board pane top-right, the tree bottom-left and the tabs
            // bottom-right.
            fp.SetControls(tlp_buttons, pn_right, pn_locals, tc);
            fp.SplitterMoved
                .RegisterPermanent(fp_SplitterMoved);
            tc.TabSelected
                .RegisterPermanent(tc_TabSelected);
            // The rename box is parented to tc so that the rectangle from tc.GetTabRect can be
            // applied to it directly. BringToFront keeps it drawn above the tab buttons. The empty
            // ContextMenu replaces the text box's built-in menu.
            tc.Controls.Add(tb_renametab);
            tb_renametab.BringToFront();
            tb_renametab.ContextMenu = new ContextMenu();
            // The tree is created in InitializeComponent but only gets a parent here.
            pn_locals.Controls.Add(vtree);

            bt_spa = new SimulateButton();
            bt_spa.Icon = ImageCache.SPA;
            bt_spa.Click += Btn_AddSPA_Click;
            tlp_buttons.Controls.Add(bt_spa);

            bt_blocksankey = new SimulateButton();
            bt_blocksankey.Icon = ImageCache.BlockSankey;
            bt_blocksankey.Click += Bt_blocksankey_Click;
            tlp_buttons.Controls.Add(bt_blocksankey);

            HoverFocusHelper.RegisterBreaker(tb_renametab);
            HoverFocusHelper.RegisterControl(tlp_buttons);
            bt_timechart.Icon = ImageCache.TimeChart;
            bt_xychart.Icon = ImageCache.XYChart;
            bt_piechart.Icon = ImageCache.PieChart;
            bt_barchart.Icon = ImageCache.BarChart;
            bt_table.Icon = ImageCache.Table;
            bt_sankey.Icon = ImageCache.Sankey;

            // Every button gets a layout row with the same value 32. The row order sets the button
            // order from table to block Sankey.
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_table, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_timechart, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_xychart, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_piechart, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_barchart, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_sankey, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_spa, 32));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_blocksankey, 32));


            // Keeps the project's output list in the same order as the tabs after the user drags
            // tabs around.
            tc.PagesReordered.RegisterPermanent(tc_PagesReordered);
        }

        /// <summary>
        /// Like the other add-button handlers, this wraps the new tab in CommandAddOutputTab run by
        /// UndoManager.Instance, so it goes through the same command path as delete, clone and
        /// rename.
        /// </summary>
        private void Bt_blocksankey_Click(object sender, System.EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new BlockSankeyTab(), tc));
        }

        /// <summary>
        /// Rebuilds the list from scratch instead of moving one entry. For example, tabs [FakePage,
        /// A, B] reordered to [FakePage, B, A] give Outputs = [B, A]. Pages that are not OutputTab,
        /// and the FakePage, are skipped.
        /// </summary>
        private void tc_PagesReordered(object sender, System.EventArgs e)
        {
            Project.Results.Outputs.Clear();

            foreach (ITCPage page in tc.TabPages)
            {
                if (page is OutputTab && !(page is FakePage))
                    Project.Results.Outputs.Add(page as OutputTab);
            }
        }

        void Btn_AddSankey_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new SankeyTab(), tc));
        }
        void Btn_AddPiechart_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new PieChartTab(), tc));
        }
        void Btn_AddTimechart_Click(object sender, EventArgs e)
        {
            // The new chart spans the current simulation stop time. When that is zero or negative
            // it falls back to 10 × DAY_TO_MS.
            double time = GSE.Simulate.StopTime;
            if (time <= 0) time = 10 * Sumo.Support.DataManipulation.Constants.UnitConversion.DAY_TO_MS;
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new TimeChartTab(time), tc));
        }

        void Btn_AddXYChart_Click(object sender, EventArgs e)
        {
            // Uses the same stop-time default as the time chart.
            double time = GSE.Simulate.StopTime;
            if (time <= 0) time = 10 * Sumo.Support.DataManipulation.Constants.UnitConversion.DAY_TO_MS;
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new XYChartTab(time), tc));
        }
        void Btn_AddTable_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new TableTab(), tc));
        }

        void Btn_AddSPA_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new SPATab(), tc));
        }

        void Btn_AddBarchart_Click(object sender, EventArgs e)
        {

            UndoManager.Instance.Execute(new CommandAddOutputTab(Project, new BarChartTab(), tc));
        }

        /// <summary>
        /// A null chart is ignored. The command is executed directly, not through
        /// UndoManager.Instance.Execute as the button handlers do.
        /// </summary>
        public void AddChart(OutputTab chart)
        {
            if (chart != null)
            {
                (new CommandAddOutputTab(Project, chart, tc)).Execute();
            }
        }

        /// <summary>
        /// Replaces all tabs with those of chartTabs and restores a selection. GSE.OutputTabIndex
        /// wins when it indexes a page of chartTabs; otherwise chartTabs' own selection is used.
        /// For example, OutputTabIndex 3 with only 2 pages falls back to chartTabs.SelectedIndex.
        /// The index is taken before tc is cleared.
        /// </summary>
        public void SetCharts(DyPanelTC chartTabs)
        {
            var index = 0;
            if (GSE.OutputTabIndex >= 0 && GSE.OutputTabIndex < chartTabs.TabPages.Count)
            {
                index = GSE.OutputTabIndex;
            }
            else
            {
                index = chartTabs.SelectedIndex;
            }

            tc.TabPages.Clear();
            tc.TabPages.AddRange(chartTabs.TabPages);
            tc.SelectTab(index, true);
        }

        /// <summary>
        /// Must run before the panel is used. It stores the table and engine, registers translated
        /// texts, resets the tabs, restores the splitters and inserts the frozen FakePage.
        /// </summary>
        public void Init(WorkingTable table, ProtoEngine engine)
        {
            _table = table;
            _engine = engine;
            LanguageSupport lan = LanguageSupport.Instance();
            lan.AddControl(lb_diagrams, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_DIAGRAMS_LIST");
            lan.AddControl(lb_variables, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_VARIABLES_LIST");
            lan.AddControl(bt_table, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_TABLE_BUTTON");
            lan.AddControl(bt_timechart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_TIMECHART_BUTTON");
            lan.AddControl(bt_barchart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_BARCHART_BUTTON");
            lan.AddControl(bt_piechart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_PIECHART_BUTTON");
            lan.AddControl(bt_xychart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_XYCHART_BUTTON");
            lan.AddControl(bt_sankey, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_SANKEY_BUTTON");
            lan.AddControl(bt_spa, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_SPA_BUTTON");
            lan.AddControl(bt_blocksankey, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_BLOCKSANKEY_BUTTON");
            lan.AddControl(mi_clone, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_CLONE");
            lan.AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_DELETE");
            lan.AddControl(mi_import, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_IMPORT");
            lan.AddControl(mi_rename, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_RENAME");

            // Clears the tabs and the selection so that no page of a previous project remains.
            tc.TabPages.Clear();
            tc.SelectTab(-1, false);
            if (_table.Project != null)
            {
                // Restores the split fractions saved by fp_SplitterMoved, but only when the table
                // has a project.
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
            }

            tc.AllowDrop = true;
            // Because of the clear above, the count is zero here and a fresh FakePage becomes the
            // first tab.
            if (tc.TabPages.Count == 0)
            {
                FakePage fakepage = new FakePage();
                FakePage = fakepage;
                tc.TabPages.Add(fakepage);
            }
            // One frozen tab means index 0 is excluded from the right-click menu and from
            // double-click rename, since both handlers require an index of at least FrozenTabs.
            tc.FrozenTabs = 1;
        }

        /// <summary>
        /// A null board is ignored. Returning early when pn_right already holds the board keeps the
        /// mouse and drag handlers from being attached twice.
        /// </summary>
        public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
        {
            if (drawingBoard == null)
                return;

            if (pn == null)
                pn = drawingBoard;

            if (pn_right.Contains(pn))
                return;
            // In this panel the board is for picking only. Moving elements, basic unit select and
            // plant modifiers are off, while popups and rectangle selection stay on.
            pn.AllowBasicUnitSelect = false;
            pn.WarnEmptyPorts = false;
            pn.AllowMoveElements = false;
            pn.AllowPopupPanels = true;
            pn.AllowRectangleUnitSelect = true;
            pn.EnablePlantModifiers(false);
            pn.BackColor = System.Drawing.Color.White;
            pn.Dock = System.Windows.Forms.DockStyle.Fill;
            pn.Location = new System.Drawing.Point(0, 10);
            pn.Name = "pn";
            pn.Size = new System.Drawing.Size(530, 28);
            pn.TabIndex = 1;
            // The board scrolls with pn_right's own scroll bars, which InitializeComponent turns
            // on for that pane.
            pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
            pn.MouseDown += pn_MouseDown;
            pn_right.Controls.Add(pn);
            pn.DragEnter += pn_DragEnter;
            pn.DragDrop += pn_DragDrop;
            pn.BringToFront();
        }

        /// <summary>
        /// The handlers are detached and the board is taken out of pn_right, so a later
        /// ConnectBDBToPanel attaches them again.
        /// </summary>
        public void DisconnectBDBFromPanel()
        {
            // Does nothing when no board was ever connected or it is not currently inside
            // pn_right.
            if (pn != null && pn_right.Contains(pn))
            {
                pn.MouseDown -= pn_MouseDown;
                pn.DragEnter -= pn_DragEnter;
                pn.DragDrop -= pn_DragDrop;
                pn_right.Controls.Remove(pn);
            }
        }

        /// <summary>
        /// Finds the popup row under a mouse-down point and builds a VariableItem for it, or
        /// returns null. The currently open popup is tested first, in pixel coordinates. If the
        /// point lies inside its last boundaries, the result is final even when no row matched, and
        /// other popups are not examined.
        /// </summary>
        VariableItem MsDown_CheckPopups(float curx, float cury)
        {
            bool check_popups = true;
            PointF loc = new PointF(curx, cury);
            VariableItem new_item = null;
            if (pn.CurrentPopup != null)
            {
                RectangleF r = pn.CurrentPopup.LastBoundaries;
                if (r.Contains(loc))
                {
                    foreach (PopupEntry entry in pn.CurrentPopup.FullValues)
                    {
                        // Both bounds are strict, so a click exactly on a row border matches
                        // neither row.
                        if (cury > entry.Top && cury < entry.Bottom)
                        {
                            new_item = VariableItem.Create(
                                 _engine,
                                 _table,
                                 entry.SumoName,
                                 entry.Decimals,
                                 pn.CurrentPopup.PopupFiller.GetVariableContext());
                            break;
                        }
                    }
                    check_popups = false;
                }
            }

            if (!check_popups)
                return new_item;

            // Other popups are tested in table coordinates, not pixels, and only those whose
            // filler type id is "ExcelPoweredPopupFiller".
            PointF ploc = this.pn.PlantView.TableCoords(curx, cury);
            foreach (var popup in pn.Popups)
            {
                if (popup.PopupFiller.GetTypeId() == "ExcelPoweredPopupFiller")
                {
                    RectangleF rect = popup.LastBoundaries;
                    if (rect.Contains(ploc))
                    {
                        foreach (var entry in popup.FullValues)
                        {
                            if (ploc.Y > entry.Top && ploc.Y < entry.Bottom)
                            {
                                new_item = VariableItem.Create(
                                     _engine,
                                     _table,
                                     entry.SumoName,
                                     entry.Decimals,
                                     popup.PopupFiller.GetVariableContext());
                                break;
                            }
                        }
                        // Stops at the first popup whose bounds contain the point, whether or not
                        // one of its rows matched.
                        break;
                    }
                }
            }


            return new_item;
        }

        /// <summary>
        /// Only the left button starts a drag. A popup row is dragged as a one-item
        /// VariableItemsArgs list. Otherwise a connector wins over a unit, and a unit wins over a
        /// pipe; each also makes the tree jump to the picked object.
        /// </summary>
        void pn_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            #region CheckPopup_MouseDown
            // (curx, cury): Pixel coordinates of the mouse
            if (pn.DraggingState == DragEnum.PreparePopupMove)
            {
                var new_item = MsDown_CheckPopups(e.X, e.Y);
                if (new_item != null)
                {
                    // The board's pending popup-move state is cancelled before DoDragDrop takes
                    // over the mouse.
                    pn.CancelState();
                    List<VariableItem> dragitems = new List<VariableItem>();
                    dragitems.Add(new_item);
                    pn.DoDragDrop(new VariableItemsArgs(dragitems, null), DragDropEffects.All);
                }

            }
            #endregion
            #region Drop_Unit_Or_Conn
            if (pn.DraggingState == DragEnum.None ||
                    pn.DraggingState == DragEnum.PrepareUnitMoveDisabled)
            {
                // Returns on a double click so the unit dialog can open without a drag starting.
                if (e.Clicks == 2) //dbl-click opens unit dialogs so don't start drop
                    return;
                System.Drawing.PointF loc = pn.PlantView.TableCoords(e.X, e.Y);
                Sumo.Logic.Plants.Connector conn = pn.PlantView.SelectConnector(loc.X, loc.Y);
                if (conn != null)
                {
                    Connector sc = pn.PlantView.SelectedConn;
                    // The tree jump key for a connector is the owner's identifier and the
                    // connector's OriginalName, joined by "/".
                    vtree.OnQuickJump($"{sc.Owner.Identifier}/{sc.OriginalName}");
                    pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedConn), DragDropEffects.All);
                }
                else
                {
                    ProcUnit pu = pn.PlantView.SelectUnit(loc.X, loc.Y);
                    if (pu != null)
                    {
                        vtree.OnQuickJump(pn.PlantView.Selected.Identifier.ToString());
                        // When several units are selected, the whole selection is dragged;
                        // otherwise only the single selected unit is.
                        if (pn.PlantView.SelectedUnits.Any())
                            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedUnits), DragDropEffects.All);
                        else if (pn.PlantView.Selected != null)
                            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.Selected), DragDropEffects.All);
                    }
                    else
                    {
                        var pipe = pn.GetPipeAtPos(e.X, e.Y);
                        if (pipe != null)
                        {
                            vtree.OnQuickJump(pipe.Identifier.ToString());
                            pn.CancelState();
                            // A pipe that is also registered as a unit in the table is dragged as
                            // that unit; otherwise its Input is dragged.
                            if (_table.Units.ContainsKey(pipe.Identifier))
                                pn.DoDragDrop(new DropDrawingboardObjectArgs(_table.Units[pipe.Identifier]), DragDropEffects.All);
                            else
                                pn.DoDragDrop(new DropDrawingboardObjectArgs(pipe.Input), DragDropEffects.All);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the live tab control, not a copy.
        /// </summary>
        public Sumo.GUI.Basic.Panels.DyPanelTC GetChartTabs()
        {
            return tc;
        }

        void Monitor_VisibleChanged(object sender, EventArgs e)
        {
            // Splitter fractions are reapplied from the project each time the panel becomes
            // visible, once Init has set _table.
            if (Visible && _table != null)
            {
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
            }
        }

        /// <summary>
        /// A right click on a non-frozen tab selects it and shows the tab menu. Import is enabled
        /// only for tables and time charts. The pipe item's text switches to "disable" when the
        /// selected table is the one currently shown on pipe labels.
        /// </summary>
        void tc_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                int r = tc.GetTabIndex(e.Location.X);
                if (r != -1 && r >= tc.FrozenTabs)
                {
                    tc.SelectTab(r, false);
                    mi_import.Enabled = tc.SelectedTab is Sumo.GUI.Charts.Tables.TableTab ||
                                        tc.SelectedTab is Sumo.GUI.Charts.Timecharts.TimeChartTab;

                    if (tc.SelectedTab is Sumo.GUI.Charts.Tables.TableTab)
                    {
                        mi_onpipes.Enabled = true;
                        mi_onpipes.Text = LanguageSupport.Instance().Translate(
                            GSE.DrawingBoard.VariablesOnPipeLabels == tc.SelectedTab
                                ? "@TR_OUTPUTSETUP_TABMENU_DISABLEPIPESHOW"
                                : "@TR_OUTPUTSETUP_TABMENU_SHOWONPIPE");
                    }
                    else
                        mi_onpipes.Enabled = false;
                    cm_tabs.Show(tc, e.Location);
                }
            }
        }

        /// <summary>
        /// Board popups are cleared whenever a tab is selected. The delete command gets null when
        /// the selected page is not an OutputTab.
        /// </summary>
        void DeleteOutputTab(object sender, EventArgs e)
        {
            if (tc.SelectedTab != null)
            {
                GSE.DrawingBoard.Popups.Clear();
            }
            UndoManager.Instance.Execute(new CommandDeleteOutputTab(Project, tc.SelectedTab as OutputTab, tc));
        }

        /// <summary>
        /// Clone is skipped when nothing is selected.
        /// </summary>
        void CloneOutputTab(object sender, EventArgs e)
        {
            if (tc.SelectedTab != null)
            {
                UndoManager.Instance.Execute(new CommandCloneOutputTab(Project, tc.SelectedTab as OutputTab, tc));
            }
        }

        /// <summary>
        /// Disabled tabs cannot be renamed. The text box is laid exactly over the selected tab
        /// button with all of its text selected. The change is committed in tb_renametab_KeyPress.
        /// </summary>
        void RenameOutputTab(object sender, EventArgs e)
        {
            if (tc.SelectedTab != null && tc.SelectedTab.Enabled)
            {
                int index = tc.SelectedIndex;
                Rectangle r = tc.GetTabRect(index);
                tb_renametab.Left = r.Left;
                tb_renametab.Top = r.Top;
                tb_renametab.Width = r.Width;
                tb_renametab.Height = r.Height;
                tb_renametab.Text = tc.SelectedTab.Text;
                tb_renametab.Visible = true;
                tb_renametab.Focus();
                tb_renametab.SelectionStart = 0;
                tb_renametab.SelectionLength = tb_renametab.Text.Length;
            }
        }

        internal void OnArraysResized()
        {
            vtree.OnArrayResized();
        }

        /// <summary>
        /// A time chart takes a measured table from the import window. A table tab takes a
        /// header/symbol/unit/cell grid from ImportDataTableForm, and any exception is shown in a
        /// message box.
        /// </summary>
        private void mi_import_Click(object sender, EventArgs e)
        {
            if (tc.SelectedTab != null)
            {
                if (tc.SelectedTab is TimeChartTab)
                {
                    try
                    {
                        InputDataTable data = _idw.ImportTable(_table);
                        if (data != null)
                            (tc.SelectedTab as TimeChartTab).AddMeasuredData(data);
                    }
                    catch (System.Exception ex)
                    {
                        SumoMessageBox.Show("Error occured:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (tc.SelectedTab is TableTab)
                {
                    try
                    {
                        ImportDataTableForm idtm = new ImportDataTableForm();

                        if (idtm.ShowDialog() == DialogResult.OK &&
                            idtm.Headers != null)
                        {
                            TableTab tab = tc.SelectedTab as TableTab;
                            // One new column is created per imported header, with " (Measured)"
                            // appended to the header text in place. For example, headers A and B
                            // become columns "A (Measured)" and "B (Measured)".
                            ColumnDescriptor[] columnsCds = new ColumnDescriptor[idtm.Headers.Length];
                            for (int col = 0; col < idtm.Headers.Length; ++col)
                            {
                                idtm.Headers[col] += " (Measured)";
                                columnsCds[col] = tab.Chart.AddColumn(idtm.Headers[col], null);
                            }
                            for (int vari = 0; vari < idtm.Symbols.Length; ++vari)
                            {
                                // Each symbol looks for an existing row by its plain name, then by
                                // "Measured " plus the name. Only if both are missing is a new
                                // measured row created and appended.
                                OutputRow row = tab.Chart.GetRowAnyIdentifier(idtm.Symbols[vari], idtm.Units[vari]);
                                if (row == null)
                                    row = tab.Chart.GetRowAnyIdentifier("Measured " + idtm.Symbols[vari]
                                        , idtm.Units[vari]);
                                if (row == null)
                                {
                                    row = tab.Chart.CreateMeasuredRow("Measured " + idtm.Symbols[vari], idtm.Units[vari]);
                                    tab.Chart.Rows.Add(row);
                                }

                                for (int col = 0; col < columnsCds.Length; ++col)
                                {
                                    // Cells are indexed [column, variable]. Each value is
                                    // converted from the imported unit to the row's in-code unit,
                                    // and a NaN is marked as a cell without value rather than a number.
                                    row.Cells[columnsCds[col]].Value = UnitConverter.MasterInstance.ToInCode(idtm.Cells[col, vari],
                                        idtm.Units[vari], row.InCodeUnit);
                                    row.Cells[columnsCds[col]].Type = double.IsNaN(idtm.Cells[col, vari])
                                        ? CType_e.NumOfTypes
                                        : CType_e.REAL;
                                }
                            }

                            // Columns are refreshed once, after every cell has been written.
                            tab.Chart.RefreshColumns();
                        }
                        idtm.Dispose();
                    }
                    catch (System.Exception ex)
                    {
                        SumoMessageBox.Show("Error occured:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Each page's control is disposed before the pages are removed, including the FakePage's.
        /// The selection is reset to -1, so Init must run again before the panel is reused.
        /// </summary>
        public void ClearControl()
        {
            foreach (var page in tc.TabPages)
            {
                page.ITCPage_Control.Dispose();
            }
            tc.TabPages.Clear();
            tc.SelectTab(-1, false);
        }

        // Will be called when tab is opened
        protected override void OnTabPanelEntered()
        {
            // Popup panels and tree sync only apply once a board is connected and a model is
            // loaded. When no single unit is selected, the first multi-selected unit is promoted
            // so the tree has something to jump to.
            if (pn != null && _modelLoaded)
            {
                pn.AllowPopupPanels = true;
                if (pn.PlantView.Selected == null && pn.PlantView.SelectedUnits.Any())
                    pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();
                if (pn.PlantView.Selected != null)
                    vtree.OnQuickJump(pn.PlantView.Selected.Identifier.ToString());
            }
            // The buttons are laid out again on every entry, whether or not a model is loaded.
            tlp_buttons.UpdateLayout();
        }

        // Will be called when tab is left
        protected override void OnTabPanelLeft()
        {
        }



        /// <summary>
        /// Calls from another thread are redirected onto the control's thread. A failed load
        /// changes nothing. A successful load fills the tree, refreshes every tab from the engine,
        /// syncs the selection and marks the model as loaded.
        /// </summary>
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate
                {
                    OnModelLoaded(sender, e);
                });
                return;
            }
            if (!e.Success)
            {
                return;
            }

            // Two trees are built: a parameter tree without variable names, and a variable tree
            // with names taken from the engine's raw info. vtree receives both together with the
            // table.
            DisplayParameterTree parameters = new DisplayParameterTree();
            parameters.DefineVariableNames = false;
            parameters.FillInfo();
            parameters.Finalize(_engine);
            DisplayParameterTree variabletree = new DisplayParameterTree();
            variabletree.DefineVariableNames = true;
            variabletree.FillRawInfo(_engine);

            vtree.FillInfo(_table, parameters, variabletree);

            // The drawingboard must be connected before the charts are created
            if (pn == null)
                pn = GSE.DrawingBoard;

            // Popup panels are switched on only while the panel is visible; OnTabPanelEntered
            // switches them on later otherwise.
            if (Visible)
                pn.AllowPopupPanels = true;

            if (InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    foreach (OutputTab ipage in tc.TabPages)
                    {
                        ipage.UpdateFromEngine(GSE.Engine);
                    }
                });
            }
            else
            {
                // Every page is cast to OutputTab and updated from GSE.Engine.
                foreach (OutputTab ipage in tc.TabPages)
                {
                    ipage.UpdateFromEngine(GSE.Engine);
                }
            }

            // Uses the same selection promotion as OnTabPanelEntered.
            if (pn.PlantView.Selected == null && pn.PlantView.SelectedUnits.Any())
                pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();
            // Set before the tree is re-enabled, so OnTabPanelEntered can sync from now on.
            _modelLoaded = true;
            if (InvokeRequired)
                this.Invoke((MethodInvoker)delegate
                {
                    if (pn.PlantView.Selected != null)
                        vtree.OnQuickJump(pn.PlantView.Selected.Identifier.ToString());
                    vtree.Enabled = true;
                    HoverFocusHelper.RestoreFocus();
                    Refresh();
                });
            else
            {
                if (pn.PlantView.Selected != null)
                    vtree.OnQuickJump(pn.PlantView.Selected.Identifier.ToString());
                vtree.Enabled = true;
                HoverFocusHelper.RestoreFocus();
                Refresh();
            }
        }

        /// <summary>
        /// Empties and disables the tree while a build runs. _modelLoaded is left unchanged, and
        /// the call is not redirected to the UI thread.
        /// </summary>
        public void OnBuildStarted(object sender, EventArgs e)
        {
            vtree.Clear();
            vtree.Enabled = false;
        }

        /// <summary>
        /// Redirected to the UI thread like OnModelLoaded. It clears the tree and resets
        /// _modelLoaded.
        /// </summary>
        public void OnModelUnloaded(object sender, System.EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate
                {
                    OnModelUnloaded(sender, e);
                });
                return;
            }
            vtree.Clear();
            vtree.Enabled = false;
            _modelLoaded = false;
        }

        /// <summary>
        /// The board in this panel rejects every drop. Drags that start on it can only end on the
        /// tab strip or a tab.
        /// </summary>
        void pn_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        void pn_DragDrop(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public void OnModelChanged(object sender, ModelChangedArgs e)
        {

        }

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {

        }

        public void FromXML(System.Xml.XmlNode node)
        {

        }

        /// <summary>
        /// Enter (13) commits the rename through an undoable command, but only when the text is not
        /// blank. Escape (27) discards it. Both hide the box and mark the key handled so the text
        /// box does not process it further.
        /// </summary>
        void tb_renametab_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                if (tc.SelectedTab != null && !string.IsNullOrWhiteSpace(tb_renametab.Text))
                {
                    UndoManager.Instance.Execute(
                        new CommandRenameOutputTab(Project, tc.SelectedTab as OutputTab, tc, tb_renametab.Text));
                }
                e.Handled = true;
                tb_renametab.Visible = false;
                Refresh();
            }
            else if (e.KeyChar == (char)27)
            {
                tb_renametab.Visible = false;
                e.Handled = true;
                Refresh();
            }
        }

        /// <summary>
        /// Losing focus discards the edit; only Enter renames.
        /// </summary>
        void tb_renametab_Leave(object sender, EventArgs e)
        {
            tb_renametab.Visible = false;
        }

        /// <summary>
        /// A left double click on a non-frozen tab selects it and opens the same inline rename as
        /// the menu item.
        /// </summary>
        void tc_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int ix = tc.GetTabIndex(e.Location.X);
                if (ix != -1 && ix >= tc.FrozenTabs)
                {
                    tc.SelectTab(ix, false);
                    RenameOutputTab(sender, e);
                }
            }
        }

        /// <summary>
        /// Also wired to DragOver. Only variable lists and board objects are accepted, always as
        /// Move.
        /// </summary>
        void tc_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)) ||
                e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// A drop on the tab strip creates a new table through the undoable add command. The drop
        /// is handed to that tab only after the tab has been added.
        /// </summary>
        void tc_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)) ||
                e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                var comp = new TableTab();
                UndoManager.Instance.Execute(new CommandAddOutputTab(Project, comp, tc));
                comp.ExecuteDrop(e);
            }
        }

        /// <summary>
        /// Saves both split fractions into the project; Init and Monitor_VisibleChanged read them
        /// back.
        /// </summary>
        void fp_SplitterMoved(object sender, EventArgs e)
        {
            _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
            _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // Tab button height is 16 scaled by the DPI factor, replacing the 20 set in
            // InitializeComponent. For example, a scale of 1.5 gives 24.
            tc.ButtonHeight = (int)(DPI.DPIScale * 16);

            vtree.DPIChanged(sender, e);
            _idw.DPIChanged(sender, e);
            tlp_buttons.UpdateLayout();
        }

        /// <summary>
        /// Every resize of the button pane redoes its row layout and writes a debug log entry.
        /// </summary>
        void tlp_buttons_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: output setup tlp_buttons");
            tlp_buttons.UpdateLayout();
        }

        void tc_TabSelected(object sender, int e)
        {
            // Any tab change hides an open rename box. It also stores the index in
            // GSE.OutputTabIndex, which SetCharts uses to restore the selection.
            tb_renametab.Visible = false;
            GSE.OutputTabIndex = tc.SelectedIndex;
        }

        private void mi_onpipes_Click(object sender, EventArgs e)
        {
            // Toggles which table is shown on pipe labels. A non-table selection, or the table
            // already shown, yields null, which is passed to CommandSelectOnPipes; any other table
            // is passed as itself.
            var tab = tc.SelectedTab is TableTab ? tc.SelectedTab as TableTab : null;

            tab = GSE.DrawingBoard.VariablesOnPipeLabels == tab ? null : tab;

            UndoManager.Instance.Execute(new CommandSelectOnPipes(GSE.Project, tab));

            // Board popups are refreshed so they show the new pipe-label choice.
            foreach (var popup in GSE.DrawingBoard.Popups)
            {
                popup.UpdateFromEngine();
            }

            Refresh();
        }
    }
}
