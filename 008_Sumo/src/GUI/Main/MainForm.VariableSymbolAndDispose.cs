/*
 * Switches the main form to identify variables by symbol, and releases the form's components on
 * disposal.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        private void mi_variablesymbol_Click(object sender, EventArgs e) {
            Sumo.Support.DataManipulation.SumoSettings.GUISettings.VariableIdentifier = Sumo.Support.DataManipulation.SumoSettings.VarIdentifier_e.Symbol;
            this.monitor.vtree.cb_search.SelectedIndex = 2;
            this.mi_variablename.Checked = false;
            this.mi_variablesymbol.Checked = true;
            // Chart tabs are refreshed from the engine only once a model is initialized; otherwise
            // only the setting, search box and menu checks change.
            if (GSE.Engine.Core.ModelLoaded == Sumo.Engine.ModelLoadedStatus.Initialized) {
                foreach (Sumo.GUI.Charts.OutputTab tab1 in this.monitor.GetChartTabs().TabPages)
                    tab1.UpdateFromEngine(GSE.Engine);
            }
            Refresh();
        }
        protected override void Dispose(bool disposing) {
            // Components are released only when disposing is true, not on the finalizer path.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
