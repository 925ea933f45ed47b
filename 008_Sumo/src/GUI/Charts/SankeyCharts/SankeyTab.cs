/*
 * Hosts a SankeyContainer that fills an output tab and passes engine updates, listener
 * registration and persistence through to it. A dropped variable becomes the chart's symbol, unit
 * and decimal setting. Clone copies the tab by writing its XML and reading it into a fresh
 * instance.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Charts.SankeyCharts
{
    class SankeyTab : OutputTab
    {
        public SankeyContainer Chart { get; set; }

        /// <summary>
        /// Reported as false regardless of the tab's state.
        /// </summary>
        public override bool IsRegistered
        {
            get
            {
                return false;
            }
        }

        private IContainer components = null;

        public override Image ITCPage_Icon => ImageCache.Sankey;

        public SankeyTab() : base("sankey")
        {
            InitializeComponent();

            Chart = new SankeyContainer();
            Chart.Dock = DockStyle.Fill;
            Chart.Visible = true;
            // Hands the tab's scroll bars to the chart so that the chart can drive them.
            Chart.SetScrollBars(hbar, vbar);
            this.Controls.Add(Chart);

            Text = LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SANKEY_TITLE");

            ShowScrollbars = true;
            this.Load += new EventHandler(SankeyTab_Load);
        }

        /// <summary>
        /// Runs once the tab has loaded and fits the chart to the plant view.
        /// </summary>
        void SankeyTab_Load(object sender, EventArgs e)
        {
            Chart.ZoomToPlantView();
        }

        #region Drag and drop support

        /// <summary>
        /// Accepts a drag only when it carries VariableItemsArgs with exactly one variable; null
        /// data or any other format is refused.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs item = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                if (item == null) return false;

                //only accept 1 item for sankey charts
                return (item.Variables.Count == 1);
            }
            return false;
        }

        /// <summary>
        /// Takes the single variable's symbol, in-code unit and preferred decimals, then asks the
        /// chart to refresh.
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs item = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                if (item.Variables.Count == 1)
                {
                    Chart.SankeySymbol = item.Variables[0].Symbol;
                    Chart.MUnit = item.Variables[0].ReferredVariable.InCodeUnit;
                    Chart.Formatter.Decimals = item.Variables[0].PreferredDecimals;
                    Chart.PleaseRefresh(true);
                }
            }
        }

        #endregion
        /// <summary>
        /// Copies by round trip: the tab's XML is parsed and loaded into a new SankeyTab, whose
        /// chart then gets the same call it receives after a system state load.
        /// </summary>
        public override object Clone()
        {
            IStringBuilder builder = new StringBuilderWrap();

            SankeyTab newTab = new SankeyTab();

            ObjectXML(builder, "");

            var doc = new XmlDocument();
            doc.LoadXml(builder.ToString());

            newTab.FromXML(doc.ChildNodes[0]);
            newTab.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("sankeytab clone"));

            return newTab;
        }

        public override void UpdateFromEngine(ProtoEngine engine)
        {
            Chart.UpdateFromEngine(engine);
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
        /// Refresh has to run on the control's UI thread, so calls from other threads are
        /// marshalled through Invoke.
        /// </summary>
        public override void Reset()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                 {
                     Refresh();
                 }));
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Writes a sankeytab element with name, id and colour attributes around the chart's own
        /// XML; FromXML and Clone read this shape back.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<sankeytab");

            ProjectXmlHelper.AddXmlParam(sbuilder, "name", this.Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", UniqueIdentifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(ITCPage_Color));

            sbuilder.Append(">\n");

            Chart.ObjectXML(sbuilder, tab);

            sbuilder.Append(tab + "</sankeytab>\n");
        }

        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);

            // If there is anything other than a single child, the chart is not loaded from the
            // node.
            if (node.ChildNodes.Count == 1) // Should be only one child
            {
                XmlNode child = node.ChildNodes[0];

                Chart.FromXML(child, GSE.Project.Plant);
            }
        }

        /// <summary>
        /// Redraws once when updates stop, but only if the chart is flagged for redraw and is
        /// visible.
        /// </summary>
        public override void StopUpdate()
        {
            if (Chart.Redraw)
            {
                if (Chart.Visible)
                {
                    Chart.PleaseRefresh(false);
                }
            }
        }

        public override void StartUpdate()
        {
        }

        /// <summary>
        /// Disposes the component container created in InitializeComponent before the base class
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
