/*
 * Adds an "Add Debug Charts" item to the debug menu. The item builds one chart row per engine
 * debug counter variable and loads the result as extra charts.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Sumo.Plugins.DebugCharts
{
	class DebugChartsMain : ISumoPlugin
	{
		BasicProject _project;
		MainForm _mainForm;
		ToolStripMenuItem mi_main = new ToolStripMenuItem("Add Debug Charts");

		public void GUILoaded(MainForm mainform)
		{
			mainform.mi_debug.DropDownItems.Add(mi_main);
			mi_main.Click += mi_main_Click;
			_mainForm = mainform;
		} // GUILoaded

		public void GUIClosing() {}

		public void Init(BasicProject project)
		{
			_project = project;
		} //Init

		public void Load(string directory) {}

		public void Save(string directory, HashSet<string> includedFiles) {}

		public void SetDefaultINI(MixedSettingsMgr settings) {}

		private void mi_main_Click(object sender, EventArgs e)
		{
			StringBuilder blockCounters = new StringBuilder();
			if (GSE.Engine.Core.Variables != null) {
				foreach (string varname in GSE.Engine.Core.Variables.Keys) {
					if (varname.StartsWith("Sumo__Debug__Counter_")) {
						// Strips the "Sumo__Debug__" prefix, so "Sumo__Debug__Counter_X" becomes
						// "Counter_X", which serves as both the row name and the symbol.
						string name = varname.Replace("Sumo__Debug__", "");
						blockCounters.AppendLine(string.Format("<row name=\"{0}\" symbol=\"{0}\" currentunit=\"!!SystemDefault!!\"><cell column=\"Debug\" value=\"0\"/></row>", name));
					}
				}
			}
			// The rows replace the %%BLOCKCOUNTERS%% placeholder in the debugcharts resource. With
			// no matching variables the placeholder becomes empty.
			_mainForm.LoadExtraCharts(Properties.Resources.debugcharts.Replace("%%BLOCKCOUNTERS%%", blockCounters.ToString()));
		} //mi_main_Click
	}
}
