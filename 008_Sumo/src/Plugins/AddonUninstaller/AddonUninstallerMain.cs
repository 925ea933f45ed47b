/*
 * Offers an "Uninstall Addon" submenu with one entry per active add-on process code. Choosing an
 * entry asks for confirmation, reads the add-on's "addon" manifest to find files the user changed,
 * deletes everything else and any folders left empty, and then restarts the application. An
 * exception stops the sequence and is shown in a message box, so no restart happens.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Sumo.Plugins.AddonUninstaller
{
	class AddonUninstallerMain : ISumoPlugin, IDisposable
	{
		List<ToolStripMenuItem> addons = new List<ToolStripMenuItem>();

		public AddonUninstallerMain()
		{
			foreach (ProcessCodeInfo pc in GSE.Settings.ProcessCodes) {
				if (pc.Source == ProcessCodeSource.AddOn && pc.Active) {
					ToolStripMenuItem mi = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(pc.Path));
					// The tag carries the add-on folder path that the click handler reads back.
					mi.Tag = pc.Path;
					mi.Click += mi_deleteaddon_Click;
					addons.Add(mi);
				}
			}
		}

		private void mi_deleteaddon_Click(object sender, EventArgs e)
		{
			string pcPath = (sender as ToolStripMenuItem).Tag as string;
			if (pcPath == null) {
				return;
			}
			if (SumoMessageBox.Show(
					LanguageSupport.Instance().Translate("@CONFIRM_REMOVE_ADDON_MESSAGE"),
					LanguageSupport.Instance().Translate("@CONFIRM_REMOVE_ADDON_TITLE"),
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Warning) == DialogResult.Cancel) {
				return;
			}
			try {
				List<string> fileList = KeepCustomFiles(pcPath);
				UninstallAddon(pcPath, fileList);
				RestartSumo();
			} catch (Exception exception) {
				SumoMessageBox.Show("Error: " + exception.Message + "\n" + exception.StackTrace);
			}
		}

		private List<string> KeepCustomFiles(string addonPath)
		{
			string list = Path.Combine(addonPath, "addon");
			if (!SumoFileHandler.Exists(list)) {
				return new List<string>();
			}
			List<string> keepFiles = new List<string>();
			foreach (string line in File.ReadAllLines(list)) {
				// Each manifest line is file, tab, checksum. Lines with fewer than two fields,
				// "DIR" entries and files that no longer exist are skipped.
				string[] parts = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length >= 2) {
					string file = parts[0];
					string checksum = parts[1];
					// A file is kept only when its current MD5 differs from the recorded one, so
					// files changed since installation survive.
					if (checksum != "DIR" && SumoFileHandler.Exists(file) && DConv.MD5ofFile(file) != checksum) {
						keepFiles.Add(file);
					}
				}
			}
			return keepFiles;
		}

		private void UninstallAddon(string addonPath, List<string> filesToKeep)
		{
			HashSet<string> filesToKeepSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string fileToKeep in filesToKeep) {
				filesToKeepSet.Add(Path.GetFullPath(fileToKeep));
			}

			HashSet<string> directoriesToKeep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string fileToKeep in filesToKeepSet) {
				string directory = Path.GetDirectoryName(fileToKeep);
				// Walks up from each kept file, adding its parent folders. The loop stops at the
				// first folder already in the set, because that folder's ancestors were added
				// earlier. For example, keeping C:\A\b\c.txt adds C:\A\b, C:\A and C:\.
				while (!string.IsNullOrEmpty(directory) && directoriesToKeep.Add(directory)) {
					directory = Path.GetDirectoryName(directory);
				}
			}

			foreach (string entry in Directory.GetFileSystemEntries(addonPath, "*", SearchOption.AllDirectories)) {
				string fullPath = Path.GetFullPath(entry);
				// Attributes are reset to Normal first so that read-only entries can be deleted.
				File.SetAttributes(fullPath, FileAttributes.Normal);
				if (SumoFileHandler.Exists(fullPath) && !filesToKeepSet.Contains(fullPath)) {
					SumoFileHandler.Delete(fullPath);
				}
			}

			RemoveEmptyDirectories(addonPath, directoriesToKeep);

			// The root folder is deleted only if nothing, not even a kept file, remains in it.
			if (Directory.Exists(addonPath) && Directory.GetFileSystemEntries(addonPath).Length == 0) {
				SumoFileHandler.DeleteDirectory(addonPath, true);
			}
		}

		private void RemoveEmptyDirectories(string directory, HashSet<string> directoriesToKeep)
		{
			// Children are handled before the parent, so a folder emptied by removing its
			// subfolders is itself removed in the same pass.
			foreach (string subDirectory in Directory.GetDirectories(directory)) {
				RemoveEmptyDirectories(subDirectory, directoriesToKeep);
			}

			if (!directoriesToKeep.Contains(directory) && Directory.GetFileSystemEntries(directory).Length == 0) {
				SumoFileHandler.DeleteDirectory(directory, true);
			}
		}

		private void RestartSumo()
		{
			Application.Exit();
			Process.Start(new ProcessStartInfo() { FileName = Application.ExecutablePath, Arguments = GSE.CommandLineArguments.NoInstallArguments });
		}

		public void Dispose() { }

		public void GUIClosing() {}

		public void GUILoaded(MainForm mainform)
		{
			// The submenu is added only when the constructor found at least one active add-on.
			if (addons.Count > 0) {
				ToolStripMenuItem mi_uninstall = new ToolStripMenuItem("Uninstall Addon");
				foreach (ToolStripMenuItem addon in addons) {
					mi_uninstall.DropDownItems.Add(addon);
				}
				LanguageSupport.Instance().AddControl(mi_uninstall, LanguageSupport.MenuItemText, "@TR_PLUGINMENU_UNINSTALLADDON");
				mainform.mi_help.DropDownItems.Add(mi_uninstall);
			}
		}

		public void Init(BasicProject project) { }

		public void Load(string directory) {}

		public void Save(string directory, HashSet<string> includeFiles) {}
		public void SetDefaultINI(MixedSettingsMgr settings) {}
	}
}
