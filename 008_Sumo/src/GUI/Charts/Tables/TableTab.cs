using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Sumo;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Charts.Tables.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Charts.Tables
{
    #region class TableTab
    // ** CLASS TableTab ********************************************************
    /// <summary>
    /// This class is a subclass of OutputTab, that has a TableContainer as its chart control
    /// </summary>
    internal class TableTab : OutputTab
    {
        private TableContainer _chart;

        #region public TableContainer Chart { get; }
        /// <summary>
        /// Gets the chart control
        /// </summary>
        public TableContainer Chart
        {
            get { return _chart; }
        }
        #endregion

        #region public override bool IsRegistered { get; }
        /// <summary>
        /// Is this tab registered at the engine? 
        /// Only important if you are are also registered there.
        /// </summary>
        public override bool IsRegistered
        {
            get
            {
                return _chart.IsRegistered;
            }
        } // property IsRegistered
        #endregion

        #region public override Image ITCPage_Icon { get; }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Gets an icon to display this object.
        /// </summary>
        public override Image ITCPage_Icon
        {
            get { return ImageCache.Table; }
        }
        #endregion

        #region public TableTab() : base("table")
        /// <summary>
        /// Plain and boring constructor.
        /// </summary>
        public TableTab()
            : base("table")
        {
            this.Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_TABLE_TITLE"),
                new TableContainer(this));
        }
        #endregion


        #region public override object Clone()
        /// <summary>
        /// A clone (copy) of this item. This is done in two steps: first
        /// serialize to ObjectXML, then create a new table tab and load
        /// from xml.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            //Create a dummy to copy into
            IStringBuilder sb = new StringBuilderWrap();
            // The copy is built in two steps: this tab is written to XML, then a fresh tab reads
            // that XML back.
            TableTab newtab = new TableTab();

            this.ObjectXML(sb, "");
            System.Xml.XmlDocument resuldoc = new XmlDocument();
            resuldoc.LoadXml(sb.ToString());
            // ObjectXML writes a single <tabletab> root, so the first child node of the document
            // is that element.
            newtab.FromXML(resuldoc.ChildNodes[0]);

            //make sure internal stuff has been passed on
            newtab._chart.Engine_SystemStateLoaded(this, new StringEventArgs("tabletab clone"));

            return newtab;
        }
        #endregion


        #region private void Init(string name, ...)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Default initializer, that must be called by all constructors.
        /// </summary>
        /// <param name="name">The text that appears on the tab</param>
        /// <param name="chart">The graphic output control</param>
        private void Init(string name, TableContainer chart)
        {
            //Connect the table to update when a unit is deleted
            GSE.WorkingTable.UnitBeingDeleted.RegisterProject(
                new EventHandler<ProcUnitDeletionArgs>(UnitDeleted));

            //and to make unit renames reflect on the headers
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            // Undo and redo are watched as well as execute, so a rename that is undone or redone
            // also changes the headers back or forward.
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);

            //Set some defaults.
            this.Text = name;
            _chart = chart;
            _chart.Dock = DockStyle.Fill;
            this.Controls.Add(chart);
        } // Init

        /// <summary>
        /// Updates the headers if the command was a unit rename command
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Only commands that change names matter here; every other command is ignored.
            if (e.Command is INameManipulatingCommand)
            {
                this.RenameCommandHappened(e.Command as INameManipulatingCommand);
            }
        }
        #endregion


        #region public override void UpdateFromEngine(...)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Passes the engine update on to the table.
        /// </summary>
        /// <param name="engine"></param>
        public override void UpdateFromEngine(ProtoEngine engine)
        {
            _chart.UpdateFromEngine(engine);
        }
        #endregion


        #region public override bool EnableDrop(...)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Should we allow a drop? For instance, can the parent handle this
        /// type of data? If so, return true.
        /// </summary>
        /// <returns></returns>
        public override bool EnableDrop(DragEventArgs e)
        {
            // Only variable lists and drawing board objects are accepted, and ExecuteDrop handles
            // exactly these two types.
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)) ||
                e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                return true;
            }
            return false;
        } // EnableDrop
        #endregion


        #region public override void ExecuteDrop(DragEventArgs e)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Here goes the drop-action
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs info =
                    (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                // An empty variable list is dropped without effect, so no empty command lands on
                // the undo stack.
                if (info.Variables.Count > 0)
                {
                    UndoManager.Instance.Execute(
                        new CommandAddTableParameters(this, info));
                }
            }
            else if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                DropDrawingboardObjectArgs db =
                    (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));

                //Add all available params
                UndoManager.Instance.Execute(
                    new CommandAddTableUnits(GSE.Project, this._chart, db));
            }
        }
        #endregion


        #region private void UnitDeleted()
        /// <summary>
        /// If a unit is deleted, remove the columns from the table.
        /// </summary>
        private void UnitDeleted(
            object sender,
            ProcUnitDeletionArgs e)
        {
            List<ColumnDescriptor> newcols = new List<ColumnDescriptor>();
            // The command is created before the columns change, so it can capture the old column
            // order for undo.
            ICommand cmd = new ColumnsReorderedCommand(GSE.Project, _chart);
            foreach (ColumnDescriptor col in _chart.Columns)
            {
                // Columns with no reference are always kept; only the columns of the deleted unit
                // are removed.
                if (col.Reference == null ||
                    col.Reference.OwnerUnit != e.Unit)
                {
                    newcols.Add(col);
                }
            }
            // The list is cleared and refilled in place rather than replaced, so every holder of
            // the Columns list sees the new content.
            _chart.Columns.Clear();
            _chart.Columns.AddRange(newcols);
            UndoManager.Instance.Execute(cmd);
            _chart.RefreshColumns();
        }
        #endregion


        // ----------------------------------------------------------------------
        /// <summary>
        /// Renames the unit headers if a pertaining unit was renamed.
        /// </summary>
        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool refresh = false;
            foreach (ColumnDescriptor col in _chart.Columns)
            {
                if (col.Reference != null)
                {
                    // A column is affected when either its owner unit or its owner connector is
                    // named in the command.
                    if (DConv.ContainsRef<ProcUnit>(command.AffectedUnits, col.Reference.OwnerUnit) ||
                        DConv.ContainsRef<Connector>(command.AffectedConnectors, col.Reference.OwnerConnector))
                    {
                        // The reference is rebuilt before the title is computed, so the new title
                        // uses the new name.
                        col.Reference.Reconstruct();
                        string title = col.Reference.ComputeColumnName();
                        col.SetTitle(title);
                        refresh = true;
                    }
                }
            }

            // Columns are refreshed once, after the loop, and only when at least one title
            // changed.
            if (refresh)
            {
                _chart.RefreshColumns();
            }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Called by the engine when the user started a simulation run.
        /// </summary>
        public override void RegisterListeners(bool simStart)
        {
            _chart.RegisterListeners(simStart);
        } // Register


        // ----------------------------------------------------------------------
        /// <summary>
        /// Called by the engine when a simulation has been finished.
        /// Shall unregister all observers.
        /// </summary>
        public override void UnregisterListeners()
        {
            _chart.UnregisterListeners();
        } // Unregister


        #region public override void ObjectXML(...)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Gets the gui component as XML code.
        /// </summary>
        /// <returns></returns>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<tabletab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", this.Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", this.UniqueIdentifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(this.ITCPage_Color));
            // Records whether this tab is the one whose variables are shown on pipe labels;
            // FromXML reads it back under the same name.
            ProjectXmlHelper.AddXmlParam(sbuilder, "pipevars", (GSE.DrawingBoard.VariablesOnPipeLabels == this).ToString());

            sbuilder.Append(">\n");
            _chart.ObjectXML(sbuilder, tab);
            sbuilder.Append(tab + "</tabletab>\n");
        } // ObjectXML
        #endregion


        #region public override void FromXML(XmlNode node)
        // ----------------------------------------------------------------------
        /// <summary>
        /// Sets data.
        /// </summary>
        /// <param name="node"></param>
        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);
            // The chart is loaded only when there is exactly one child node; with zero or several
            // the chart is left unchanged.
            if (node.ChildNodes.Count == 1)
            {
                XmlNode innode = node.ChildNodes[0];
                _chart.FromXML(innode, GSE.WorkingTable);
            }
            bool pipevars = ProjectXmlHelper.ReadParamBool(node, "pipevars", false);
            if (pipevars)
            {
                GSE.DrawingBoard.VariablesOnPipeLabels = this;
            }
        } // FromXML
        #endregion


        #region public override void StopUpdate()
        public override void StopUpdate()
        {
            // A repaint is only requested when a listener has flagged new data and the control can
            // be seen.
            if (this._chart.Redraw && this._chart.Visible)
            {
                _chart.PleaseRefresh();
            }
        }
        #endregion


        public override void StartUpdate()
        {
        }


        #region public override void Reset()
        public override void Reset()
        {
            //Reset all variables - ensures no report is made from the engine
            //After a simulation has been resetted.
            //Reset() is also called from undo-methods, to reflect changes in data.

            foreach (OutputRow row in Chart.Rows)
            {
                List<ColumnDescriptor> cols = new List<ColumnDescriptor>();
                // The keys are copied into a list first, so the loop does not walk the
                // dictionary's own key collection while cells are being set.
                cols.AddRange(row.Cells.Keys);

                foreach (ColumnDescriptor col in cols)
                {
                    // Only cells tied to a variable and a column reference are cleared; other
                    // cells keep their content.
                    if (row.Variable != null && col.Reference != null)
                    {
                        row.Cells[col].Type = CType_e.NumOfTypes;
                    }
                }
            }

            // Reset can come from another thread, so the refresh is sent to the UI thread when
            // needed.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate()
                {
                    Refresh();
                });
            }
            else
            {
                Refresh();
            }
        }
        #endregion


        #region protected override void Dispose(bool disposing)
        /// <summary>
        /// Unregister global events
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The global singleton holds a reference to this tab, so it must unregister here or
            // the tab stays alive and keeps handling commands.
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            GSE.WorkingTable.UnitBeingDeleted.Unregister(
                new EventHandler<ProcUnitDeletionArgs>(UnitDeleted));
            base.Dispose(disposing);
        }
        #endregion
    } // class TableTab
    #endregion
}
