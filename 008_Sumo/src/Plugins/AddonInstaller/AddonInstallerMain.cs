/*
 * Adds an "install addon" entry to the main form's help menu. The entry lets the user pick a .dya
 * add-on file and hands it to the separate AddonInstaller.exe in the install folder. The other
 * plugin hooks do nothing.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Sumo.Plugins.AddonInstaller
{
	class AddonInstallerMain : ISumoPlugin, IDisposable
	{
		private ToolStripMenuItem mi_main = new ToolStripMenuItem("install addon");
		private MainForm _mainform;
		private BasicProject _project;

		public void SetDefaultINI(MixedSettingsMgr settings) {}

		public void GUILoaded(MainForm mainform)
		{
			_mainform = mainform;
			mainform.mi_help.DropDownItems.Add(mi_main);
			mi_main.Click += mi_main_Click;
			LanguageSupport.Instance().AddControl(mi_main, LanguageSupport.MenuItemText, "@TR_PLUGINMENU_INSTALLADDON");
		} //GUILoaded

		public void GUIClosing() {}

		private void mi_main_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog() { Filter = "Zenlania add-on *.dya|*.dya" }) {
				if (ofd.ShowDialog() == DialogResult.OK) {
					Process.Start(
						new ProcessStartInfo() {
							FileName = Path.Combine(GSE.Settings.InstallPath, "AddonInstaller.exe"),
							Arguments = '"' + ofd.FileName + '"'
						});
				}
			}
		} //mi_main_Click

		public void Load(string str) {}

		public void Save(string str, HashSet<string> includedFiles) {}

		public void Init(BasicProject project)
		{
			_project = project;
		} //Init

		public void Dispose()
		{
			// Disposes the menu item created by the field initialiser.
			mi_main.Dispose();
		}
	}
}
