/*
 * Runs an unattended load, build and save. When the project finishes loading, the plugin starts
 * processing through the main form. On build completion, or on an XML-only result, it saves the
 * project to the command-line output file and closes the application. _returnValue carries the
 * outcome into Environment.ExitCode: 2 after a build error, 3 after a failed save, and 1
 * otherwise.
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

namespace Sumo.Plugins.Testing
{
	class RunNCompile : ISumoPlugin
	{
		private bool _describedToEngine;
		/// <summary>
		/// Exit code applied when the form closes; later steps can overwrite it, for example 1 from
		/// a finished build becomes 3 if the save then fails.
		/// </summary>
		int _returnValue;
		#region ISumoPlugin

		public void SetDefaultINI(MixedSettingsMgr settings)
	    {

	    }

	    public void GUILoaded(MainForm mainform)
	    {
		    // Each of the three builder outcomes ends the run, either by saving first or by
		    // closing directly.
		    mainform.Builder.BuildFinished.RegisterPermanent(Builder_BuildFinished);
		    mainform.Builder.BuildError.RegisterPermanent(Builder_BuildError);
		    mainform.Builder.XmlReady.RegisterPermanent(Builder_XmlReady);
	    }

	    public void GUIClosing()
	    {
	    }
		#endregion

		private void Builder_BuildError(object sender, BuildErrorArgs e)
		{
			_returnValue = 2;
			// Invoke marshals the exit onto the main form's UI thread, where Close must run.
			GSE.MainForm.Invoke((MethodInvoker)delegate
			{
				GSE.Logger.LogInfo("AUTOCOMPILE", "Build falied: " + e.Error);
				Environment.ExitCode = _returnValue;
				GSE.MainForm.Close();
			});
		}

		private void Builder_XmlReady(object sender, bool onlyXml)
		{
			// When onlyXml is false nothing happens here, and the save waits for BuildFinished
			// instead.
			if (onlyXml)
			{
				_returnValue = 1;
				GSE.MainForm.Invoke((MethodInvoker)delegate
				{
					// The save target is redirected and the completion handler registered before
					// the Save menu handler is called, so the finished save closes the
					// application.
					GSE.Project.SumoFilePath = GSE.CommandLineArguments.OutputFile;
					GSE.Logger.LogInfo("AUTOCOMPILE", "Saving");
					GSE.Project.SaveFinished.RegisterProject(_project_SaveFinished);
					GSE.MainForm.mi_save_Click(this, EventArgs.Empty);
				});
			}
		}

		private void Builder_BuildFinished(object sender, BuildFinishedArgs e)
		{
			_returnValue = 1;
			GSE.MainForm.Invoke((MethodInvoker)delegate
			{
				GSE.Project.SumoFilePath = GSE.CommandLineArguments.OutputFile;
				GSE.Logger.LogInfo("AUTOCOMPILE", "Saving");
				GSE.Project.SaveFinished.RegisterProject(_project_SaveFinished);
				GSE.MainForm.mi_save_Click(this, EventArgs.Empty);
			});
		}

		public void Init(BasicProject project)
		{
			// Loading progress starts the whole run; nothing happens until it reports 100.
			project.LoadingEvent.RegisterProject(_project_LoadingEvent);
		}

		private void _project_SaveFinished(object sender, SaveEventArgs e)
		{
			if (e.Succeed)
			{
				GSE.Logger.LogInfo("AUTOCOMPILE", "Save finished");
			}
			else
			{
				// Overrides the 1 set after a successful build, so the process reports the failed
				// save.
				_returnValue = 3;
				GSE.Logger.LogInfo("AUTOCOMPILE", "Save failed");
			}
			GSE.Logger.LogInfo("AUTOCOMPILE", "Finished");
			SumoSettings.GUISettings.PullExamples = false;
			GSE.MainForm.Invoke((MethodInvoker)delegate
			{
				Environment.ExitCode = _returnValue;
				GSE.MainForm.Close();
			});
		}
		public void _project_LoadingEvent(object sender, ProgressEventArgs e)
		{
			if (e.Progress == 100)
			{
				// Unregistering first means the processing starts only once, even if 100 is
				// reported again.
				GSE.Project.LoadingEvent.Unregister(_project_LoadingEvent);
				DConv.InvokeOn(GSE.MainForm, (MethodInvoker)delegate
				{
					// Without a DTT license whose result is not Viewer, the run is aborted instead
					// of processed.
					if (GSE.License.DTT && GSE.License.Result != Sumo.Engine.LicenseTypeResult.Viewer)
					{
						// Calls the main form's tab-selection handler directly, as if the user had
						// switched tabs.
						GSE.MainForm.tc_TabPageSelected(this, new GUI.Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0,0), 5, GSE.MainForm.tc.SelectedTabIndex, true));
					}
					else
					{
						GSE.Logger.LogInfo("AUTOCOMPILE", "This feature requires a non-runtime DTT license");
						// The loading window's modal loop still runs here.
						Support.Logging.SumoMessageBox.CloseMainForm();
					}
				});
			}
		}

		public void Save(string directory, HashSet<string> includedFiles)
		{
		}

		public void Load(string directory)
		{

		}
	}
}
