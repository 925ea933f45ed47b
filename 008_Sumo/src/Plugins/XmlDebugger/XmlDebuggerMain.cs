/*
 * Adds an "XML Debugger" entry with the shortcut Ctrl+Shift+X to the main form's Advanced menu.
 * Init stores the current project, and GUILoaded hooks up the menu item and creates the debugger
 * form. Each click re-initialises that one form with the stored project, then shows it and brings
 * it to the front.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using SumoXMLDebugger;

namespace Sumo.Plugins.XmlDebugger
{
	class XmlDebuggerMain : ISumoPlugin, IDisposable
	{
		private ToolStripMenuItem mi_main = new ToolStripMenuItem("XML Debugger");
		private BasicProject _project;
		private XmlDebuggerForm _form;
		#region ISumoPlugin

		public void SetDefaultINI(MixedSettingsMgr settings)
		{

		}

		public void GUILoaded(MainForm mainform)
		{
			mainform.mi_advanced.DropDownItems.Add(mi_main);

			mi_main.ShortcutKeys = Keys.X | Keys.Shift | Keys.Control;

			mi_main.Click += mi_main_Click;
			// One form instance is created here and reused for every click; Dispose expects it to
			// exist.
			_form = new XmlDebuggerForm();
			LanguageSupport.Instance().AddControl(mi_main, LanguageSupport.MenuItemText, "@TR_PLUGINMENU_XMLDEBUGGER");
		}

		public void GUIClosing()
		{

		}
		#endregion

		private void mi_main_Click(object sender, EventArgs e)
		{
			_form.Init(_project);
			_form.Show();
			_form.BringToFront();
		}

		public void Load(string str)
		{

		}

		public void Save(string str, HashSet<string> includedFiles)
		{

		}

		public void Init(BasicProject project)
		{
			_project = project;
		}

		public void Dispose()
		{
			_form.Dispose();
			mi_main.Dispose();
		}
	}
}
