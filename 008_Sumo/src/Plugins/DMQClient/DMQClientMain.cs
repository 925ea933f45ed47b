/*
 * Connects the application to a DMQ queue named on the command line. When a queue is given, Init
 * subscribes to engine and build events, opens one client, and forwards those events as text
 * lines. Incoming lines drive engine commands, status replies, main tab selection and simulate
 * buttons. A lost connection closes the main form, and GUIClosing unsubscribes from the client and
 * disposes it.
 */
using DMQ;
using Sumo.GUI.Main;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using AlriBex.Support;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.Plugins.DMQClient
{
	class DMQClientMain : ISumoPlugin
	{
		MainForm _mainForm;
		BasicProject _project;
		DMQ.DMQClient _dmq;
		/// <summary>
		/// Maps the tab name in a "maintab" message to the index passed on as the selected tab.
		/// </summary>
		Dictionary<string, int> _mainTabIndexes = new Dictionary<string, int>() { 
			{ "home", -1 },
			{ "configure", 0 },
			{ "models", 1 },
			{ "tools", 2 },
			{ "input", 3 },
			{ "output", 4 },
			{ "simulate", 5 }
		};

		public DMQClientMain()
		{
		} //constructor

		public void SetDefaultINI(MixedSettingsMgr settings)
		{
		} //SetDefaultINI

		public void GUILoaded(MainForm mainform)
		{
			_mainForm = mainform;
		} //GUILoaded

		public void GUIClosing()
		{
			if (_dmq != null) {
				try {
					_dmq.MessageReceived -= reader_OnMessageReceived;
					_dmq.Disconnected -= _dmq_Disconnected;
				} catch (Exception) {
				}
				_dmq.Dispose();
			}
		} //GUIClosing

		public void Init(BasicProject project)
		{
			_project = project;
			// Without a queue argument nothing is registered and no client exists, so the handlers
			// that use _dmq are never attached.
			if (!string.IsNullOrEmpty(GSE.CommandLineArguments.DMQQueue) ) {
				GSE.Engine.AfterModelInitialized.RegisterProject(engine_AfterModelInitalized);
				GSE.Engine.CoreMessageArrived.RegisterProject(engine_CoreMessagesArrived);
				GSE.Engine.ModelUnloaded.RegisterProject(engine_ModelUnloaded);
				if (_mainForm != null) {
					_mainForm.Builder.BuildError.RegisterProject(builder_BuildError);
				}
				// The client is created and opened only once. Later Init calls reuse it and just
				// report the new project data path.
				if (_dmq == null) {
					_dmq = new DMQ.DMQClient();
					_dmq.MessageReceived += reader_OnMessageReceived;
					_dmq.Disconnected += _dmq_Disconnected;
					_dmq.Open("SumoGUI", GSE.CommandLineArguments.DMQQueue, false);
				}
				_dmq.SendText("project_init " + project.ProjectDataPath);
			}
		} // Init

		private void _dmq_Disconnected(object sender, SocketDataEventArgs e)
		{
			// Both modified flags are cleared before the form is closed through DConv.InvokeOn.
			_project.IsProjectModified = false;
			_project.IsPlantModified = false;
			DConv.InvokeOn(_mainForm, (MethodInvoker)(() => {
				_mainForm.Close();
			}));
		}

		private void builder_BuildError(object sender, BuildErrorArgs e)
		{
			// Newlines are replaced by a literal backslash-n so the error is sent as a single
			// line.
			_dmq.SendText("ERROR build " + e.Error.Replace("\n", "\\n"));
		} // builder_BuildError

		private void engine_AfterModelInitalized(object sender, ModelLoadedArgs e)
		{
			if (e.Success) {
				_dmq.SendText("model_init");
			} else {
				_dmq.SendText("ERROR model_init");
			}
		} // engine_AfterModelInitalized

		private void engine_ModelUnloaded(object sender, EventArgs e)
		{
			_dmq.SendText("model_unloaded");
		} // engine_ModelUnloaded

		private void engine_CoreMessagesArrived(object sender, CoreMessageEventArgs e)
		{
			_dmq.SendText(string.Format("core_msg {0} {1}", e.Code, e.Message));
		} // engine_CoreMessagesArrived

		private void reader_OnMessageReceived(object sender, SocketDataEventArgs e)
		{
			// Every incoming message is refused while GSE.License.DTT is false.
			if (!GSE.License.DTT) {
				_dmq.SendText("DTT license required");
				return;
			}
			if (e.Message.StartsWith("core_cmd ")) {
				// The prefix lengths match the substrings: "core_cmd " is 9 characters, so
				// "core_cmd run" sends "run" to the engine.
				GSE.Engine.SendCommand(e.Message.Substring(9));
			} else if (e.Message == "model_status") {
				if (GSE.Engine.IsRunning) {
					_dmq.SendText("model_status running");
				} else if (GSE.Engine.Core.ModelLoaded == Sumo.Engine.ModelLoadedStatus.Initialized) {
					_dmq.SendText("model_status initialized");
				} else {
					_dmq.SendText("model_status uninitialized");
				}
			} else if (e.Message.StartsWith("maintab ")) {
				string tabname = e.Message.Substring(8);
				// A tab name not in the map is ignored, with no reply.
				if (_mainTabIndexes.ContainsKey(tabname)) {
					DConv.InvokeOn(_mainForm, (MethodInvoker)(() => {
						_mainForm.tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), _mainTabIndexes[tabname], _mainForm.tc.SelectedTabIndex, true));
					}));
				}
			} else if (e.Message.StartsWith("onstart ")) {
				GSE.Simulate.DTT_StartCommand = e.Message.Substring(8);
			} else if (e.Message.StartsWith("button ")) {
				// For example, "button simulate Start" gives the message "simulate Start", and
				// DMQ_PressButton receives "Start". Any other target, or a false result, is
				// answered with ERROR.
				string message = e.Message.Substring(7);
				bool success = false;
				if (message.StartsWith("simulate ")) {
					success = GSE.Simulate.DMQ_PressButton(message.Substring(9));
				}
				if (success) {
					_dmq.SendText("button_pressed " + message);
				} else {
					_dmq.SendText("ERROR button " + message);
				}
			} else {
				SumoMessageBox.Show("Unknown DMQ message: " + e.Message);
			}
		} //reader_OnMessageRecieved

		public void Save(string directory, HashSet<string> includedFiles)
		{
		} // Save

		public void Load(string directory)
		{
			if (_dmq != null) {
				_dmq.SendText("project_loaded");
			}
		} //Load
	}
}
