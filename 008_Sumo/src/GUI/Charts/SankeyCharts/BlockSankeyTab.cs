/*
 * Draws a Sankey chart in which process units are grouped into movable blocks, and the flows of
 * chosen variables along the pipes between blocks appear as stacked bands. CalculateConnections
 * maps each pipe to a SankeyConnection between the blocks that own its two units, and the shared
 * Nothing block stands in for units outside every block. SetVariable then fills each connection's
 * per-variable values from the engine, UpdateTotals sums them, and DrawChart scales every band
 * against the largest block total. Mouse, keyboard, menu and drag-and-drop handlers edit Blocks
 * and SymbolsToShow, most of them through the UndoManager, whose events repaint the tab.
 * RegisterListeners has to run before values arrive, because it rebuilds the connections that
 * SetVariable and DrawChart walk.
 */
using SumoGUITools.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlriBex;
using SumoGUITools;
using SumoGUITools.Controls;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using System.Xml;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Charts.Styles;
using Sumo.Support.Undomanager;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Charts.SankeyCharts
{
    /// <summary>
    /// As an IVariablesListener the tab is told by the engine when to update. It keeps its own
    /// blocks, variables and per-connection values, and it rebuilds all drawing geometry on every
    /// paint.
    /// </summary>
    internal class BlockSankeyTab : OutputTab, IVariablesListener
    {
        /// <summary>
        /// Lets MsMove_None move the open tooltip instead of opening a second one, and hide it only
        /// once when the cursor leaves every block.
        /// </summary>
        private bool _showingTooltip = false;

        /// <summary>
        /// RegisterListeners clears and refills this pool, and IsRegistered reports its state.
        /// </summary>
        private ListenersPool _listeners = new ListenersPool();

        /// <summary>
        /// Context menu for a block, shown when the right button is released over the selected
        /// block; the remove item's submenu is rebuilt each time with one entry per unit ID.
        /// </summary>
        private ContextMenuStrip cm = new ContextMenuStrip();
        private ToolStripMenuItem mi_rename = new ToolStripMenuItem("rename block");
        private ToolStripMenuItem mi_mirror = new ToolStripMenuItem("mirror block");
        private ToolStripMenuItem mi_delete = new ToolStripMenuItem("delete block");
        private ToolStripMenuItem mi_removeItem = new ToolStripMenuItem("remove item");


        /// <summary>
        /// Context menu for a legend entry, shown when a right-button release lands on a variable's
        /// legend position.
        /// </summary>
        private ContextMenuStrip cm_var = new ContextMenuStrip();
        private ToolStripMenuItem mi_color = new ToolStripMenuItem("select color");
        private ToolStripMenuItem mi_deleteVariable = new ToolStripMenuItem("remove variable");
        /// <summary>
        /// Inline name editor placed over a block title. Enter commits the text through the undo
        /// manager; losing focus, or a mouse press on the tab, only hides it and discards the text.
        /// </summary>
        private TextBox tb_rename;
        /// <summary>
        /// MouseUp sets this when a click was used by a menu or a legend checkbox, so the
        /// double-click that may follow does not also create or rename a block.
        /// </summary>
        private bool _noDoubleClick = false;

        /// <summary>
        /// Target of the variable menu and of the color dialog; set by a right-click or
        /// double-click on a legend entry.
        /// </summary>
        private SankeyVariable _selectedVariable = null;
        /// <summary>
        /// Block under the last mouse press, F2 or rename; the drag and every block menu item act
        /// on it, and it is null when the press hit empty space.
        /// </summary>
        private SankeyBlock _selectedBlock = null;

        /// <summary>
        /// Block position taken at mouse-down. MouseUp compares it with the current position to
        /// decide whether a move happened, and hands it to the move command as the previous value.
        /// </summary>
        private PointF _dragStart = new PointF();

        /// <summary>
        /// Selects which MouseMove branch runs: tooltip updates while None, live block moves while
        /// Dragging.
        /// </summary>
        private State _state = State.None;

        /// <summary>
        /// Used only for the percentage figures in the tooltip text.
        /// </summary>
        private Sumo.Support.Conversion.DecimalFormatter _percent_formatter = new Sumo.Support.Conversion.DecimalFormatter(1);

        public override Image ITCPage_Icon { get { return Support.DataManipulation.ImageCache.BlockSankey; } }

        /// <summary>
        /// DrawChart runs all of its drawing inside this lock.
        /// </summary>
        public AlriBex.Support.Lock DrawLock = new AlriBex.Support.Lock();
        /// <summary>
        /// Order matters: blocks are painted in list order and hit-tested in reverse, so a later
        /// block wins where blocks overlap.
        /// </summary>
        public List<SankeyBlock> Blocks = new List<SankeyBlock>();
        /// <summary>
        /// Sentinel block for every unit that belongs to no block; GetBlock returns it for unknown
        /// IDs, and it is never part of Blocks.
        /// </summary>
        public SankeyBlock Nothing = new SankeyBlock();
        /// <summary>
        /// Index i here matches index i of every connection's Values and of each block's
        /// TotalInputs and TotalOutputs; the legend wraps this same list instance.
        /// </summary>
        public List<SankeyVariable> SymbolsToShow = new List<SankeyVariable>();
        public SimpleDataStyleMgr Styler = new SimpleDataStyleMgr();

        /// <summary>
        /// DrawAllowedNow sets this and PleaseRefresh clears it, so StopUpdate repaints at most
        /// once per permission.
        /// </summary>
        public bool Redraw = true;

        public override bool IsRegistered { get { return _listeners.IsRegistered; } }

        public Legend<SankeyVariable> Legend;


        /// <summary>
        /// Wires the paint, mouse and key handlers, builds both context menus and subscribes to the
        /// undo manager, so that any executed, undone or redone command repaints the tab.
        /// </summary>
        public BlockSankeyTab() : base("blocksankeytab")
        {
            // The legend reads SymbolsToShow directly, so adding or removing variables needs no
            // separate legend update.
            Legend = new Legend<SankeyVariable>(new ListInterface<ILegendRow, SankeyVariable>(this.SymbolsToShow));
            this.DoubleBuffered = true;
            this.Text = LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_BLOCKSANKEY_TITLE");

            this.Paint += new PaintEventHandler(BlockSankeyTab_Paint);
            this.Resize += new EventHandler(BlockSankeyTab_Resize);
            // Load reuses the resize handler, which is empty.
            this.Load += new EventHandler(BlockSankeyTab_Resize);
            this.MouseMove += new MouseEventHandler(BlockSankeyTab_MouseMove);
            this.MouseDoubleClick += new MouseEventHandler(BlockSankeyTab_MouseDoubleClick);
            this.MouseDown += new MouseEventHandler(BlockSankeyTab_MouseDown);
            this.MouseUp += new MouseEventHandler(BlockSankeyTab_MouseUp);
            this.KeyUp += new KeyEventHandler(BlockSankeyTab_KeyUp);

            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(BlockSankeyTab_CurrentUnitSystemChanged);

            tb_rename = new TextBox();
            tb_rename.Visible = false;
            tb_rename.KeyPress += new KeyPressEventHandler(Tb_rename_KeyPress);
            this.Controls.Add(tb_rename);

            cm.Items.Add(mi_rename);
            cm.Items.Add(mi_mirror);
            cm.Items.Add(mi_delete);
            cm.Items.Add(mi_removeItem);

            mi_rename.Click += new EventHandler(Mi_rename_Click);
            mi_delete.Click += new EventHandler(Mi_delete_Click);
            tb_rename.LostFocus += new EventHandler(Tb_rename_LostFocus);

            cm_var.Items.Add(mi_color);
            cm_var.Items.Add(mi_deleteVariable);

            mi_color.Click += new EventHandler(mi_color_Click);
            mi_deleteVariable.Click += new EventHandler(mi_deleteVariable_Click);
            mi_mirror.Click += new EventHandler(mi_mirror_Click);
            HoverFocusHelper.RegisterControl(this);
            HoverFocusHelper.RegisterBreaker(tb_rename);

            LanguageSupport.Instance().AddControl(this.mi_delete, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_DELETE");
            LanguageSupport.Instance().AddControl(this.mi_rename, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_RENAME");
            LanguageSupport.Instance().AddControl(this.mi_removeItem, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_REMOVEITEM");
            LanguageSupport.Instance().AddControl(this.mi_mirror, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_MIRROR");
            LanguageSupport.Instance().AddControl(this.mi_color, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_COLOR");
            LanguageSupport.Instance().AddControl(this.mi_deleteVariable, LanguageSupport.MenuItemText, "@TR_BLOCKSANKEY_MENU_REMOVEVARIABLE");
            // F2 is also handled in BlockSankeyTab_KeyUp, which renames the block under the
            // pointer.
            this.mi_rename.ShortcutKeys = Keys.F2;

            // All three undo events go to OnExecuted, so the chart reflects every block or
            // variable change, whichever direction it was applied in.
            UndoManager.Instance.Executed.RegisterProject(OnExecuted);
            UndoManager.Instance.Undone.RegisterProject(OnExecuted);
            UndoManager.Instance.Redone.RegisterProject(OnExecuted);
        }

        private void OnExecuted(object sender, UndoableCommandEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Picks the block again from the current cursor position, so F2 renames the block under
        /// the pointer rather than the one last clicked; nothing happens over empty space.
        /// </summary>
        private void BlockSankeyTab_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                Point mouse = this.PointToClient(Cursor.Position);
                _selectedBlock = this.GetBlockAtPoint(mouse);
                if (_selectedBlock != null)
                {
                    Mi_rename_Click(this, e);
                }
            }
        }

        /// <summary>
        /// Multiplies HMirrorState by -1, so it moves between 1 and -1 (FromXML defaults to 1).
        /// DrawChart multiplies every horizontal offset by this value, which swaps the sides where
        /// inputs enter and outputs leave. The flipped value and the current one are passed to the
        /// command.
        /// </summary>
        private void mi_mirror_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new ValueChangeCommand<SankeyBlock, float>( _selectedBlock,
                                                                                    (SankeyBlock c, float v) => { c.HMirrorState = v; },
                                                                                    _selectedBlock.HMirrorState * -1f,
                                                                                    _selectedBlock.HMirrorState,
                                                                                    "@TR_SANKEYBLOCK_COMMAND_MIRROR",
                                                                                    this));
        }

        /// <summary>
        /// Removes every entry equal to the selected variable. SymbolsToShow then no longer matches
        /// the length of the connection arrays, and the next DrawChart reallocates them and fetches
        /// the values again.
        /// </summary>
        private void mi_deleteVariable_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(ListModifierCommand<SankeyVariable>.Remove(SymbolsToShow, 
                                                                                    (SankeyVariable s) => s == _selectedVariable, 
                                                                                    null, 
                                                                                    null, 
                                                                                    "@TR_SANKEYBLOCK_COMMAND_DELETEVARIABLE", 
                                                                                    this));
        }

        /// <summary>
        /// The language is set before the dialog is created, then the chosen color is applied as an
        /// undoable change only when the dialog returns OK.
        /// </summary>
        private void mi_color_Click(object sender, EventArgs e)
        {
            Language.SetLanguage(LanguageSupport.Instance().CurrentLanguage);
            SumoGUITools.Controls.ColorDialog cd = new SumoGUITools.Controls.ColorDialog();
            cd.SelectedColor = _selectedVariable.Color;
            if (cd.ShowDialog() == DialogResult.OK)
            {
                UndoManager.Instance.Execute(new ValueChangeCommand<SankeyVariable, Color>(_selectedVariable,
                                                                                        (SankeyVariable v, Color c) => { v.Color = c; },
                                                                                        cd.SelectedColor,
                                                                                        _selectedVariable.Color,
                                                                                        "@TR_SANKEYBLOCK_COMMAND_CHANGECOLOR",
                                                                                        this));
            }
        }

        /// <summary>
        /// Clears the selection and the drag state afterwards, so no handler keeps working on the
        /// removed block.
        /// </summary>
        private void Mi_delete_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(ListModifierCommand<SankeyBlock>.Remove(Blocks, (SankeyBlock b) => b == _selectedBlock, null, null, "@TR_SANKEYBLOCK_COMMAND_DELETEBLOCK", this));
            _selectedBlock = null;
            _state = State.None;
        }

        /// <summary>
        /// Hides the editor without committing; only Enter in Tb_rename_KeyPress stores a new name.
        /// </summary>
        private void Tb_rename_LostFocus(object sender, EventArgs e)
        {
            tb_rename.Visible = false;
        }

        private void Mi_rename_Click(object sender, EventArgs e)
        {
            StartRenameBlock(_selectedBlock);
        }

        /// <summary>
        /// Ends a drag and handles releases over menus and the legend. A release that opens a menu
        /// or toggles a checkbox returns early, leaving _noDoubleClick true.
        /// </summary>
        private void BlockSankeyTab_MouseUp(object sender, MouseEventArgs e)
        {
            // Records a move only when a drag is in progress and the block really moved.
            // MsMove_Dragging has already set RelPos, so the command gets the new position and
            // _dragStart as the previous one.
            if (_selectedBlock != null && _state == State.Dragging && _dragStart != _selectedBlock.RelPos)
            {
                UndoManager.Instance.Execute(new ValueChangeCommand<SankeyBlock, PointF>(_selectedBlock,
                                                                                        (SankeyBlock c, PointF v) => { c.RelPos = v; },
                                                                                        _selectedBlock.RelPos,
                                                                                        _dragStart,
                                                                                        "@TR_BLOCKSANKEY_COMMAND_MOVE_BLOCK",
                                                                                        this));
            }
            // Set before the branches that may return early; only a release that reaches the end
            // of the method clears it again.
            _noDoubleClick = true;
            _state = State.None;
            if (e.Button == MouseButtons.Right)
            {
                // Legend entries are checked before blocks, so a right-click on the legend opens
                // the variable menu even if a block lies underneath.
                foreach (SankeyVariable v in this.SymbolsToShow)
                {
                    if (v.LegendPosition.Contains(e.Location))
                    {
                        _selectedVariable = v;
                        this.cm_var.Show(this, e.Location);
                        return;
                    }
                }
                if (_selectedBlock != null)
                {
                    // Each submenu entry carries its unit ID in Tag, which Mi_Click reads back;
                    // the visible text comes from the working table's unit with that ID.
                    this.mi_removeItem.DropDownItems.Clear();
                    foreach (int i in _selectedBlock.UnitIDs)
                    {
                        ToolStripMenuItem mi = new ToolStripMenuItem(GSE.WorkingTable.Units[i].VisibleName);
                        mi.Tag = i;
                        mi.Click += new EventHandler(Mi_Click);
                        this.mi_removeItem.DropDownItems.Add(mi);
                    }
                    this.cm.Show(this, e.Location);
                    return;
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // A left release on a legend checkbox flips visibility directly, not through the
                // undo manager. Hidden variables drop out of the totals and of the tooltip.
                foreach (SankeyVariable v in this.SymbolsToShow)
                {
                    if (v.LegendCheckbox.Contains(e.Location))
                    {
                        v.Visible = !v.Visible;
                        this.Refresh();
                        return;
                    }
                }
            }
            _noDoubleClick = false;
        }

        /// <summary>
        /// Passed as the do and undo callback whenever a block's unit list changes, because
        /// connections depend on unit membership. It does nothing while no model is loaded.
        /// </summary>
        private void ReregisterListeners()
        {
            if (GSE.Engine.IsModelLoaded)
            {//Sort of ugly, but let's just re-register all listeners
                this.UnregisterListeners();
                this.RegisterListeners(false);
                GSE.Engine.PollListenerValues();
            }
        }

        /// <summary>
        /// Removes every occurrence of the unit ID stored in the clicked submenu entry from the
        /// selected block, then re-registers listeners through the callbacks.
        /// </summary>
        private void Mi_Click(object sender, EventArgs e)
        {
            int id = (int)((ToolStripMenuItem)sender).Tag;
            UndoManager.Instance.Execute(ListModifierCommand<int>.Remove(_selectedBlock.UnitIDs, (int b) => b == id, ReregisterListeners, ReregisterListeners, "@TR_SANKEYBLOCK_COMMAND_DELETEITEM"));
        }

        /// <summary>
        /// Hides a pending rename without committing it, selects the block under the pointer and
        /// starts a drag. The block's units also become the plant view selection, skipping negative
        /// IDs.
        /// </summary>
        private void BlockSankeyTab_MouseDown(object sender, MouseEventArgs e)
        {
            if (tb_rename.Visible)
            {
                tb_rename.Hide();
                this.Focus();
            }
            _selectedBlock = this.GetBlockAtPoint(e.Location);
            if (_selectedBlock != null)
            {
                _state = State.Dragging;
                _dragStart = _selectedBlock.RelPos;
                GSE.DrawingBoard.PlantView.ClearUnitSelection();
                foreach (int i in _selectedBlock.UnitIDs)
                {
                    if (i >= 0)
                    {
                        GSE.DrawingBoard.PlantView.AddUnitToSelection(i);
                    }
                }
                GSE.DrawingBoard.Refresh();
            }
        }

        /// <summary>
        /// Only Enter ('\r') commits; other keys go to the text box. The editor is hidden first and
        /// focus returns to the tab.
        /// </summary>
        private void Tb_rename_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                tb_rename.Hide();
                this.Focus();
                if (_selectedBlock != null)
                {
                    UndoManager.Instance.Execute(new ValueChangeCommand<SankeyBlock, string>(_selectedBlock,
                                                                                            (SankeyBlock c, string v) => { c.Name = v; },
                                                                                            tb_rename.Text,
                                                                                            _selectedBlock.Name,
                                                                                            "@TR_BLOCKSANKEY_COMMAND_RENAME_BLOCK", 
                                                                                            this));
                }
            }
        }
        /// <summary>
        /// Stores the position as a fraction of the client size, so blocks keep their layout when
        /// the tab is resized: a point (150, 100) in a 600 x 400 client becomes (0.25, 0.25). The
        /// block is appended as an undoable command and returned so the caller can rename or fill
        /// it.
        /// </summary>
        private SankeyBlock CreateBlockAt(PointF pos)
        {
            SankeyBlock newb = new SankeyBlock();
            newb.Name = "block";
            newb.RelPos = new PointF((float)pos.X / this.ClientRectangle.Width, (float)pos.Y / this.ClientRectangle.Height);

            UndoManager.Instance.Execute(ListModifierCommand<SankeyBlock>.Append(Blocks, new List<SankeyBlock> { newb }, null, null, "@TR_BLOCKSANKEY_COMMAND_ADD_BLOCK", this));
            return newb;
        }
        /// <summary>
        /// Centers a DPI-scaled box, 70 pixels wide at scale 1, on the block's x position and
        /// aligns its bottom with the bottom of the block's title. TitleRectangle comes from the
        /// last paint, so the block must have been drawn at least once.
        /// </summary>
        private void StartRenameBlock(SankeyBlock block)
        {
            _selectedBlock = block;
            tb_rename.Text = block.Name;
            tb_rename.SelectAll();
            tb_rename.Width = (int)(70f * Constants.DPI.DPIScale);
            tb_rename.Location = new Point((int)(block.RelPos.X * this.ClientRectangle.Width - tb_rename.Width * 0.5f), (int)(block.TitleRectangle.Bottom - tb_rename.Height));
            tb_rename.Visible = true;
            tb_rename.Focus();
        }
        /// <summary>
        /// A double-click on a legend entry opens the color dialog. Elsewhere it renames the block
        /// under the pointer, or creates one there first.
        /// </summary>
        private void BlockSankeyTab_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_noDoubleClick)
            {
                return;
            }
            foreach (SankeyVariable v in this.SymbolsToShow)
            {
                if (v.LegendPosition.Contains(e.Location))
                {
                    _selectedVariable = v;
                    this.mi_color_Click(sender, e);
                    return;
                }
            }



            SankeyBlock block=this.GetBlockAtPoint(e.Location);
            if (block == null)
            {
                block = this.CreateBlockAt(e.Location);
                // The repaint computes TitleRectangle for the new block, which StartRenameBlock
                // needs to place the editor.
                this.Refresh();
            }
            this.StartRenameBlock(block);
        }

        /// <summary>
        /// Walks Blocks from the end, so the block painted last (on top) is found first. It tests
        /// the body and title rectangles stored by the last DrawChart, so hits follow what is on
        /// screen rather than RelPos.
        /// </summary>
        private SankeyBlock GetBlockAtPoint(Point point)
        {
            for (int i = Blocks.Count - 1; i >= 0; i--)
            {
                SankeyBlock block = Blocks[i];
                if (block.LastDrawRectangle.Contains(point) || block.TitleRectangle.Contains(point))
                {
                    return block;
                }
            }
            return null;
        }

        public override void ApplyUserSettings()
        {
        }
        private void BlockSankeyTab_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Builds the tooltip data for a block: one entry per incoming and outgoing connection per
        /// variable, plus a balance per variable. Fractions use the block's per-variable
        /// TotalInputs for inputs, outputs and balance alike. A block without units returns empty
        /// lists.
        /// </summary>
        public SankeyBlockInfo GetBlockInfo(SankeyBlock block)
        {
            SankeyBlockInfo returns = new SankeyBlockInfo();
            if (block.UnitIDs.Count == 0)
            {
                return returns;
            }
            // bal[i] accumulates outputs minus inputs for variable i. With inputs of 10 and
            // outputs of 8 the balance is -2, shown as a fraction of -0.2.
            double[] bal = new double[this.SymbolsToShow.Count];
            for (int i = 0; i < this.SymbolsToShow.Count; i++)
            {
                bal[i] = 0;
            }

            foreach (var v in block.Input)
            {
                for (int i = 0; i < this.SymbolsToShow.Count; i++)
                {
                    // A connection's Values can be shorter than SymbolsToShow until the next
                    // UpdateTotals resizes it, so indices beyond its length are skipped.
                    if (i < v.Value.Values.Length)
                    {
                        returns.Input.Add(new SankeyBlockInfoEntry(v.Key.Name,
                                                             this.SymbolsToShow[i].Symbol,
                                                             this.SymbolsToShow[i].FormattedName,
                                                             this.SymbolsToShow[i].UnitConversion.ConvertFromNative(v.Value.Values[i]),
                                                             this.SymbolsToShow[i].UnitConversion.CurrentUnit,
                                                             (v.Value.Values[i] / block.TotalInputs[i])));
                        bal[i] -= v.Value.Values[i];
                    }
                }

            }

            foreach (var v in block.Output)
            {
                for (int i = 0; i < SymbolsToShow.Count; i++)
                {
                    if (i < v.Value.Values.Length)
                    {
                        returns.Output.Add(new SankeyBlockInfoEntry(v.Key.Name,
                                                             this.SymbolsToShow[i].Symbol,
                                                             this.SymbolsToShow[i].FormattedName,
                                                             this.SymbolsToShow[i].UnitConversion.ConvertFromNative(v.Value.Values[i]),
                                                             this.SymbolsToShow[i].UnitConversion.CurrentUnit,
                                                             (v.Value.Values[i] / block.TotalInputs[i])));
                        bal[i] += v.Value.Values[i];
                    }
                }
            }
            for (int i = 0; i < this.SymbolsToShow.Count; i++)
            {
                returns.Balance.Add(new SankeyBlockInfoEntry("",
                                                             this.SymbolsToShow[i].Symbol,
                                                             this.SymbolsToShow[i].FormattedName,
                                                             this.SymbolsToShow[i].UnitConversion.ConvertFromNative(bal[i]),
                                                             this.SymbolsToShow[i].UnitConversion.CurrentUnit,
                                                             (bal[i] / block.TotalInputs[i])));
            }
            return returns;
        }

        /// <summary>
        /// Returns the first variable with a matching symbol, or null. The tooltip uses it to skip
        /// entries whose variable was hidden or removed.
        /// </summary>
        SankeyVariable GetShownVariableFromSymbol(string symbol)
        {
            for (int i = 0; i < this.SymbolsToShow.Count; i++)
            {
                if (symbol == this.SymbolsToShow[i].Symbol)
                {
                    return this.SymbolsToShow[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the tooltip for the block under the cursor on every move. The text lists
        /// INPUTS, OUTPUTS and BALANCE sections, each line giving symbol, converted value, unit and
        /// percentage. An empty text hides the tooltip.
        /// </summary>
        void MsMove_None(MouseEventArgs e)
        {
            SankeyBlock block = this.GetBlockAtPoint(e.Location);
            string text = "";
            if (block != null)
            {
                SankeyBlockInfo info = this.GetBlockInfo(block);
                if (block.UnitIDs.Count == 0)
                {
                    text = "";
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    if (block.Input.Count > 0)
                    {
                        sb.Append("INPUTS\n");
                    }
                    // GetBlockInfo loops variables inside each connection, so the entries for one
                    // neighbor block come out consecutively; a "from" or "to" heading is written
                    // only when the neighbor name changes.
                    string lastFrom = "";
                    foreach (SankeyBlockInfoEntry ve in info.Input)
                    {
                        var v = GetShownVariableFromSymbol(ve.Symbol);
                        if (v != null && v.Visible)
                        {
                            if (lastFrom != ve.OtherBlock)
                            {
                                sb.Append(" from " + ve.OtherBlock + ":\n");
                                lastFrom = ve.OtherBlock;
                            }
                            // The fraction is scaled by 100 before formatting, so 0.25 is printed
                            // as 25 followed by a percent sign.
                            sb.Append("  " + ve.Symbol + " = " + v.Formatter.Format(ve.ConvertedValue) + " " + ve.Unit + " (" + _percent_formatter.Format(ve.Fraction * 100.0) + "%)\n");
                        }
                    }
                    if (block.Output.Count > 0)
                    {
                        if (block.Input.Count > 0)
                        {
                            sb.Append("\n");
                        }
                        sb.Append("OUTPUTS\n");
                    }
                    foreach (SankeyBlockInfoEntry ve in info.Output)
                    {
                        var v = GetShownVariableFromSymbol(ve.Symbol);
                        if (v != null && v.Visible)
                        {
                            if (lastFrom != ve.OtherBlock)
                            {
                                sb.Append(" to " + ve.OtherBlock + ":\n");
                                lastFrom = ve.OtherBlock;
                            }
                            sb.Append("  " + ve.Symbol + " = " + v.Formatter.Format(ve.ConvertedValue) + " " + ve.Unit + " (" + _percent_formatter.Format(ve.Fraction * 100.0) + "%)\n");
                        }
                    }
                    if (block.Input.Count > 0 || block.Output.Count > 0)
                    {
                        sb.Append("\n");
                    }
                    sb.Append("BALANCE\n");
                    foreach (SankeyBlockInfoEntry ve in info.Balance)
                    {
                        var v = GetShownVariableFromSymbol(ve.Symbol);
                        if (v != null && v.Visible)
                        {
                            sb.Append("  " + ve.Symbol + " = " + v.Formatter.Format(ve.ConvertedValue) + " " + ve.Unit + " (" + _percent_formatter.Format(ve.Fraction * 100.0) + "%)\n");
                        }
                    }
                    text = sb.ToString();
                }
            }
            // The tooltip area is a 10-pixel square centered on the cursor. An open tooltip gets
            // new text and position, while a closed one is shown and flagged.
            if (!string.IsNullOrEmpty(text))
            {
                if (_showingTooltip)
                {
                    ToolTipWindow.UpdateToolTip("", text);
                    ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }
                else
                {
                    ToolTipWindow.ShowToolTip("", text, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                    _showingTooltip = true;
                }
            }
            else
            {
                if (_showingTooltip)
                {
                    ToolTipWindow.HideToolTip();
                    _showingTooltip = false;
                }
            }
        }
        /// <summary>
        /// Moves the block live by setting RelPos directly, without an undo command. MouseUp
        /// records the whole drag afterwards as a single move.
        /// </summary>
        void MsMove_Dragging(MouseEventArgs e)
        {
            _selectedBlock.RelPos = new PointF((float)e.X / (float)this.ClientRectangle.Width, (float)e.Y / (float)this.ClientRectangle.Height);
            this.Refresh();
        }
        private void BlockSankeyTab_MouseMove(object sender, MouseEventArgs e)
        {

            switch (_state)
            {
                case State.None:
                    this.MsMove_None(e);
                    break;
                case State.Dragging:
                    this.MsMove_Dragging(e);
                    break;
            }

        }

        private void BlockSankeyTab_Resize(object sender, EventArgs e)
        {
        }
        private void BlockSankeyTab_Paint(object sender, PaintEventArgs e)
        {
            DrawChart(e.Graphics, this.ClientRectangle);
        }

        /// <summary>
        /// Lays out and paints the whole chart. Every band's thickness is sankeyWidth times its
        /// total over maxValue, so the busiest block carries bands exactly sankeyWidth thick.
        /// Blocks are sized and their connection ends placed first, then all bands are painted,
        /// then value labels are spread apart and drawn, and finally the legend.
        /// </summary>
        public void DrawChart(Graphics gr, Rectangle rect)
        {
            float width = rect.Width;
            float height = rect.Height;

            // Reference thickness in pixels (DPI-scaled) for a flow equal to maxValue; the block
            // width and stub lengths are derived from it.
            float sankeyWidth = 60.0f * Constants.DPI.DPIScale;

            float arrowLength = 0f * Constants.DPI.DPIScale;
            // Length of the short stub drawn for flows to or from units outside every block.
            float nothingLineLength = 40f * Constants.DPI.DPIScale;


            // Blocks are 0.4 x sankeyWidth wide, 24 pixels at scale 1.
            float halfblockwidth = 0.2f * sankeyWidth;



            bool dimchange = false;

            // UpdateTotals returns true when some connection's Values array had to be resized to
            // the current variable count. The dummy SetVariable call then fetches every value from
            // the engine again, and the totals are recomputed so a new variable is drawn with
            // data. Math.Max with 1e-10 keeps the divisions by maxValue finite when all totals are
            // zero.
            double maxValue = Math.Max(1e-10, UpdateTotals(ref dimchange));
            if (dimchange)
            {
                SetVariable(new ListenedVariable("dummy", null, -1), 0, 0);
                maxValue = Math.Max(1e-10, UpdateTotals(ref dimchange));
            }
            gr.SmoothingMode = SmoothingMode.AntiAlias;

            DrawLock.Protect(delegate
                                {
                                try
                                {
                                using (Pen pen = new Pen(Color.Black, 2.0f * Constants.DPI.DPIScale))
                                {
                                    pen.StartCap = pen.EndCap = LineCap.Round;
                                    // The dashed pen outlines blocks without units and is also
                                    // passed to every band's Paint call.
                                    pen.DashPattern = new float[] { 3, 3 };
                                    using (StringFormat cf = new StringFormat())
                                    {
                                        using (StringFormat nf = new StringFormat())
                                        {
                                            cf.Alignment = StringAlignment.Center;
                                            cf.LineAlignment = StringAlignment.Center;
                                            nf.Alignment = StringAlignment.Near;
                                            nf.LineAlignment = StringAlignment.Far;

                                            // Each connection is added here exactly once:
                                            // connections ending at a real block via that block's
                                            // input list, and connections ending at Nothing via
                                            // the source block's output list.
                                            List<SankeyConnection> pipes = new List<SankeyConnection>();
                                            foreach (SankeyBlock block in Blocks)
                                            {
                                                // Starts each stack at minus half its total
                                                // thickness, so the incoming and outgoing bands are
                                                // centered on the block's middle.
                                                block.PaintInOffset = -0.5f * sankeyWidth * (float)(block.TotalInput / maxValue);
                                                block.PaintOutOffset = -0.5f * sankeyWidth * (float)(block.TotalOutput / maxValue);
                                            }

                                            foreach (SankeyBlock block in Blocks)
                                            {
                                                SizeF size = gr.MeasureString(block.Name, GUIUtility.DefaultFont);
                                                // The rectangle's half-height is this fraction of
                                                // sankeyWidth, so a block carrying maxValue is
                                                // sankeyWidth tall. The 0.1 floor keeps an idle
                                                // block 0.2 x sankeyWidth tall, 12 pixels at scale
                                                // 1.
                                                float fullheight = Math.Max(0.1f, 0.5f * (float)(Math.Max(block.TotalInput, block.TotalOutput) / maxValue));
                                                block.LastDrawRectangle = new RectangleF(block.RelPos.X * width - halfblockwidth,
                                                                                         block.RelPos.Y * height - fullheight * sankeyWidth,
                                                                                         2.0f * halfblockwidth,
                                                                                         2.0f * fullheight * sankeyWidth);

                                                float pipeX = (block.RelPos.X * width);

                                                List<SankeyConnection> sortIn = block.Input.Values.ToList();
                                                // One end of every incoming connection is this
                                                // block, so sorting on the sum of both Y positions
                                                // orders bands by the source block's height; bands
                                                // from higher blocks are stacked higher.
                                                sortIn.Sort((SankeyConnection a, SankeyConnection b) => { return (a.InputBlock.RelPos.Y + a.OutputBlock.RelPos.Y).CompareTo(b.InputBlock.RelPos.Y + b.OutputBlock.RelPos.Y); });

                                                foreach (var v in sortIn)
                                                {
                                                    pipes.Add(v);

                                                    float pipeHeight = sankeyWidth * (float)(v.Total / maxValue);
                                                    // Each band center is the block middle plus the
                                                    // running offset plus half the band. With a total of
                                                    // maxValue (offset -30 at scale 1) and bands 20 and
                                                    // 40 thick, the centers lie at -20 and +10 and the
                                                    // offset ends at +30.
                                                    if (v.InputBlock == this.Nothing)
                                                    {
                                                        // A flow from outside every block gets a stub ending
                                                        // at the block's inlet edge and starting
                                                        // nothingLineLength further out. The HMirrorState
                                                        // factor puts the inlet on the left at 1 and on the
                                                        // right at -1.
                                                        v.GeneratedPipe.End = new SankeyPoint(new Vector2D(pipeX - block.HMirrorState * (halfblockwidth + arrowLength), block.LastDrawRectangle.Top + block.LastDrawRectangle.Height * 0.5f + block.PaintInOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                        v.GeneratedPipe.Start = new SankeyPoint(new Vector2D(pipeX - block.HMirrorState * (halfblockwidth + arrowLength + nothingLineLength), block.LastDrawRectangle.Top + block.LastDrawRectangle.Height*0.5f + block.PaintInOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                    }
                                                    else
                                                    {
                                                        v.GeneratedPipe.End = new SankeyPoint(new Vector2D(pipeX - block.HMirrorState * (halfblockwidth + arrowLength), block.LastDrawRectangle.Top+ block.LastDrawRectangle.Height * 0.5f + block.PaintInOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                    }
                                                    // Advances the stack so the next band starts where
                                                    // this one ends.
                                                    block.PaintInOffset += pipeHeight;
                                                }

                                                List<SankeyConnection> sortOut = block.Output.Values.ToList();
                                                sortOut.Sort((SankeyConnection a, SankeyConnection b) => { return (a.InputBlock.RelPos.Y + a.OutputBlock.RelPos.Y).CompareTo(b.InputBlock.RelPos.Y + b.OutputBlock.RelPos.Y); });

                                                foreach (var v in sortOut)
                                                {
                                                    float pipeHeight = sankeyWidth * (float)(v.Total / maxValue);
                                                    // A flow to outside every block gets an outlet stub
                                                    // of nothingLineLength. Other outgoing connections
                                                    // only get their start point here; the destination
                                                    // block sets their end, so painting waits until
                                                    // every block has been handled.
                                                    if (v.OutputBlock == this.Nothing)
                                                    {
                                                        pipes.Add(v);
                                                        v.GeneratedPipe.Start = new SankeyPoint(new Vector2D(pipeX + block.HMirrorState * halfblockwidth, block.LastDrawRectangle.Top+ block.LastDrawRectangle.Height * 0.5f + block.PaintOutOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                        v.GeneratedPipe.End = new SankeyPoint(new Vector2D(pipeX + block.HMirrorState * (halfblockwidth + nothingLineLength), block.LastDrawRectangle.Top+ block.LastDrawRectangle.Height * 0.5f + block.PaintOutOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                    }
                                                    else
                                                    {
                                                        v.GeneratedPipe.Start = new SankeyPoint(new Vector2D(pipeX + block.HMirrorState * halfblockwidth, block.LastDrawRectangle.Top+ block.LastDrawRectangle.Height * 0.5f + block.PaintOutOffset + pipeHeight * 0.5f), new Vector2D(block.HMirrorState, 0));
                                                    }
                                                    block.PaintOutOffset += pipeHeight;
                                                }


                                                // The title sits centered above the block body. Its
                                                // rectangle is kept so that hit-testing and the
                                                // rename editor can use it.
                                                block.TitleRectangle = new RectangleF(pipeX - size.Width * 0.5f, block.LastDrawRectangle.Top - size.Height, size.Width, size.Height);
                                                gr.DrawString(block.Name, GUIUtility.DefaultFont, Support.DataManipulation.SumoSettings.CommonColors.Br_Black, block.TitleRectangle.Left, block.TitleRectangle.Top);
                                                // Only blocks that contain units are filled with the
                                                // pipe color and drawn with the thicker border;
                                                // empty blocks get just the dashed outline.
                                                if (block.UnitIDs.Count > 0)
                                                {
                                                    Support.DataManipulation.SumoSettings.CommonColors.Common_Brush.Color = Support.DataManipulation.SumoSettings.SankeySettings.SankeyPipeColor;
                                                    gr.FillRectangle(Support.DataManipulation.SumoSettings.CommonColors.Common_Brush, block.LastDrawRectangle);
                                                }

                                                using (Pen thinner = new Pen(Color.Black, 1.5f * Constants.DPI.DPIScale))
                                                {
                                                    using (Pen thicker = new Pen(Support.DataManipulation.SumoSettings.SankeySettings.SankeyPipeBorder, 2.0f * Constants.DPI.DPIScale))
                                                    {

                                                        gr.DrawRectangle(block.UnitIDs.Count == 0 ? pen : thicker,
                                                                      block.LastDrawRectangle.X, block.LastDrawRectangle.Y, block.LastDrawRectangle.Width, block.LastDrawRectangle.Height);
                                                        if (block.UnitIDs.Count > 0)
                                                        {
                                                            // Two lines from the top and bottom corners on the
                                                            // inlet side to the middle of the outlet side form
                                                            // an arrow shape pointing the flow direction, which
                                                            // follows the mirror state.
                                                            gr.DrawLine(thinner, pipeX - halfblockwidth * block.HMirrorState, block.LastDrawRectangle.Top, pipeX + halfblockwidth * block.HMirrorState, block.RelPos.Y * height);
                                                            gr.DrawLine(thinner, pipeX - halfblockwidth * block.HMirrorState, block.LastDrawRectangle.Bottom, pipeX + halfblockwidth * block.HMirrorState, block.RelPos.Y * height);
                                                        }
                                                    }
                                                }


                                            }

                                            List<float> values;
                                            List<string> labels;

                                            // Label positions and texts are grouped by source
                                            // block (its ToString() value), one inner list per
                                            // drawn connection, so labels of bands leaving the
                                            // same block can be spread apart together.
                                            Dictionary<string, List<List<float>>> lastVals = new Dictionary<string, List<List<float>>>();
                                            Dictionary<string, List<List<string>>> lastLabs = new Dictionary<string, List<List<string>>>();

                                            using (GPWrapper gp = new GPWrapper())
                                            {
                                                for (int i = 0; i < pipes.Count; i++)
                                                {
                                                    // Every band is painted before any label, so no band
                                                    // is drawn over a label.
                                                    pipes[i].GeneratedPipe.SetData(sankeyWidth * (float)(pipes[i].Total / maxValue), pipes[i].Values, this.SymbolsToShow);
                                                    pipes[i].GeneratedPipe.SetPoints(pipes[i].InputBlock.LastDrawRectangle.Top + 0.5f * pipes[i].InputBlock.LastDrawRectangle.Height,
                                                                                     pipes[i].OutputBlock.LastDrawRectangle.Top + 0.5f * pipes[i].OutputBlock.LastDrawRectangle.Height);
                                                    pipes[i].GeneratedPipe.Paint(gr, gp, this.SymbolsToShow, pen, 0);

                                                    values = new List<float>();
                                                    labels = new List<string>();

                                                    // Connections whose values are all zero get no
                                                    // labels. The drawing loop below uses the same test,
                                                    // which keeps both loops' per-key lists in step.
                                                    if (!AreAllZero(pipes[i].Values))
                                                    {
                                                        pipes[i].GeneratedPipe.CollectLabelData((int ix) =>
                                                                                                            this.SymbolsToShow[ix].Formatter.Format(this.SymbolsToShow[ix].UnitConversion.ConvertFromNative(pipes[i].Values[ix])), values, labels);
                                                        string key = pipes[i].InputBlock.ToString();
                                                        List<List<string>> list_labs;
                                                        if (!lastLabs.TryGetValue(key, out list_labs))
                                                        {
                                                            list_labs = new List<List<string>>();
                                                            lastLabs[key] = list_labs;
                                                        }
                                                        list_labs.Add(labels);

                                                        List<List<float>> list_vals;
                                                        if (!lastVals.TryGetValue(key, out list_vals))
                                                        {
                                                            list_vals = new List<List<float>>();
                                                            lastVals[key] = list_vals;
                                                        }
                                                        list_vals.Add(values);
                                                    }
                                                }
                                                // Labels are separated by the font's line height,
                                                // first within each band, then band against band.
                                                float labheight = this.Font.GetHeight(gr);
                                                foreach (string key in lastVals.Keys)
                                                {
                                                    List<List<float>> pipeVals = lastVals[key];
                                                    foreach(List<float> pipeVal in pipeVals)
                                                    {
                                                        PushApart(pipeVal, labheight);
                                                    }

                                                    // The middle label of each band stands for the band.
                                                    // pts2 keeps the original positions, so the shift
                                                    // produced by PushApart can be applied to every
                                                    // label of that band. The spacing is the label count
                                                    // of the group's first band times the line height.
                                                    List<float> pts1 = pipeVals.Select((pipe) => pipe[pipe.Count/2]).ToList();
                                                    List<float> pts2 = new List<float>(pts1);
                                                    PushApart(pts1, pipeVals[0].Count * labheight);

                                                    for (int loop1 = 0;loop1<pipeVals.Count;loop1++)
                                                    {
                                                        // Example: middle labels at 100 and 105 with three
                                                        // labels each and a line height of 12 give a spacing
                                                        // of 36. PushApart moves them to 84.5 and 120.5, so
                                                        // each band's labels shift by -15.5 and +15.5.
                                                        float offs = pts1[loop1] - pts2[loop1];
                                                        for (int loop2 = 0; loop2 < pipeVals[loop1].Count; loop2++)
                                                        {
                                                            pipeVals[loop1][loop2] += offs;
                                                        }
                                                    }
                                                }

                                                // Counts per source block how many label groups have
                                                // been drawn. Pipes are visited in the same order
                                                // and with the same zero test as when the lists were
                                                // filled, so the counter indexes the matching group.
                                                Dictionary<string, int> cur = new Dictionary<string, int>();
                                                for (int i = 0; i < pipes.Count; i++)
                                                {
                                                    if (!AreAllZero(pipes[i].Values))
                                                    {
                                                        // Labels are anchored at the band's start x, which
                                                        // lies on the source side.
                                                        float pipex = pipes[i].GeneratedPipe.Start.Pos.X;
                                                        string key = pipes[i].InputBlock.ToString();
                                                        int current;
                                                        cur.TryGetValue(key, out current);

                                                        pipes[i].GeneratedPipe.DrawLabelData(gr, this.Font, lastVals[key][current], lastLabs[key][current], pipex, pipes[i].InputBlock.HMirrorState, this.SymbolsToShow);
                                                        cur[key] = current + 1;
                                                    }
                                                }
                                            }
                                            // The legend is painted at the top right corner of the
                                            // drawing rectangle, over the chart.
                                            this.Legend.PaintFromRight(gr, rect.Right, 0, true);
                                        }
                                    }
                                }

                                    }
                                catch (Exception ex)
                                {
                                    // Any exception during layout or painting is logged, and the
                                    // paint ends without rethrowing.
                                    GSE.Logger.LogException(ex);
                                }
});
        }
        /// <summary>
        /// Returns true for an empty array as well, so a connection without values gets no labels.
        /// </summary>
        bool AreAllZero(double[] list)
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] != 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Nudges neighboring values apart until every adjacent pair is at least d apart, in at
        /// most 500 passes. A pair that is too close moves half the shortfall each way and keeps
        /// its order: [0, 4] with d = 10 becomes [-3, 7]. Only adjacent entries are compared; the
        /// list is never sorted.
        /// </summary>
        void PushApart(List<float> list, float d)
        {

            for (int i2 = 0; i2 < 500; i2++)
            {
                bool isok = true;
                for (int i = 0; i < list.Count - 1; i++)
                {

                    float diff = list[i + 1] - list[i];
                    float absdiff = Math.Abs(diff);
                    if (absdiff < d)
                    {
                        float sign = (diff >= 0 ? 1.0f : -1.0f);

                        float offs = (d - absdiff) / 2;

                        list[i] -= sign * offs;
                        list[i + 1] += sign * offs;
                        isok = false;
                    }
                }
                // A pass with no adjustment means every pair is far enough apart, so the loop
                // stops early.
                if (isok)
                {
                    break;
                }
            }
        }
        public override void SimulationReset()
        {
        }

        /// <summary>
        /// Copies the variables as new SankeyVariable objects, with their own unit conversion and
        /// visibility, and clones each block. The clone's connections are rebuilt only when its
        /// listeners are registered.
        /// </summary>
        public override object Clone()
        {
            BlockSankeyTab xx = new BlockSankeyTab();
            foreach (SankeyVariable sv in this.SymbolsToShow)
            {
                SankeyVariable v = new SankeyVariable(sv.Symbol, sv.Color, sv.UnitConversion.Clone(), sv.FormattedName, sv.Formatter.Decimals);
                v.Visible = sv.Visible;
                xx.SymbolsToShow.Add(v);
            }
            foreach (SankeyBlock v in this.Blocks)
            {
                xx.Blocks.Add(v.Clone());
            }

            return xx;
        }

        /// <summary>
        /// Drawing-board drops are refused if any process unit has a negative identifier and
        /// accepted only when they carry at least one unit or connector. Variable drops are always
        /// accepted.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                DropDrawingboardObjectArgs x = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                foreach (var v in x.ProcUnits)
                {
                    if (v.Identifier < 0)
                    {
                        return false;
                    }
                }
                if (x.Connectors.Count + x.ProcUnits.Count > 0)
                {
                    return true;
                }
            }
            else if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Everything inside the UndoGroupContext scope is executed as part of one group, which for
        /// a unit drop covers both the block created there and the units added to it.
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e)
        {
            Point location = this.PointToClient(new Point(e.X, e.Y));
            SankeyBlock block = this.GetBlockAtPoint(location);
            bool makenew = false;
            using (UndoGroupContext undoGroup = new UndoGroupContext())
            {
                if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
                {
                    if (block == null)
                    {
                        block = this.CreateBlockAt(location);
                        makenew = true;
                    }
                    DropDrawingboardObjectArgs x = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                    List<int> ids = new List<int>(x.ProcUnits.Count);
                    foreach (var v in x.ProcUnits)
                    {
                        // A block created by this drop takes the visible name of the first dropped
                        // unit; an existing block keeps its name.
                        if (makenew)
                        {
                            block.Name = v.VisibleName;
                            makenew = false;
                        }
                        ids.Add(v.Identifier);
                    }
                    // Connectors in the drop are ignored here; only process unit identifiers are
                    // appended. Listeners are re-registered so the new units' pipes become
                    // connections.
                    UndoManager.Instance.Execute(ListModifierCommand<int>.Append(block.UnitIDs, ids, ReregisterListeners, ReregisterListeners, "@TR_BLOCKSANKEY_COMMAND_ADD_UNITS", this));
                }
                else if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
                {
                    VariableItemsArgs x = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                    if (x.Variables.Count > 0)
                    {
                        List<SankeyVariable> vars = new List<SankeyVariable>(x.Variables.Count);
                        foreach (var v in x.Variables)
                        {
                            string osz = v.Symbol;
                            // Variables whose symbol is already shown are skipped. New ones get
                            // the next style color at alpha 200 and a conversion from the
                            // variable's code unit to the system default unit.
                            if (DConv.FindInList<SankeyVariable>(SymbolsToShow, (SankeyVariable z) => z.Symbol == osz) == null)
                            {
                                vars.Add(new SankeyVariable(v.Symbol, Color.FromArgb(200, this.Styler.GetNextStyle()),
                                                                     UnitConverter.MasterInstance.GetConversion(v.ReferredVariable.InCodeUnit, "!!SystemDefault!!"),
                                                                     v.FormattedName,
                                                                     v.PreferredDecimals));
                            }
                        }
                        UndoManager.Instance.Execute(ListModifierCommand<SankeyVariable>.Append(SymbolsToShow, vars, null, null, "@TR_SANKEYBLOCK_COMMAND_ADDVARIABLE", this));
                    }
                }
            }
        }
        /// <summary>
        /// Adds to the existing Blocks and SymbolsToShow without clearing them. Missing block
        /// attributes default to the chart center (0.5, 0.5) and mirror state 1, and negative unit
        /// IDs are dropped.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);

            foreach (XmlNode xn in node.ChildNodes)
            {
                if (xn.Name == "block")
                {
                    SankeyBlock sb = new SankeyBlock();
                    this.Blocks.Add(sb);
                    sb.Name = ProjectXmlHelper.ReadParamString(xn, "name", "block");
                    sb.RelPos = new PointF((float)ProjectXmlHelper.ReadParamDouble(xn, "relposx", 0.5),
                                          (float)ProjectXmlHelper.ReadParamDouble(xn, "relposy", 0.5));
                    sb.HMirrorState = (float)ProjectXmlHelper.ReadParamDouble(xn, "mirror", 1);
                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        if (xn2.Name == "unit")
                        {
                            int i = ProjectXmlHelper.ReadParamInt(xn2, "id", -1);
                            if (i >= 0)
                            {
                                sb.UnitIDs.Add(i);
                            }
                        }
                    }
                }
                else if (xn.Name == "variable")
                {
                    SankeyVariable v = new SankeyVariable(ProjectXmlHelper.ReadParamString(xn, "symbol", ""),
                                                          ProjectXmlHelper.ReadParamColor(xn, "color", Color.Black),
                                                          UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(xn, "incodeunit", ""), ProjectXmlHelper.ReadParamString(xn, "currentunit", "!!SystemDefault!!")),
                                                          ProjectXmlHelper.ReadParamString(xn, "name", ""),
                                                          ProjectXmlHelper.ReadParamInt(xn, "decimals", 3));
                    v.Visible = ProjectXmlHelper.ReadParamBool(xn, "visible", true);
                    // A variable is kept only when its unit conversion could be built and both
                    // symbol and name are non-empty, so entries saved with unknown units are
                    // silently dropped.
                    if (v.UnitConversion != null && !string.IsNullOrEmpty(v.Symbol) && !string.IsNullOrEmpty(v.FormattedName))
                    {
                        this.SymbolsToShow.Add(v);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the tab element with its name, color and identifier, then one block element per
        /// block with a unit child per ID, then one variable element per shown variable. FromXML
        /// reads back the same attribute names.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            ProjectXmlHelper.StartXmlTag(sbuilder, "blocksankeytab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", ITCPage_Color.ColorToHex4());
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", this.UniqueIdentifier.ToString());
            sbuilder.Append(">\n");

            foreach (SankeyBlock sk in Blocks)
            {
                ProjectXmlHelper.StartXmlTag(sbuilder, "block");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", sk.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "relposx", AlriBex.Support.SumoConverter.ToString((double)sk.RelPos.X));
                ProjectXmlHelper.AddXmlParam(sbuilder, "relposy", AlriBex.Support.SumoConverter.ToString((double)sk.RelPos.Y));
                ProjectXmlHelper.AddXmlParam(sbuilder, "mirror", AlriBex.Support.SumoConverter.ToString((double)sk.HMirrorState));
                sbuilder.Append(">\n");

                foreach (int id in sk.UnitIDs)
                {
                    ProjectXmlHelper.StartXmlTag(sbuilder, "unit");
                    ProjectXmlHelper.AddXmlParam(sbuilder, "id", id.ToString());
                    sbuilder.Append("/>\n");
                }
                ProjectXmlHelper.CloseXmlTag(sbuilder, "block");
            }
            
            foreach (SankeyVariable ssn in SymbolsToShow)
            {
                ProjectXmlHelper.StartXmlTag(sbuilder, "variable");
                ProjectXmlHelper.AddXmlParam(sbuilder, "symbol", ssn.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", ssn.FormattedName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "visible", ssn.Visible.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "incodeunit", ssn.UnitConversion.InCodeUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "currentunit", ssn.UnitConversion.CurrentUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "color", ssn.Color.ColorToHex4());
                sbuilder.Append("/>\n");
            }


            ProjectXmlHelper.CloseXmlTag(sbuilder, "blocksankeytab");
            
        }

        /// <summary>
        /// Any unit ID not owned by a block maps to Nothing, so all units outside every block act
        /// as one shared endpoint.
        /// </summary>
        internal SankeyBlock GetBlock(int id, Dictionary<int, SankeyBlock> blocks)
        {
            SankeyBlock result;
            if (blocks.TryGetValue(id, out result))
            {
                return result;
            }
            else
            {
                return Nothing;
            }
        }

        /// <summary>
        /// Resizes arrays to the current variable count, zeroes the per-variable totals and
        /// recomputes each outgoing connection's Total from visible variables only: Values [5, 3]
        /// with the second variable hidden give a Total of 5. Returns true when an array was
        /// resized, meaning its values must be fetched again.
        /// </summary>
        public bool UpdateTotalsInBlock(SankeyBlock b)
        {
            bool didchange = false;
            b.TotalInput = 0;
            b.TotalOutput = 0;

            
            if (b.TotalInputs.Length != SymbolsToShow.Count)
            {
                b.TotalInputs = new double[SymbolsToShow.Count];
                b.TotalOutputs = new double[SymbolsToShow.Count];
            }
            for (int l = 0; l < SymbolsToShow.Count; l++)
            {
                b.TotalInputs[l] = 0.0;
                b.TotalOutputs[l] = 0.0;
            }

            // Every connection between real blocks is also the destination block's input entry, so
            // updating every block's outputs covers all of them except inputs from Nothing, which
            // are handled below.
            foreach (KeyValuePair<SankeyBlock, SankeyConnection> kvp2 in b.Output)
            {
                SankeyConnection pipe = kvp2.Value;
                pipe.Total = 0.0;
                if (pipe.Values.Length != SymbolsToShow.Count)
                {
                    pipe.Values = new double[SymbolsToShow.Count];
                    for (int l = 0; l < pipe.Values.Length; l++)
                    {
                        pipe.Values[l] = 0.0;
                    }
                    didchange = true;
                }
                for (int l = 0; l < SymbolsToShow.Count; l++)
                {
                    if (SymbolsToShow[l].Visible)
                    {
                        pipe.Total += pipe.Values[l];
                    }
                }
            }


            // Nothing is not part of Blocks, so its connection into this block is updated here.
            if (b.Input.ContainsKey(Nothing))
            {
                SankeyConnection pipe = b.Input[Nothing];
                pipe.Total = 0.0;
                if (pipe.Values.Length != SymbolsToShow.Count)
                {
                    pipe.Values = new double[SymbolsToShow.Count];
                    for (int l = 0; l < pipe.Values.Length; l++)
                    {
                        pipe.Values[l] = 0.0;
                    }
                    didchange = true;
                }
                for (int l = 0; l < SymbolsToShow.Count; l++)
                {
                    if (SymbolsToShow[l].Visible)
                    {
                        pipe.Total += pipe.Values[l];
                    }
                }
            }
            return didchange;
        }

        /// <summary>
        /// The first loop must finish before the second, because a block's inputs are other blocks'
        /// outputs and their totals must be fresh. The second loop sums visible per-variable values
        /// and connection totals for each block and returns the largest input or output total
        /// found.
        /// </summary>
        public double UpdateTotals(ref bool dimchange)
        {
            dimchange = false;

            double max = 0.0;

            foreach (SankeyBlock b in this.Blocks)
            {
                dimchange = dimchange | UpdateTotalsInBlock(b);
            }
            foreach (SankeyBlock b in this.Blocks)
            {

                b.TotalInput = 0;
                b.TotalOutput = 0;
                foreach (var v in b.Input)
                {
                    for (int l = 0; l < SymbolsToShow.Count; l++)
                    {
                        if (SymbolsToShow[l].Visible)
                        {
                            b.TotalInputs[l] += v.Value.Values[l];
                        }
                    }
                    b.TotalInput += v.Value.Total;
                }
                max = Math.Max(max, b.TotalInput);
                foreach (var v in b.Output)
                {
                    for (int l = 0; l < SymbolsToShow.Count; l++)
                    {
                        if (SymbolsToShow[l].Visible)
                        {
                            b.TotalOutputs[l] += v.Value.Values[l];
                        }
                    }
                    b.TotalOutput += v.Value.Total;
                }
                max = Math.Max(max, b.TotalOutput);
            }
            return max;
        }
        /// <summary>
        /// Zeroes each outgoing connection, then adds the engine's current value of each variable
        /// for each pipe in the connection. Hidden variables are fetched as well; UpdateTotals
        /// leaves them out later.
        /// </summary>
        public void UpdateDataInBlock(SankeyBlock b)
        {
            foreach (KeyValuePair<SankeyBlock, SankeyConnection> kvp in b.Output)
            {
                if (kvp.Value.Values.Length != SymbolsToShow.Count)
                {
                    kvp.Value.Values = new double[SymbolsToShow.Count];
                }
                for (int l = 0; l < kvp.Value.Values.Length; l++)
                {
                    kvp.Value.Values[l] = 0;
                }
                foreach (Pipe p in kvp.Value.Pipes)
                {
                    for (int l = 0; l < SymbolsToShow.Count; l++)
                    {
                        kvp.Value.Values[l] += GSE.Engine.GetCurrentValue(HumanToAsciiConversion.SumoName(p, SymbolsToShow[l].Symbol));
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds every connection from the working table's pipes. Each unit is mapped to its
        /// block, or to Nothing; if a unit is listed in several blocks, the last block wins. Pipes
        /// whose two ends fall in the same block are skipped. One SankeyConnection object is shared
        /// as the source block's Output entry and the destination block's Input entry.
        /// </summary>
        public void CalculateConnections()
        {
            Dictionary<int, SankeyBlock> blocksFromId = new Dictionary<int, SankeyBlock>();
            Nothing.Input.Clear();
            Nothing.Output.Clear();
            foreach (var v in Blocks)
            {
                v.Output.Clear();
                v.Input.Clear();
                foreach (int id in v.UnitIDs)
                {
                    blocksFromId[id] = v;
                }
            }
            foreach (KeyValuePair<int, Pipe> kvp in GSE.WorkingTable.Pipes)
            {
                SankeyBlock outblock = GetBlock(kvp.Value.Output.Owner.Identifier, blocksFromId);
                SankeyBlock inblock = GetBlock(kvp.Value.Input.Owner.Identifier, blocksFromId);
                if (outblock != inblock)
                {
                    if (!outblock.Output.ContainsKey(inblock))
                    {
                        inblock.Input[outblock] = outblock.Output[inblock] = new SankeyConnection(outblock, inblock);
                    }
                    outblock.Output[inblock].Pipes.Add(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Only the time variable is listened to; on each update SetVariable pulls all values
        /// itself. The dummy load afterwards fills the connections and repaints straight away.
        /// </summary>
        public override void RegisterListeners(bool simStart)
        {
            _listeners.Clear();
            CalculateConnections();
            _listeners.AddListener("Sumo__Time", this);
            _listeners.RegisterListeners(simStart);
            LoadSystemStateValue(new ListenedVariable("dummy", null, -1), 0);
        }
        public override void Reset()
        {
        }
        public override void StartUpdate()
        {
        }
        /// <summary>
        /// Repaints only when drawing was allowed since the last repaint and the tab is visible.
        /// </summary>
        public override void StopUpdate()
        {
            if (this.Redraw && this.Visible)
            {
                PleaseRefresh();
            }
        }
        public void PleaseRefresh()
        {
            this.Refresh();
            this.Redraw = false;
        }
        public override void UnregisterListeners()
        {
            _listeners.UnregisterListeners();
        }
        public override void UpdateFromEngine(ProtoEngine engine)
        {
        }

        #region IVariablesListener
        /// <summary>
        /// Recomputes all data, then repaints on the UI thread via Invoke. Any exception from the
        /// Invoke is ignored.
        /// </summary>
        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {
            SetVariable(lv, value, 0);
            try
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => { this.Refresh(); }));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Ignores its arguments: any notification refreshes every connection, including those from
        /// Nothing.
        /// </summary>
        public void SetVariable(ListenedVariable lv, double time, double value)
        {
            UpdateDataInBlock(Nothing);
            foreach (SankeyBlock b in Blocks)
            {
                UpdateDataInBlock(b);
            }
        }
        public void SetVariable(ListenedVariable lv, double time, string value)
        {
        }
        #endregion
        #region ITabPage stuff that doesn't mean anything
        public void DrawAllowedNow(bool final)
        {
            this.Redraw = true;
        }
        #endregion
        #region IVariablesListener stuff that doesn't mean anything
        /// <summary>
        /// With dropData, zeroes the block totals and the Total of every outgoing connection,
        /// including Nothing's. Per-variable values stay until the next update overwrites them.
        /// </summary>
        public void Empty(bool dropData)
        {
            if (dropData)
            {
                foreach (SankeyBlock b in Blocks)
                {
                    b.TotalOutput = 0;
                    b.TotalInput = 0;
                    foreach (var v in b.Output)
                    {
                        v.Value.Total = 0;
                    }
                }
                foreach (var v in Nothing.Output)
                {
                    v.Value.Total = 0;
                }
            }
        }
        public bool GetAlways()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// None shows block tooltips on mouse move; Dragging moves _selectedBlock with the pointer
        /// until MouseUp.
        /// </summary>
        private enum State
        {
            None,
            Dragging
        }
    }
}
