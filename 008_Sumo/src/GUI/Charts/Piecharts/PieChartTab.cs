/*
 * A tab page that hosts a pie chart container. It forwards engine updates, update start and stop,
 * and listener registration to that container, and keeps the chart's slices consistent with the
 * plant. Init subscribes to unit deletion and to the undo manager's execute, undo and redo events.
 * A deleted unit triggers an undoable removal of the slices that reference it, and a name-changing
 * command rebuilds the affected slice references and their labels. Drops of watcher variables add
 * slices through an undoable command, and the tab saves and loads itself as a piecharttab XML
 * element wrapping the chart's own XML.
 */
using Sumo.GUI.Charts.Piecharts.Commands;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Charts.Piecharts
{
    internal class PieChartTab : OutputTab
    {
        /// <summary>
        /// Set only in Init; every forwarding method and the XML round trip go through this
        /// container, and Chart.Chart.Data is the slice list that Reset, UnitDeleted and
        /// RenameCommandHappened walk.
        /// </summary>
        public PieChartContainer Chart { get; private set; }
        public override bool IsRegistered => Chart.IsRegistered;

        public override Image ITCPage_Icon => ImageCache.PieChart;

        /// <summary>
        /// Uses the translated default title and a fresh container, and enables double buffering to
        /// reduce flicker during refreshes.
        /// </summary>
        public PieChartTab() : base("pie")
        {
            Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_PIECHART_TITLE"), new PieChartContainer());
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// A null chart is replaced by an empty container, so Chart is never null after
        /// construction; Clone relies on this constructor.
        /// </summary>
        public PieChartTab(string name, PieChartContainer chart) : base("pie")
        {
            if (chart != null)
            {
                Init(name, chart);
            }
            else
            {
                Init(name, new PieChartContainer());
            }
        }

        /// <summary>
        /// The clone gets a cloned container and the same title, and because it goes through Init
        /// it registers its own event handlers.
        /// </summary>
        public override object Clone()
        {
            PieChartContainer newchart = (PieChartContainer)Chart.Clone();
            return new PieChartTab(Text, newchart);
        }

        private void Init(string name, PieChartContainer chart)
        {
            GSE.Project.Plant.UnitBeingDeleted.RegisterProject(UnitDeleted);

            Text = name;
            Chart = chart;
            Chart.Dock = DockStyle.Fill;
            Controls.Add(chart);
            // One handler serves execute, undo and redo, so undoing or redoing a rename also
            // refreshes the slice names.
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
        }

        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Only name-manipulating commands matter here; every other command is ignored.
            if (e.Command is INameManipulatingCommand)
            {
                
                RenameCommandHappened(e.Command as INameManipulatingCommand);
            }
        }

        public override void UpdateFromEngine(Engine.ProtoEngine engine)
        {
            Chart.UpdateFromEngine(engine);
        }

        public override void StartUpdate()
        {
            Chart.StartUpdate();
        }

        public override void StopUpdate()
        {
            Chart.StopUpdate();
        }

        /// <summary>
        /// Only slices that have a reference are zeroed; slices without one keep their value.
        /// Refresh is marshalled onto the control's thread when called from elsewhere, because
        /// WinForms controls must be touched on their creating thread.
        /// </summary>
        public override void Reset()
        {
            foreach (PieData data in Chart.Chart.Data)
            {
                if (data.Reference != null)
                    data.Value = 0;
            }
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    Refresh();
                }));
                return;
            }
            Refresh();
        }

        public override bool EnableDrop(DragEventArgs e)
        {
            // Only drag data of type VariableItemsArgs is accepted; any other payload is refused.
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))) //support for picking items up from watcher
            {
                return true;
            }
            return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            VariableItemsArgs d = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
            // An empty variable list adds nothing and pushes no entry onto the undo stack.
            if (d.Variables.Count > 0)
            {
                UndoManager.Instance.Execute(new CommandAddPieChartParameters(GSE.Project, Chart, d.Variables));
                Refresh();
            }
        }

        private void UnitDeleted(object sender, ProcUnitDeletionArgs e)
        {
            // Collects the slices whose reference belongs to the deleted unit; slices without a
            // reference are skipped.
            var dataList = new System.Collections.Generic.List<PieData>();

            foreach(var item in Chart.Chart.Data)
            {
                if(item.Reference != null && item.Reference.OwnerUnit == e.Unit)
                {
                    dataList.Add(item);
                }
            }
            // The removal is issued as an undoable command and is executed even when no slice
            // matched.
            var command = new CommandRemovePieChartParameters(GSE.Project, Chart, dataList);
            UndoManager.Instance.Execute(command);
        }

        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool mustrefresh=false;

            foreach(PieData data in Chart.Chart.Data)
            {
                if (data.Reference != null)
                {
                    // A slice is affected when its owner unit or owner connector is among the
                    // command's affected items. The reference is rebuilt before the name is
                    // recomputed, because the formatted name is derived from the rebuilt
                    // reference.
                    if (DConv.ContainsRef(command.AffectedUnits, data.Reference.OwnerUnit)
                        || DConv.ContainsRef(command.AffectedConnectors, data.Reference.OwnerConnector))
                    {
                        data.Reference.Reconstruct();
                        data.FormattedName = data.Reference.ComputeFormattedName();
                        mustrefresh = true;
                    }
                }
            }

            // A single refresh covers all changed slices, and none happens if nothing matched.
            if (mustrefresh)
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

        /// <summary>
        /// Writes a piecharttab element with name, color (hex from ColorToHex4) and id attributes,
        /// then the chart's XML at the same indent, then the closing tag.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<piecharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);

            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(ITCPage_Color));
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", UniqueIdentifier.ToString());
            sbuilder.Append(">\n");
            Chart.ObjectXML(sbuilder, tab);
            sbuilder.Append(tab + "</piecharttab>\n");
        }

        /// <summary>
        /// The base class reads the common attributes first. The chart is loaded only when the node
        /// has exactly one child, so zero or several children leave the current chart unchanged.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);
            if (node.ChildNodes.Count == 1)
            {
                var chart = node.ChildNodes[0];
                Chart.FromXML(chart);
            }
        }
    }
}
