using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Sumo.Plugins.ModelChecker
{
	/// <summary>
	/// Plug-in that adds a "Model checker" entry under Advanced. It starts the separate model checker
	/// program of the install folder, which is not awaited.
	/// </summary>
	class ModelCheckerMain : ISumoPlugin, IDisposable
	{
		private ToolStripMenuItem mi_main = new ToolStripMenuItem("Model checker");

		public void SetDefaultINI(MixedSettingsMgr settings) {}

		public void GUILoaded(MainForm mainform)
		{
			mainform.mi_advanced.DropDownItems.Add(mi_main);
			mi_main.Click += mi_main_Click;
		} //GUILoaded

		public void GUIClosing() {}

		private void mi_main_Click(object sender, EventArgs e)
		{
			Process.Start(new ProcessStartInfo() { FileName = Path.Combine(GSE.Settings.InstallPath, "ModelChecker.exe") });
		} //mi_main_Click

		public void Load(string str) {}

		public void Save(string str, HashSet<string> includedFiles) {}

		public void Init(BasicProject project) {}

		public void Dispose()
		{
			mi_main.Dispose();
		}
	}
}
