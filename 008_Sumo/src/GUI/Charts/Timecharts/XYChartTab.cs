/*
 * Output tab that hosts a single XYChart docked to fill it, and passes updates, scaling, data
 * binding and listener registration on to that chart. It subscribes to unit deletion and to the
 * undo manager's executed, undone and redone events. Rename commands rebuild affected variable
 * references, and deleted units have their series removed through an undoable command. Drops of
 * variables either replace the x axis or add series, depending on where they land. Dispose
 * unregisters all four handlers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Linq;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Projects;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts.Timecharts.CustomCharts;

using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.Logic.Plants.Commands;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Tab wrapper around XYChart; the Chart property is set once, in Init.
    /// </summary>
    class XYChartTab : OutputTab
    {
        public override bool IsRegistered
        {
            get { return Chart.IsRegistered; }
        }

        public override Image ITCPage_Icon
        {
            get { return ImageCache.XYChart; }
        }

        public XYChartTab(double stoptime) : base("xy")
        {
            // Both constructors subscribe to unit deletion, so a tab built by Clone also removes
            // the series of a deleted unit.
            GSE.WorkingTable.UnitBeingDeleted.RegisterProject(UnitDeleted);
            // The default title is a translated label, and a new chart is created from stoptime.
            Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_XYCHART_TITLE"), new XYChart(stoptime));
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        public XYChartTab(string name, XYChart chart, double stoptime) : base("xy")
        {
            GSE.WorkingTable.UnitBeingDeleted.RegisterProject(UnitDeleted);
            // A supplied chart is used as is; stoptime is used only when chart is null.
            if (chart != null)
                Init(name, chart);
            else
                Init(name, new XYChart(stoptime));
        }

        /// <summary>
        /// Clones only the structure, not the content.
        /// </summary>
        public override object Clone()
        {
            // The copy keeps this tab's title, and the copied chart's MaxX is passed as the stop
            // time, though it goes unused because the chart is not null.
            XYChart cc = (XYChart)Chart.Clone();
            return new XYChartTab(Text, cc, cc.Chart.MaxX);
        }

        private void Init(string name, XYChart chart)
        {
            // The same handler is registered for execute, undo and redo, so a rename is reflected
            // again when it is undone or redone.
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);  
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);

            // The chart is told its parent tab before it is added and docked to fill the tab.
            chart.ParentTab = this;
            Text = name;
            Chart = chart;
            Chart.Dock = DockStyle.Fill;
            this.Controls.Add(chart);

        }

        public override void UpdateFromEngine(ProtoEngine engine)
        {
            Chart.UpdateFromEngine(engine);
        }

        #region Undo

        /// <summary>
        /// Reacts only to commands that change names; all other commands are ignored.
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            //Only handle chart-specific commands here
            if (e.Command as INameManipulatingCommand != null)
            {
                RenameCommandHappened((INameManipulatingCommand)e.Command);
                return;
            }

        }
        #endregion

        #region Properties
        public XYChart Chart
        {
            get;
            private set;
        }
        #endregion

        #region Chart Delegation
        public override void StartUpdate()
        {
            Chart.StartUpdate();
        }

        public override void StopUpdate()
        {
            Chart.StopUpdate();
        }

        public void Scale(double stopTime, string mode)
        {
            Chart.Scale(stopTime, mode);
        }

        public void BindData(System.Data.OleDb.OleDbDataReader reader, string column)
        {
            Chart.BindData(reader, column);
        }

        public void AddMeasuredData(Sumo.Logic.Plants.InputDataTable table)
        {
            Chart.AddMeasuredData(table);
        }
        #endregion

        #region Drop
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
                return true;
            return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            VariableItemsArgs var = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
            if (var.Variables.Count > 0)
            {
                // A drop at or below the chart's x axis line, in tab client coordinates, replaces
                // the x variable with the first dropped variable. That change bypasses the undo
                // manager, and the unit converts from the variable's in-code unit to the system
                // default. A drop above the line adds all dropped variables as series through an
                // undoable command.
                if (PointToClient(new Point(e.X, e.Y)).Y >= Chart.Chart.XAxleY)
                {
                    Chart.Chart.SumoNameXAxle = var.Variables[0];
                    Chart.Chart.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(Chart.Chart.SumoNameXAxle.ReferredVariable.InCodeUnit, "!!SystemDefault!!");
                    Chart.Chart.Fast = false;
                    Refresh();
                }
                else
                {
                    UndoManager.Instance.Execute(new CommandAddTimeChartParameters(GSE.Project, Chart, var.Variables));
                }
            }
        }
        #endregion

        #region Unit Deletion
        private void UnitDeleted(object sender, ProcUnitDeletionArgs e)
        {
            string nn = "__" + e.Unit.Name + "__";

            // Matching series are gathered first, so they are removed together by a single
            // undoable command, and only when at least one matched.
            List<TimeLine> lst = new List<TimeLine>();

            foreach (TimeLine tl in Chart.Chart.TimeLines)
            {
                //Delete the timeline if the variable item's owner = the unit being deleted
                if (tl.Reference != null && tl.Reference.OwnerUnitId == e.Unit.Identifier)
                    lst.Add(tl);
            }
            if (lst.Count > 0)
            {
                CommandRemoveTimeChartParameters cmd = new CommandRemoveTimeChartParameters(GSE.Project, Chart, lst);
                UndoManager.Instance.Execute(cmd);
            }
        }
        #endregion

        #region Rename
        // Handle renames
        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            // A series is rebuilt when its owner unit or connector is among the command's affected
            // ones. The x variable is checked the same way, and the chart is redrawn only if
            // something was rebuilt.
            bool done = false;

            foreach (TimeLine tl in Chart.Chart.TimeLines)
            {
                if (tl.Reference == null)
                    continue;

                if (DConv.ContainsRef(command.AffectedUnits, tl.Reference.OwnerUnit) ||
                    DConv.ContainsRef(command.AffectedConnectors, tl.Reference.OwnerConnector))
                {
                    tl.Reference.Reconstruct();
                    tl.FormattedName = tl.Reference.ComputeFormattedName();
                    done = true;
                }
            }

            //Repairing the x axis source if needed
            if (DConv.ContainsRef(command.AffectedUnits, Chart.Chart.SumoNameXAxle.OwnerUnit) ||
                DConv.ContainsRef(command.AffectedConnectors, Chart.Chart.SumoNameXAxle.OwnerConnector))
            {
                Chart.Chart.SumoNameXAxle.Reconstruct();
                Chart.Chart.UpdateXAxis();

                done = true;
            }

            if (done)
            {
                Chart.Chart.Fast = false;
                Refresh();
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Clears recorded points of simulated series only; measured series keep their data. The
        /// refresh is sent through Invoke when the call comes from a thread other than the tab's UI
        /// thread.
        /// </summary>
        public override void Reset()
        {
            foreach (TimeLine tl in Chart.Chart.TimeLines)
            {
                if (tl.Reference == null)
                    continue;

                tl.Points.Clear();
            }

            Chart.Chart.Fast = false;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { Refresh(); }));
            }
            else
            {
                Refresh();
            }
        }

        public override void RegisterListeners(bool simStart)
        {
            Chart.RegisterListeners(simStart);
        }

        public override void UnregisterListeners()
        {
            Chart.UnregisterListeners();
        }
        #endregion

        #region xml
        /// <summary>
        /// Writes an xycharttab element with name, id and color. The chart's element is nested
        /// inside, and its binary data file is saved to the project's saving path.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<xycharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", UniqueIdentifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(ITCPage_Color));
            sbuilder.Append(">\n");

            Chart.ObjectXML(sbuilder, tab, GSE.Project.GetSavingPath());

            sbuilder.Append(tab + "</xycharttab>\n");
        }

        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);
            // The chart is read only when the tab element has exactly one child node; otherwise
            // the chart keeps its defaults.
            if (node.ChildNodes.Count == 1)
            {
                XmlNode chartnode = node.ChildNodes[0];
                Chart.FromXML(chartnode);
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Unregisters every handler registered in the constructor and Init before the base
            // class disposes the control.
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            GSE.WorkingTable.UnitBeingDeleted.Unregister(UnitDeleted);
            
            base.Dispose(disposing);
        }
        #endregion
    }
}
