/*
 * Hosts a bar chart container in an output tab and keeps its columns and rows in step with the
 * project and the simulation engine. Init, called by both constructors, subscribes to unit
 * deletion and to executed, undone and redone undo commands. Drops and unit deletions change the
 * chart only through undoable commands. Engine updates rebuild the references and names under the
 * chart's modify lock. XML serialization writes the tab and nests the chart, and Clone round-trips
 * through that XML before copying the cell values.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.Barcharts.Commands;
using System.Xml;
using Sumo.Support;

namespace Sumo.GUI.Charts.Barcharts
{
    class BarChartTab : OutputTab
    {
        private BarChartContainer _chart;

        public BarChartContainer Chart
        {
            get { return _chart; }
        }

        public override bool IsRegistered
        {
            get
            {
                // The tab counts as registered exactly when its chart container does.
                return Chart.IsRegistered;
            }
        }

        public override System.Drawing.Image ITCPage_Icon
        {
            get
            {
                return Support.DataManipulation.ImageCache.BarChart;
            }
        }

        #region Constructors
        public BarChartTab()
            : base("bar")
        {
            Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_BARCHART_TITLE"),
                new BarChartContainer());
        }
        public BarChartTab(string name, BarChartContainer chart)
            : base("bar")
        {
            Init(name, chart);
        }
        #endregion

        #region Clone
        /// <summary>
        /// The XML round trip copies the structure (name, id, color and chart layout) but not the
        /// cell values. The loops then copy each value by column and row index, which relies on the
        /// reloaded chart having the same columns and rows in the same order.
        /// </summary>
        public override object Clone()
        {
            // The parameterless constructor runs Init with a fresh container, so the clone gets
            // its own event subscriptions before FromXML fills it.
            BarChartTab tab = new BarChartTab();

            IStringBuilder sb = new StringBuilderWrap();
            ObjectXML(sb, "");
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(sb.ToString());
            // ObjectXML writes a single barcharttab root element, so the first child node of the
            // document is that element.
            tab.FromXML(xml.ChildNodes[0]);

            for (int i = 0; i < this._chart.Chart.Columns.Count; ++i)
                for (int j = 0; j < this._chart.Chart.Rows.Count; ++j)
                {
                    tab._chart.Chart.Rows[j].Cells[tab._chart.Chart.Columns[i]] = this._chart.Chart.Rows[j].Cells[this._chart.Chart.Columns[i]];
                }
            return tab;
        }
        #endregion

        private void Init(string name, BarChartContainer chart)
        {
            // Any unit removed from the working table is passed to UnitDeleted so that columns
            // owned by it can be dropped.
            GSE.WorkingTable.UnitBeingDeleted.RegisterProject(UnitDeleted);

            base.Text = name;

            //init chart
            _chart = chart;
            _chart.Dock = DockStyle.Fill;
            this.Controls.Add(chart);

            //register undo manager
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            // The same handler serves executed, undone and redone commands, so a rename is
            // reflected whether it is applied, reverted or reapplied.
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
            
        }

        #region Registers
        void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            

            // Only commands that change names matter here; every other command is ignored.
            if (e.Command is INameManipulatingCommand)
            {
                RenameCommandHappened(e.Command as INameManipulatingCommand);
                return;
            }

        }
        #endregion

        /// <summary>
        /// Only cells whose row and column both have a reference are zeroed; cells in a row or
        /// column without a reference keep their values.
        /// </summary>
        public override void Reset()
        {
            foreach (HistoRow row in this.Chart.Chart.Rows)
            {
                List<HistoColumn> items = new List<HistoColumn>();
                // The keys are copied into a separate list so the cells can be assigned while
                // iterating.
                items.AddRange(row.Cells.Keys);
                foreach (HistoColumn col in items)
                {
                    if (row.Reference != null && col.Reference != null)
                    {
                        row.Cells[col] = 0;
                    }
                }

            }

            // Reset may be called from a thread other than the UI thread, so Refresh is marshalled
            // through Invoke when needed.
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    Refresh();
                }));
            }
            else
            {
                Refresh();
            }
        }

        #region Drag & Drop implementation
        public override bool EnableDrop(DragEventArgs e)
        {
            // Only variable lists and drawing-board objects are accepted; any other dragged data
            // is refused.
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))
                    || e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
                return true;
            else
                return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs args = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                // An empty variable list issues no command and leaves no empty entry in the undo
                // history.
                if (args.Variables.Count > 0)
                {
                    UndoManager.Instance.Execute(new CommandAddBarChartParameters(
                        GSE.Project, _chart, args.Variables));
                    // Fast is cleared only after variables are added; dropping units leaves it as
                    // it was.
                    Chart.Chart.Fast = false;
                    Refresh();
                }
            }
            else if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                DropDrawingboardObjectArgs args = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));


                UndoManager.Instance.Execute(new CommandAddBarChartUnits(
                    GSE.Project, _chart, args));
                Refresh();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Matching columns are collected first and then removed in one command, so a single undo
        /// restores all of them.
        /// </summary>
        private void UnitDeleted(object sender, ProcUnitDeletionArgs e)
        {
            List<HistoColumn> todel = new List<HistoColumn>();
            // Columns without a reference are skipped, like the other loops over columns in this
            // class.
            foreach(HistoColumn column in _chart.Chart.Columns)
                if (column.Reference != null && column.Reference.OwnerUnit == e.Unit)
                {
                    todel.Add(column);
                }
            // No command is issued when the deleted unit owns none of the columns.
            if(todel.Count>0)
                UndoManager.Instance.Execute(new CommandRemoveBarChartColumn(GSE.Project,
                    _chart, todel));

        }

        /// <summary>
        /// A column is rebuilt when its owner unit or owner connector is among the command's
        /// affected objects. Its reference is reconstructed and its name recomputed, and the chart
        /// is redrawn once at the end, only if at least one column changed.
        /// </summary>
        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool somethingChanged = false;

            foreach (HistoColumn col in _chart.Chart.Columns)
            {
                if (col.Reference != null)
                {
                    if (
                        DConv.ContainsRef<ProcUnit>(command.AffectedUnits, col.Reference.OwnerUnit)
                        || DConv.ContainsRef<Connector>(command.AffectedConnectors, col.Reference.OwnerConnector))
                    {
                        col.Reference.Reconstruct();
                        string newname = col.Reference.ComputeColumnName();
                        col.Name = newname;
                        somethingChanged = true;
                    }
                }
            }

            if (somethingChanged)
                Refresh();
        }
        #endregion

        #region PCT Implementation

        /// <summary>
        /// Runs under the chart's modify lock so the engine update does not interleave with other
        /// changes to the chart. Columns are refreshed and renamed first because rows fall back to
        /// the columns' namespaces.
        /// </summary>
        public override void UpdateFromEngine(ProtoEngine engine)
        {

            this.Chart._modifyLock.Protect(() =>
                {
                    foreach (HistoColumn col in _chart.Chart.Columns)
                    {
                        if (col.Reference != null)
                        {
                            col.Reference.UpdateFromEngine(engine);
                            col.Name = col.Reference.ComputeColumnName();
                        }
                    }
                    foreach (HistoRow row in _chart.Chart.Rows)
                    {
                        if (row.Reference != null)
                        {
                            row.Reference.UpdateFromEngine(engine);
                            // The symbol is read before the loop because row.Reference is replaced
                            // inside it.
                            string symb = row.Reference.Symbol;
                            // A variable missing from the engine is retried as each referenced
                            // column's namespace plus the symbol, stopping at the first name the
                            // engine knows. For example, with columns in namespaces A and B and
                            // symbol T, it tries A+T, then B+T. If neither exists, the row keeps
                            // the last attempt, B+T.
                            if (!engine.Core.Variables.ContainsKey(row.Reference.FullName))
                            {
                                //Try to replace the row with a new one that uses the symbol.
                                foreach (HistoColumn col in _chart.Chart.Columns)
                                {
                                    if (col.Reference != null)
                                    {
                                        row.Reference = VariableItem.Create(engine, GSE.WorkingTable, col.Reference.NameSpace + symb, 0, null);
                                        if (engine.Core.Variables.ContainsKey(row.Reference.FullName))
                                            break;

                                    }
                                }
                            }
                        }
                        // A row without a reference keeps its current name.
                        if (row.Reference != null)
                            row.Name = row.Reference.Symbol;
                    }
                    // Refresh happens inside the lock and is marshalled to the UI thread when this
                    // runs on another thread.
                    if (InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() => { this.Refresh(); }));
                    }
                    else
                    {
                        this.Refresh();
                    }
                });

        }

        /// <summary>
        /// Listener registration is left entirely to the chart container.
        /// </summary>
        public override void RegisterListeners(bool simStart)
        {
            _chart.RegisterListeners(simStart);
        }

        public override void UnregisterListeners()
        {
            _chart.UnregisterListeners();
        }


        #endregion

        #region Serialization

        /// <summary>
        /// The chart's XML is written with the same indent as the tab element, directly inside it.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<barcharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", this.Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", base.UniqueIdentifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(ITCPage_Color));
            sbuilder.Append(">\n");

            _chart.ObjectXML(sbuilder, tab);

            sbuilder.Append(tab + "</barcharttab>\n");
        }

        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);

            // The chart is read only when the node has exactly one child. Otherwise the container
            // keeps its current contents.
            if (node.ChildNodes.Count == 1)
            {
                XmlNode chart = node.ChildNodes[0];
                _chart.FromXML(chart);
            }
        }
        #endregion

        #region IUpdatable Members

        public override void StartUpdate()
        {
        }

        /// <summary>
        /// The container is asked to redraw only when its Redraw flag is set and it is visible.
        /// </summary>
        public override void StopUpdate()
        {
            if (_chart.Redraw && _chart.Visible)
                _chart.PleaseRefresh();
        }

        #endregion
    }
}
