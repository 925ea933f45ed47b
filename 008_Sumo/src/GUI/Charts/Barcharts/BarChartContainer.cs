/*
 * Hosts a bar chart in which each column stands for a unit, connector or array element and each
 * row for a variable symbol, so every cell holds one value. Columns and rows are added through the
 * Add methods, saved by ObjectXML and rebuilt by FromXML. RegisterListeners binds each column and
 * row pair to an engine variable so the cells receive values. Mouse handlers drive a small state
 * machine in _state: a left press on a cell selects its column, moving the mouse drags it, and
 * releasing issues an undoable reorder command. Right clicks open a context menu whose items act
 * on the selected row or column, and undo events, unit system changes and engine state loads all
 * trigger a repaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Barcharts.Commands;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts.Styles;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using AlriBex.Support;
using SumoGUITools;
using SumoGUITools.Controls;

namespace Sumo.GUI.Charts.Barcharts
{
    internal partial class BarChartContainer : UserControl, IVariablesListenersContainer
    {
        /// <summary>
        /// One pen shared by every instance; Paint widens it to draw the drag markers and sets the
        /// width back to 1 when it is done.
        /// </summary>
        private static readonly Pen _pn = new Pen(Color.Black);

        /// <summary>
        /// Set by SelectCell or by a hit on a legend entry; the context menu, color dialog and drag
        /// code read it afterwards.
        /// </summary>
        private HistoRow _selectedRow = null;
        private HistoColumn _selectedColumn = null;
        ContextMenuStrip cm_barchart;
        private ToolStripMenuItem mi_delrow;
        private ToolStripMenuItem mi_delcol;
        private ToolStripMenuItem mi_colorrow;
        SumoGUITools.Controls.ColorDialog cd_row;
        private ToolStripMenuItem mi_jumptounit;

        /// <summary>
        /// Drag state: None shows tooltips on mouse move, ColumnSelected is set by a left press on
        /// a cell, and ColumnDrag is set once the mouse moves after that press.
        /// </summary>
        private BarChartState_e _state = BarChartState_e.None;
        /// <summary>
        /// Offset from the mouse X to the left edge of the dragged column at the moment of the
        /// press, so the outline keeps the same grip point while it follows the mouse.
        /// </summary>
        private float _dragStart;
        private float _dragX;
        /// <summary>
        /// X of the column edge where a drop would insert the column, or -1 when the mouse is right
        /// of every column and no marker is drawn.
        /// </summary>
        private float _dragMid = -1;

        public Histogram Chart { get; set; }
        /// <summary>
        /// Marks that one pending refresh is owed; PleaseRefresh consumes it.
        /// </summary>
        public bool Redraw { get; set; }

        /// <summary>
        /// Wraps every change to Chart.Columns and Chart.Rows; the calls nest, since addCell runs
        /// AddColumn and CreateRow inside its own Protect.
        /// </summary>
        public Lock _modifyLock = new Lock();
        private SimpleDataStyleMgr _styler = new SimpleDataStyleMgr();
        /// <summary>
        /// Holds the listeners that RegisterListeners builds, one per column and row pair.
        /// </summary>
        private IVariablesListenersCollection _listeners = new ListenersPool();
        public bool IsRegistered
        {
            get { return _listeners.IsRegistered; }
        }

        /// <summary>
        /// Subscribes to engine state loads, undo manager events and unit system changes. Dispose
        /// removes all five subscriptions, because those shared event sources would otherwise keep
        /// calling into a disposed control.
        /// </summary>
        public BarChartContainer()
        {
            InitializeComponent();
            VisibleChanged += TableContainer_VisibleChanged;
            GSE.Engine.SystemStateLoaded.RegisterProject(Engine_SystemStateLoaded);
            DoubleBuffered = true;
            Chart = new Histogram();
            Chart.AutoScale = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            Redraw = true;

            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(MasterInstance_CurrentUnitSystemChanged);
        }

        /// <summary>
        /// A unit system change can arrive on a thread other than the UI thread, so the call
        /// re-enters itself through Invoke before touching the chart.
        /// </summary>
        private void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { MasterInstance_CurrentUnitSystemChanged(sender, e); }));
                return;
            }

            Chart.Fast = false;
            Refresh();
        }

        /// <summary>
        /// Runs after any command is executed, undone or redone, but repaints only for the command
        /// types that change this chart's columns or colors. Like the unit handler, it moves itself
        /// onto the UI thread first.
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { Instance_Executed(sender, e); }));
                return;
            }

            if (e.Command is CommandAddBarChartUnits || e.Command is CommandRemoveBarChartColumn ||
                e.Command is CommandChangeColorBCRow)
            {
                Chart.Fast = false;
                this.Refresh();
            }
        }

        private void TableContainer_VisibleChanged(object sender, EventArgs e)
        {
            Redraw = true;
            PleaseRefresh();
        }

        /// <summary>
        /// Repaints only when Redraw is set and then clears it, so calling this again does nothing
        /// until VisibleChanged sets the flag again.
        /// </summary>
        public void PleaseRefresh()
        {
            if (Redraw)
            {
                Refresh();
                Redraw = false;
            }
        }

        /// <summary>
        /// Paints the chart at the origin, then the horizontal axis name in the top left corner
        /// (only when a current meta exists and there is more than one run), then the legend
        /// anchored at the right edge. During a column drag it also draws two lines marking the
        /// dragged column's outline and a double line at the drop position.
        /// </summary>
        private void BarChartContainer_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            Chart.Paint(g, 0, 0);

            if (
                GSE.Engine.CurrentMeta != null &&
                GSE.Simulate.Runs.Count > 1
                )
            {
                g.DrawString(GSE.Engine.CurrentMeta.HorizontalName,
                    Font,
                    SumoSettings.CommonColors.Br_Black,
                    5, 0);
            }
            Chart.Legend.PaintFromRight(g, Width, 0, true);

            if (_state == BarChartState_e.ColumnDrag && _selectedColumn != null)
            {
                _pn.Width = 3;
                _pn.Color = Color.Black;
                // Left outline edge: _dragX + _dragStart equals the mouse X plus the grip offset,
                // so it is the column's old startX shifted by how far the mouse has moved. The
                // next line adds the column's width to get the right edge.
                g.DrawLine(_pn, _dragX + _dragStart, 0, _dragX + _dragStart, Height);
                g.DrawLine(_pn, _dragX + _dragStart + _selectedColumn.endX - _selectedColumn.startX, 0, _dragX + _dragStart + _selectedColumn.endX - _selectedColumn.startX, Height);
                if(_dragMid >= 0)
                {
                    g.DrawLine(_pn, _dragMid - 3, 0, _dragMid - 3, Height);
                    g.DrawLine(_pn, _dragMid + 3, 0, _dragMid + 3, Height);
                }
                _pn.Width = 1;
            }
        }

        /// <summary>
        /// Gives the chart the control's height and a width 100 pixels smaller than the control;
        /// the legend is painted separately from the control's full right edge. Any exception is
        /// logged and reported in a message box rather than thrown.
        /// </summary>
        private void BarChartContainer_Resize(object sender, EventArgs e)
        {
            try
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: barchart");

                if (Chart != null)
                {
                    Chart.Width = Width - 100;
                    Chart.Height = Height;
                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Asks the chart for a tooltip text at the mouse point. A non-empty text moves an open
        /// tooltip or opens a new one over a 10 by 10 pixel box around the cursor, and an empty
        /// text closes any open tooltip.
        /// </summary>
        private void MsMove_None(MouseEventArgs e)
        {
            string tip = Chart.Pointing(e.X, e.Y);

            if (!string.IsNullOrEmpty(tip))
            {
                if (ToolTipWindow.IsVisible)
                {
                    ToolTipWindow.UpdateToolTip("", tip);
                    ToolTipWindow.UpdateToolTipPosition(
                        e.X - 5,
                        e.Y - 5,
                        e.X + 5,
                        e.Y + 5,
                        e.X, e.Y);
                }
                else
                {
                    ToolTipWindow.ShowToolTip("",
                        tip,
                        e.X - 5,
                        e.Y - 5,
                        e.X + 5, e.Y + 5,
                        e.X, e.Y
                        );
                }
            }
            else if (ToolTipWindow.IsVisible)
            {
                ToolTipWindow.HideToolTip();
            }
        }

        /// <summary>
        /// Switches to ColumnDrag on the first move after a press. It finds the first column whose
        /// right edge lies right of the mouse and picks that column's nearer edge as the drop
        /// marker. For example, with a column from 100 to 160 and the mouse at 140, the end is 20
        /// away and the start 40, so the marker goes at 160.
        /// </summary>
        private void MsMove_ColumnDrag(MouseEventArgs e)
        {
            _state = BarChartState_e.ColumnDrag;
            _dragX = e.X;
            _dragMid = -1;
            foreach(var column in Chart.Columns)
            {
                if(column.endX > e.X)
                {
                    
                    if(column.endX - e.X < e.X - column.startX)
                    {
                        _dragMid = column.endX;
                    }
                    else
                    {
                        _dragMid = column.startX;
                    }
                    break;
                }
            }
            Refresh();
        }

        /// <summary>
        /// The None state shows tooltips; both drag states hand off to the drag handler, which is
        /// how a press followed by a move turns into a drag.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            switch (_state)
            {
                case BarChartState_e.None:
                    MsMove_None(e);
                    break;

                case BarChartState_e.ColumnSelected:
                    MsMove_ColumnDrag(e);
                    break;

                case BarChartState_e.ColumnDrag:
                    MsMove_ColumnDrag(e);
                    break;
            }
        }

        /// <summary>
        /// Only x decides the hit; y plays no part in the test. It looks for the first visible
        /// column whose open interval (startX, endX) contains x, then for the first visible row
        /// whose area in that column spans x. It returns true with _selectedRow left null when x is
        /// inside a column but between row bars, and false with both fields null when no column
        /// contains x.
        /// </summary>
        private bool SelectCell(Single x, Single y)
        {
            _selectedColumn = null;
            _selectedRow = null;
            foreach (HistoColumn column in Chart.Columns)
            {
                if (column.Visible && x > column.startX && x < column.endX)
                {
                    //cell is in this column
                    foreach(HistoRow row in Chart.Rows)
                    {
                        if (row.Visible && column.Areas[row].Left < x && column.Areas[row].Right > x)
                        {
                            //cell is in this column and row
                            _selectedColumn = column;
                            _selectedRow = row;
                            return true;
                        }
                    }
                    _selectedRow = null;
                    _selectedColumn = column;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A right click on a cell shows the column items and, if a row bar was hit, the row items;
        /// a right click outside the cells shows only the row items for a legend entry under the
        /// cursor. A left click toggles the legend's open state or, on a legend checkbox, that
        /// row's visibility.
        /// </summary>
        private void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (SelectCell(e.X, e.Y))
                {
                    mi_delcol.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETECOLUMN", _selectedColumn.Name);
                    mi_delcol.Visible = true;
                    mi_jumptounit.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_JUMPTOUNIT");
                    mi_jumptounit.Visible = true;
                    
                    if(_selectedRow != null)
                    {
                        mi_delrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETEROW", _selectedRow.FormattedName);
                        mi_colorrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_COLORROW", _selectedRow.FormattedName);
                        mi_delrow.Visible = true;
                        mi_colorrow.Visible = true;
                    }
                    else
                    {
                        mi_delrow.Visible = false;
                        mi_colorrow.Visible = false;
                    }

                    // The menu opens at the screen cursor position, since e.Location is in control
                    // coordinates.
                    cm_barchart.Show(Cursor.Position);
                }
                else
                {
                    // No cell was hit, so SelectCell has already cleared both selections; only a
                    // legend entry can set a row here, and _selectedColumn stays null.
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.LegendPosition.Contains(e.Location))
                        {
                            _selectedRow = row;
                            mi_delrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETEROW", _selectedRow.FormattedName);

                            mi_colorrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_COLORROW", _selectedRow.FormattedName);
                            mi_delrow.Visible = true;
                            mi_delcol.Visible = false;
                            mi_jumptounit.Visible = false;
                            mi_colorrow.Visible = true;

                            cm_barchart.Show(Cursor.Position);
                            break;
                        }
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (Chart.Legend.OpenClose.Contains(e.X, e.Y))
                {
                    Chart.Legend.Open = !Chart.Legend.Open;
                    Refresh();
                }
                else
                {
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.LegendCheckbox.Contains(e.Location))
                        {
                            row.Visible = !row.Visible;
                            cb_CheckedChanged(row);
                            // Stops after the first checkbox hit, so one click toggles at most one
                            // row.
                            return;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// A double click on a legend entry toggles visibility when it lands on the checkbox and
        /// otherwise opens the color dialog for that row, reusing the menu handler through
        /// _selectedRow.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            foreach (HistoRow row in Chart.Rows)
            {
                if (row.LegendPosition.Contains(e.X, e.Y))
                {
                    if (row.LegendCheckbox.Contains(e.X, e.Y))
                    {
                        row.Visible = !row.Visible;
                        cb_CheckedChanged(row);
                        return;
                    }
                    else
                    {
                        _selectedRow = row;
                        mi_colorrow_Click(sender, e);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single selected row in a list for the undoable remove command; the command,
        /// not this method, changes the chart.
        /// </summary>
        private void mi_delrow_Click(object sender, EventArgs e)
        {
            var rows = new List<HistoRow>();
            rows.Add(_selectedRow);
            UndoManager.Instance.Execute(new CommandRemoveBarChartRow(GSE.Project, this, rows));
        }

        private void mi_delcol_Click(object sender, EventArgs e)
        {
            var columns = new List<HistoColumn>();
            columns.Add(_selectedColumn);
            UndoManager.Instance.Execute(new CommandRemoveBarChartColumn(GSE.Project, this, columns));
        }

        /// <summary>
        /// Reports an info message when the selected column has no variable or that variable has no
        /// owning unit. Otherwise it makes that unit the only selection in the plant view, raises
        /// the selection change and scrolls the drawing board to it.
        /// </summary>
        private void mi_jumptounit_Click(object sender, EventArgs e)
        {
            if (_selectedColumn == null || _selectedColumn.Reference == null || _selectedColumn.Reference.OwnerUnit == null)
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_BARCHART_NOUNITASSOCIATEDWITHCOLUMN"), LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                GSE.DrawingBoard.PlantView.Selected = _selectedColumn.Reference.OwnerUnit;
                GSE.DrawingBoard.PlantView.ClearUnitSelection();
                GSE.DrawingBoard.PlantView.AddUnitToSelection(GSE.DrawingBoard.PlantView.Selected);
                GSE.DrawingBoard.PlantView.Ev_SelectionChanged(false);
                GSE.DrawingBoard.JumpToUnit(GSE.DrawingBoard.PlantView.Selected);
            }
        }

        public object Clone()
        {
            return null;
        }
        /// <summary>
        /// Called after a row's visibility flips. With autoscale on, MinY is set to positive
        /// infinity and MaxY to negative infinity, so the first real value compared against them
        /// replaces both bounds.
        /// </summary>
        private void cb_CheckedChanged(CustomCharts.HistoRow cb)
        {
            Chart.Fast = false;
            if (Chart.AutoScale)
            {
                Chart.MinY = double.PositiveInfinity;
                Chart.MaxY = double.NegativeInfinity;
            }
            Refresh();
        }
        /// <summary>
        /// Matches by the unit's name against column names, so a unit counts as present only when a
        /// column carries exactly that name.
        /// </summary>
        public bool ContainsUnit(ProcUnit unit)
        {
            return ContainsColumn(unit.Name);
        }
        public bool ContainsColumn(string name)
        {
            foreach (var c in Chart.Columns)
            {
                if (c.Name == name)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// When the variable refers to a whole real array (ArrayIndex below 0), it creates one item
        /// per element with its own ArrayIndex, so each element gets a separate column. The row is
        /// looked up by symbol, so all elements share one row; for an array of size 3 that makes
        /// three columns and a single row.
        /// </summary>
        public void AddParameter(VariableItem v)
        {
            _modifyLock.Protect(() =>
            {
                var path = v.FullName.Substring(0, v.FullName.Length - v.Symbol.Length);

                if (v.ReferredVariable != null &&
                    v.ReferredVariable.Type == CType_e.REALARRAY &&
                    v.ArrayIndex < 0)
                {
                    for (int i = 0; i < v.ReferredVariable.GetCurrentSize(); i++)
                    {
                        var _var = VariableItem.Create(GSE.Engine, GSE.WorkingTable, v.FullName, v.PreferredDecimals,
                            v.Context);
                        _var.ArrayIndex = i;
                        string columnName = _var.ComputeColumnName();
                        addCell(columnName, _var, _var.Symbol);
                    }
                }
                else
                {
                    string columnName = v.ComputeColumnName();
                    addCell(columnName, v, v.Symbol);
                }
            });
        }

        /// <summary>
        /// Builds a placeholder variable in the namespace of the unit or connector, so that
        /// _var.NameSpace can serve as a prefix for the row symbols. When the engine is initialized
        /// it checks each row's symbol in that namespace: arrays raise arraySize to their largest
        /// length, and scalars set hasScalar. It returns true if at least one column was added.
        /// </summary>
        public bool AddUnit(ProcUnit unit, Connector con)
        {
            bool ok = false;
            _modifyLock.Protect(() =>
                {
                    VariableItem _var = null;

                    // With no connector, the name comes from the unit; with no unit, the
                    // connector's owner becomes the unit; with both, the connector is also passed
                    // to Create.
                    if (con == null)
                        _var = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(unit) + "__dummyvariable", 0);
                    else if (unit == null)
                    {
                        unit = con.Owner;
                        _var = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__dummy", 0);
                    }
                    else
                        _var = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__dummy", 0, con);

                    int arraySize = 0;
                    bool hasScalar = false;

                    if (GSE.Engine.Initialized)
                    {
                        foreach (HistoRow row in Chart.Rows)
                        {
                            if (row.Reference != null)
                            {
                                var fullName = _var.NameSpace + row.Reference.Symbol;

                                if (GSE.Engine.Variables.ContainsKey(fullName))
                                {
                                    var var = GSE.Engine.Variables[fullName];
                                    if (var.Type == CType_e.REALARRAY)
                                    {
                                        var indexCount = var.GetCurrentSize();

                                        if (indexCount > arraySize)
                                            arraySize = indexCount;
                                    }
                                    else
                                        hasScalar = true;
                                }
                            }
                        }
                    }

                    // A plain column is added when any row is scalar or when no array was found.
                    // Then one indexed column is added per array element; a scalar row plus an
                    // array row of length 4 gives one plain column and four indexed ones.
                    if (hasScalar || arraySize == 0)
                        ok |= AddColumn(_var.ComputeColumnName(), _var) != null;

                    for (int i = 0; i < arraySize; i++)
                    {
                        var _vari = VariableItem.Create(GSE.Engine, GSE.WorkingTable, _var.FullName,
                            _var.PreferredDecimals);
                        _vari.ArrayIndex = i;
                        ok |= AddColumn(_vari.ComputeColumnName(), _vari) != null;
                    }
                });

            return ok;
        }

        /// <summary>
        /// Unlike the overload below, this one checks no name and sets no cells.
        /// </summary>
        public void AddColumn(HistoColumn column)
        {
            _modifyLock.Protect(() => { Chart.Columns.Add(column); });
        }

        /// <summary>
        /// Returns null when a column with the same name already exists, and in that case the chart
        /// is left unchanged. A new column gets a 0.0 cell in every existing row, which keeps the
        /// row-by-column grid complete.
        /// </summary>
        public HistoColumn AddColumn(string columnName, VariableItem reference)
        {
            HistoColumn result = null;

            _modifyLock.Protect(() =>
                {
                    var modifiedName = columnName;
                    if (!ContainsColumn(modifiedName))
                    {
                        HistoColumn cl = new HistoColumn();
                        cl.Name = modifiedName;
                        cl.Reference = reference;
                        Chart.Columns.Add(cl);

                        foreach (HistoRow row in Chart.Rows)
                        {
                            row.Cells[cl] = 0.0;
                        }

                        result = cl;
                    }
                });

            return result;
        }

        /// <summary>
        /// Compares against each row's variable symbol; rows without a variable never match.
        /// </summary>
        public bool ContainsRow(string symbol)
        {
           foreach (HistoRow row in Chart.Rows)
           {
               if (row.Reference != null)
               {
                   if (row.Reference.Symbol == symbol)
                   {
                       return true;
                   }
               }
           }
           return false;
        }

        /// <summary>
        /// Inserts at the given position instead of appending, and like AddColumn(HistoColumn) it
        /// sets no cells.
        /// </summary>
        public void AddRow(HistoRow row, int id)
        {
            _modifyLock.Protect(() => { Chart.Rows.Insert(id, row); });
        }

        /// <summary>
        /// Appends the row, gives it the next color from the styler, and sets a 0.0 cell for every
        /// existing column, which mirrors AddColumn so that each cell exists whichever side was
        /// added first.
        /// </summary>
        private HistoRow CreateRow(VariableItem var, UnitConverter.Conversion uc)
        {
            HistoRow row = new HistoRow(uc);

            _modifyLock.Protect(() =>
                {
                    row.Name = var.FullName;
                    row.UnifiedName = var.Symbol;
                    row.Reference = var;
                    Chart.Rows.Add(row);
                    row.Color = _styler.GetNextStyle();

                    foreach (HistoColumn c in Chart.Columns)
                    {
                        row.Cells[c] = 0.0;
                    }
                });

            return row;
        }

        /// <summary>
        /// The column step has no effect when the name already exists. A row is created only when
        /// no row has that symbol; its unit conversion comes from the in-code unit of the engine
        /// variable at the reference's full name, which must therefore exist.
        /// </summary>
        private void addCell(string columnName, VariableItem reference, string rowName)
        {
            _modifyLock.Protect(() =>
                {
                    AddColumn(columnName, reference);

                    if (!ContainsRow(rowName))
                    {
                        var uc = UnitConverter.MasterInstance.GetConversion(
                            GSE.Engine.Core.Variables[reference.FullName].InCodeUnit);
                        CreateRow(reference, uc);
                    }

                    Refresh();
                });
        }

        /// <summary>
        /// For each column with a variable and each row, the key is the column's namespace plus the
        /// row's symbol, kept only if the engine knows it. Array columns append the index, so a
        /// full name X with index 2 becomes "X(2)". Rows whose unit is "?" take their conversion
        /// from the indexed key's variable when the engine knows that key too.
        /// </summary>
        public void RegisterListeners(bool simStart)
        {
            _listeners.Clear();

            foreach (HistoColumn c in Chart.Columns)
            {
                if (c.Reference == null)
                    continue;

                string start = c.Reference.NameSpace;

                foreach (HistoRow r in Chart.Rows)
                {
                    string key = start + r.UnifiedName;

                    if (!GSE.Engine.Core.Variables.ContainsKey(key))
                        continue;

                    if (c.Reference == null)
                        continue;

                    key = GSE.Engine.Core.Variables[key].FullName;
                    if (c.Reference.ArrayIndex >= 0)
                        key = key + "(" + c.Reference.ArrayIndex + ")";

                    if(r.UnitConversion.InCodeUnit == "?" || r.UnitConversion.CurrentUnit == "?")
                    {
                        if (GSE.Engine.Core.Variables.ContainsKey(key))
                        {
                            r.UnitConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(GSE.Engine.Core.Variables[key].InCodeUnit);
                        }
                    }

                    _listeners.AddListener(key, new BarChartVariableListener(r, c, this));
                }
            }

            // The listeners are only collected above; subscribing happens here, all at once, with
            // the simulation start flag passed on.
            _listeners.RegisterListeners(simStart);
        }

        public void UnregisterListeners()
        {
            _listeners.UnregisterListeners();
        }

        /// <summary>
        /// Writes the columns in order with their index, variable path (or "(null)"), array index
        /// and visibility, and then the rows. A column with a variable is self-closing, since its
        /// values come from listeners. A column without one stores one data element per row holding
        /// the cell value under the row's symbol, because nothing else could rebuild that value.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            ProjectXmlHelper.StartXmlTag(sbuilder, "barchart");
            sbuilder.Append(">\n");

            int idx = 0;
            foreach (HistoColumn column in Chart.Columns)
            {
                sbuilder.Append(tab + "  <column");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", column.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "index", idx.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "path",column.Reference == null ? "(null)" : column.Reference.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", column.Reference == null ? "-1" : column.Reference.ArrayIndex.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "visible", column.Visible.ToString());
                if (column.Reference != null)
                {
                    sbuilder.Append("/>\n");
                }
                else
                {
                    sbuilder.Append(">\n");
                    foreach (HistoRow row in Chart.Rows)
                    {
                        sbuilder.Append(tab + "    ");
                        ProjectXmlHelper.StartXmlTag(sbuilder, "data");
                        ProjectXmlHelper.AddXmlParam(sbuilder, "row", row.Reference == null ? "(null)" : row.Reference.Symbol);
                        ProjectXmlHelper.AddXmlParam(sbuilder, "value", AlriBex.Support.SumoConverter.ToString(row.Cells[column]));
                        sbuilder.Append("/>\n");
                    }
                    ProjectXmlHelper.CloseXmlTag(sbuilder, "column");
                }

                ++idx;
            }
            foreach (HistoRow row in Chart.Rows)
            {
                sbuilder.Append(tab + "  <row");

                ProjectXmlHelper.AddXmlParam(sbuilder, "name", row.FormattedName);

                // Assumes every row has a variable, unlike the column loop above, which checks for
                // null.
                ProjectXmlHelper.AddXmlParam(sbuilder, "symbol", row.Reference.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "path",row.Reference.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "unit", row.UnitConversion.InCodeUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "color22",DConv.ColorToHex4(row.Color));
                ProjectXmlHelper.AddXmlParam(sbuilder, "visible",row.Visible.ToString());

                sbuilder.Append("/>\n");
            }

            sbuilder.Append(tab + "</barchart>\n");
        }

        /// <summary>
        /// Reads in two passes. The first pass creates the columns and rows; the second writes the
        /// stored cell values. That order is needed because ObjectXML writes columns before rows,
        /// so a column's data names rows that do not exist yet during the first pass. Child nodes
        /// without a name attribute are skipped.
        /// </summary>
        public void FromXML(XmlNode node)
        {
            _modifyLock.Protect(() =>
                {
                    var colNodes = new Dictionary<HistoColumn, XmlNode>();
                    var rows = new Dictionary<string, HistoRow>();

                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        if (subNode.Attributes["name"] == null)
                            continue;

                        switch (subNode.Name)
                        {
                            case "column":
                                {
                                    if (subNode.Attributes["name"] == null || subNode.Attributes["path"] == null || subNode.Attributes["arrayindex"] == null)
                                        continue;
                                    {
                                        var columnName = ProjectXmlHelper.ReadParamString(subNode, "name", string.Empty);
                                        var path = ProjectXmlHelper.ReadParamString(subNode, "path", string.Empty);

                                        var arrayIndex = ProjectXmlHelper.ReadParamInt(subNode, "arrayindex", 0);

                                        VariableItem var = null;

                                        // The paths "(none)" and "(null)" both mean no variable,
                                        // so the column is created without a reference and its
                                        // values come from its data children. A path the engine
                                        // cannot resolve produces a project warning, and the
                                        // column is dropped.
                                        if (path != "(none)" && path != "(null)")
                                        {
                                            var = VariableItem.Create(null, GSE.WorkingTable, path, 0);
                                            if (var.Type == VariableType.Undefined)
                                            {
                                                GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_BARCHARTCOLUMNMISSING",
                                                    node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, subNode.Attributes["name"].Value),
                                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_BARCHARTCOLUMNMISSING_SUGGESTION"));

                                                continue;
                                            }
                                        }

                                        if (var != null)
                                            var.ArrayIndex = arrayIndex;

                                        // A null result means the name already exists; that column
                                        // is reported as a duplicate, and its data is not read.
                                        var column = AddColumn(columnName, var);
                                        if (column != null)
                                        {
                                            colNodes[column] = subNode;
                                            column.Visible = ProjectXmlHelper.ReadParamBool(subNode, "visible", true);
                                        }
                                        else
                                        {
                                            GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                LanguageSupport.Instance().Translate("@PROJECTISSUES_BARCHARTCOLUMNDUPLICATE",
                                                    node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, subNode.Attributes["name"].Value),
                                                LanguageSupport.Instance().Translate("@PROJECTISSUES_BARCHARTCOLUMNDUPLICATE_SUGGESTION"));

                                            continue;
                                        }
                                    }
                                }
                                break;

                            case "row":
                                {
                                    // The dictionary key is "sumosymbol" when present and
                                    // otherwise "symbol"; the data elements' row attribute must
                                    // match this key. The row's variable is always rebuilt from a
                                    // fixed prefix plus the symbol, not from the stored path.
                                    var symbol = ProjectXmlHelper.ReadParamString(subNode, "symbol", "");
                                    var sumoSymbol = ProjectXmlHelper.ReadParamString(subNode, "sumosymbol", symbol);
                                    var fullname = "Sumo__Plant__" + symbol;
                                    var var = VariableItem.Create(null, GSE.WorkingTable, fullname, 0);

                                    var uc = UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(subNode, "unit", "?"));

                                    var row = CreateRow(var, uc);
                                    row.Visible = ProjectXmlHelper.ReadParamBool(subNode, "visible", true);
                                    rows[sumoSymbol] = row;

                                    row.Color = ProjectXmlHelper.ReadParamColor(subNode, "color22", row.Color);
                                }
                                break;
                        }
                    }

                    foreach (var kv in colNodes)
                    {
                        foreach (XmlNode subNode in kv.Value.ChildNodes)
                        {
                            var rw = ProjectXmlHelper.ReadParamString(subNode, "row", "");
                            // A missing value attribute becomes NaN rather than 0.0.
                            var vl = ProjectXmlHelper.ReadParamDouble(subNode, "value", double.NaN);

                            rows[rw].Cells[kv.Key] = vl;
                        }
                    }
                });
        }

        
        /// <summary>
        /// While the chart is subscribed, an "addparameter" message rebuilds the listeners so new
        /// variables are included, and the values are then polled. When it is not subscribed, it
        /// subscribes only for one poll so the cells get current values, and then unsubscribes
        /// again.
        /// </summary>
        public void Engine_SystemStateLoaded(object sender, StringEventArgs e)
        {
            if (IsRegistered)
            {
                if(e.Message == "addparameter")
                {
                    UnregisterListeners();
                    RegisterListeners(false);
                }
                GSE.Engine.PollListenerValues();
            }
            else
            {
                RegisterListeners(false);
                GSE.Engine.PollListenerValues();
                UnregisterListeners();
            }
        }


        /// <summary>
        /// Only a left press below the x axis line that lands in a column starts a selection. It
        /// records the grip offset between the column's left edge and the mouse.
        /// </summary>
        private void BarChartContainer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Y > Chart.XAxleY && SelectCell(e.X, e.Y))
            {
                _state = BarChartState_e.ColumnSelected;
                _dragStart = _selectedColumn.startX - e.X;
                _dragX = e.X;
            }
        }

        /// <summary>
        /// Finds the target slot the same way the drop marker was chosen, along with the dragged
        /// column's current index. It stops scanning once both are known. A release right of every
        /// column leaves the target at -1, and nothing is reordered.
        /// </summary>
        private void MsUp_DragColumn(MouseEventArgs e)
        {
            _state = BarChartState_e.None;

            int i = 0;
            int targetIndex = -1;
            int currentIndex = -1;
            foreach (var column in Chart.Columns)
            {
                if (column.endX > e.X && targetIndex < 0)
                {

                    if (column.endX - e.X < e.X - column.startX)
                    {
                        targetIndex = i + 1;
                    }
                    else
                    {
                        targetIndex = i;
                    }

                    if (currentIndex >= 0)
                        break;
                }

                if (column == _selectedColumn)
                {
                    currentIndex = i;

                    if (targetIndex >= 0)
                        break;
                }
                ++i;
            }

            if(currentIndex >= 0 && targetIndex >= 0 && targetIndex != currentIndex)
            {
                // The target counts positions before the dragged column is taken out, so moving
                // right needs one less. With four columns, dragging column 1 onto the right half
                // of column 3 gives target 4, which becomes 3, the last slot.
                if (targetIndex > currentIndex)
                    --targetIndex;

                UndoManager.Instance.Execute(new CommandReorderBarchartColumns(GSE.Project, this, currentIndex, targetIndex));
            }
            Refresh();
        }

        /// <summary>
        /// Only a release during a real drag reorders; in any other state the release has no effect
        /// here.
        /// </summary>
        private void BarChartContainer_MouseUp(object sender, MouseEventArgs e)
        {
            switch (_state)
            {
                case BarChartState_e.ColumnDrag:
                    MsUp_DragColumn(e);
                    break;

                default:
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            GSE.Engine.SystemStateLoaded.Unregister(Engine_SystemStateLoaded);
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(MasterInstance_CurrentUnitSystemChanged);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the dialog library's language to the application's current language before showing
        /// the dialog, which opens on the row's current color. A cancel changes nothing, and a
        /// confirmed color is applied through an undoable command.
        /// </summary>
        private void mi_colorrow_Click(object sender, EventArgs e)
        {
            AlriBex.Language.SetLanguage(LanguageSupport.Instance().CurrentLanguage);
            cd_row.SelectedColor = _selectedRow.Color;
            if (cd_row.ShowDialog() != DialogResult.OK)
                return;

            UndoManager.Instance.Execute(new CommandChangeColorBCRow(GSE.Project, this, _selectedRow, cd_row.SelectedColor));
        }
    }
}
