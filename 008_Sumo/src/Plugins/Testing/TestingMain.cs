/*
 * Runs a batch regression test: each queued test-case file is loaded into the main window, built
 * and simulated, and its last result row is compared against a reference TSV, with an HTML report
 * written at the end. Execute queues the files and starts a background thread that drives the
 * sequence by polling the shared _state field. Engine, builder and project event handlers advance
 * _state and fill in the current TestEntry and its TestRunEntry. Init must run for each loaded
 * project before those events arrive, since it creates the entry they write to. FinishedThisRun
 * sets _testcaseFinished, which releases the thread to save or discard the project and move on.
 * After the last file, the report files are written and the main form is closed.
 */
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FIO = AlriBex.Support;
using GUISettings = Sumo.Support.DataManipulation.SumoSettings.GUISettings;

namespace Sumo.Plugins.Testing
{
	/// <summary>
	/// Plugin that owns the whole test batch; its fields are shared between the test thread and the
	/// event handlers, with plain bool flags used as signals between them.
	/// </summary>
	class TestingMain : ISumoPlugin
	{
		private MainForm			_mainform;
		private BasicProject		_project;

		/// <summary>
		/// True only while the test thread runs; most handlers return early when it is false, so
		/// outside a batch they change nothing.
		/// </summary>
		bool _running = false;
		/// <summary>
		/// One stopwatch is reused for every timing: Init-to-loaded gives load time,
		/// loaded-to-model-loaded gives build time, and cold start to simulation finished gives run
		/// time.
		/// </summary>
		private Stopwatch _sw = new Stopwatch();

		private List<TestEntry> _testentries = new List<TestEntry>();
		private List<SumoTestFileEntry> _sumofiles = new List<SumoTestFileEntry>();
		private TestEntry _currentEntry;  // one project
		private TestRunEntry _currentRun; // one run
		private SumoTestFileEntry _currentTest;

		/// <summary>
		/// Set by FinishedThisRun; the test thread polls it to know the current file is done.
		/// </summary>
		private bool _testcaseFinished = false;

		/// <summary>
		/// Makes Init register the engine handlers only once across all projects, so later projects
		/// do not add duplicate subscriptions.
		/// </summary>
		bool _describedToEngine = false;
		Thread _overThread;
		private bool _saved;

		private int _successfulTests = 0;
		private int _goodTestValues = 0;

		private bool _tsvdisabled;

		/// <summary>
		/// None and WaitForColdStart both have the value 0, so the thread's check for None also
		/// matches WaitForColdStart, the state Engine_ModelLoaded sets after a successful model
		/// load.
		/// </summary>
		enum TestState { None, WaitForColdStart = 0, WaitForSteady, WaitForSimulationOver, WaitForReadableTSV, Error };
        TestState _state = TestState.None;

		bool _hassteady;

		/// <summary>
		/// Filled by the core-message handler, cleared at each cold start, and appended to Passed
		/// or Running when a run reports errors.
		/// </summary>
		string _coreErrors = ""; // db-s printed during sim

		/// <summary>
		/// Registers default input and output test directories under the local application data
		/// folder; Execute reads these keys back.
		/// </summary>
		public void SetDefaultINI(MixedSettingsMgr settings)
		{
			settings.INI.AddCommentedValue("Testing_InputDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Dynamizu26", "TestInput"), "The directory for test cases");
			settings.INI.AddCommentedValue("Testing_OutputDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Dynamizu26", "TestOutput"), "The directory for test outputs");
		}

		/// <summary>
		/// Subscribes to builder events and core messages for the lifetime of the window; the
		/// handlers stay inert until _running is set.
		/// </summary>
		public void GUILoaded(MainForm mainform)
		{
			_mainform = mainform;

			mainform.Builder.BuildFinished.RegisterPermanent(Builder_BuildFinished);
			mainform.Builder.BuildStarted.RegisterPermanent(Builder_BuildStarted);
			mainform.Builder.BuildError.RegisterPermanent(Builder_BuildError);
			GSE.Engine.CoreMessageArrived.RegisterPermanent(Engine_ModelLoaded);
			GSE.Logger.LogInfo("TESTING", "GUILoaded()");
		}
        

		public void GUIClosing() 
		{
		}

		/// <summary>
		/// Collects core messages whose code starts with "2" as HTML line breaks plus code and
		/// message. Appending stops once the text reaches 100 characters, so the last message added
		/// can push it past that length.
		/// </summary>
		void Engine_ModelLoaded(object sender, CoreMessageEventArgs e)
		{
			if (e.Code.StartsWith("2") && _coreErrors.Length < 100) // something wrong happened while executing!
				_coreErrors += string.Format("<br/>{0} {1}", e.Code, e.Message);
		}

		/// <summary>
		/// Once a test batch has been started, each build first deletes the three saved run-state
		/// files in the project data folder.
		/// </summary>
		void Builder_BuildStarted(object sender, EventArgs e)
		{
			GSE.Logger.LogInfo("TESTING", "EV: build started");
			if (_overThread != null)
			{
				FIO.SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "lastrun.ss"));
				FIO.SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "lastdynamicrun.ss"));
				FIO.SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "laststeadyrun.ss"));
			}
		}

		string _outputpath = "";
		string _inputpath = "";
		/// <summary>
		/// Builds the steady or dynamic input and output paths, queues the test files and starts
		/// the test thread. An empty or null single runs every case found in the input folder;
		/// otherwise only that one file runs.
		/// </summary>
		public void Execute(string single, bool hassteady)
		{
			_single = single;
			_hassteady = hassteady;

			_overThread = new Thread(thread_overThread);
			// Sets invariant culture on the test thread, so culture-sensitive formatting and
			// parsing done on that thread do not depend on the machine's locale.
			_overThread.CurrentCulture = _overThread.CurrentUICulture = CultureInfo.InvariantCulture;
			_sumofiles.Clear();
			_inputpath = GSE.Settings.INI.GetString("Testing_InputDirectory", "");
			_outputpath = GSE.Settings.INI.GetString("Testing_OutputDirectory", "");
			// Both paths gain a fixed subfolder and then "Steady" or "Dynamic", so steady and
			// dynamic batches keep separate inputs and outputs.
			_outputpath = Path.Combine(_outputpath, "Dynamizu");
			_inputpath = Path.Combine(_inputpath, "Dynamizu");
			if (_hassteady)
			{
				_outputpath = Path.Combine(_outputpath, "Steady");
				_inputpath = Path.Combine(_inputpath, "Steady");
			}
			else
			{
				_outputpath = Path.Combine(_outputpath, "Dynamic");
				_inputpath = Path.Combine(_inputpath, "Dynamic");
			}

			if (!Directory.Exists(_inputpath))
				FIO.SumoFileHandler.CreateLocalDirectory(_inputpath, false);
			if (!Directory.Exists(_outputpath))
				FIO.SumoFileHandler.CreateLocalDirectory(_outputpath, false);

			// With no single file given, each direct subfolder of the input path is one test case
			// and every file in it ending in "mizu" is queued; files directly in the input path
			// are not picked up.
			if (string.IsNullOrEmpty(_single))
			{
				DirectoryInfo subfolders = new DirectoryInfo(_inputpath);
				int nSubFolders = 0;
				foreach (DirectoryInfo directory in subfolders.GetDirectories())
				{
					nSubFolders++;
					foreach (FileInfo file in directory.GetFiles("*mizu"))
						_sumofiles.Add(new SumoTestFileEntry(file.FullName, directory.Name));
				}
				GSE.Logger.LogInfo("TESTING", string.Format("Input directory: {0} {1} files in {2} directories", _inputpath, _sumofiles.Count, nSubFolders));
			}
			else
			{
				// For a single file, the name of its parent folder serves as the relative
				// directory, so its outputs land under a subfolder of the same name.
				string folder = new DirectoryInfo(Path.GetDirectoryName(_single)).Name;
				_sumofiles.Add(new SumoTestFileEntry(_single, folder));
				GSE.Logger.LogInfo("TESTING", string.Format("Single Test: {0} {1} files in {2} directories", folder, _sumofiles.Count, 1));
			}

			GSE.Logger.LogInfo("TESTING", "MI: starting overThread");
			_overThread.Start();
		}

		/// <summary>
		/// Body of the test thread. For each queued file it loads the project on the UI thread,
		/// then loops every 100 ms, reacting to _state until FinishedThisRun signals completion. It
		/// then waits for the engine to stop, saves or discards the project, and finally writes the
		/// report and closes the main form.
		/// </summary>
		void thread_overThread()
		{
			_running = true;

			GSE.Logger.LogInfo("TESTING", "OT: overThread started");

			foreach (SumoTestFileEntry path in _sumofiles)
			{
				_currentTest = path;
				string filename = path.FullPath;
				// OpenProjectInNewWindow is forced to "false" only for the synchronous Invoke
				// below and restored right after it, so the test project replaces the current one.
				string oldOpenInNewWindow = GSE.Settings.INI.Values["OpenProjectInNewWindow"];
				GSE.Settings.INI.Values["OpenProjectInNewWindow"] = "false";
				GUISettings.PullExamples = true; // dont register to file open history for now






				// ***** LOADING  *****
				_testcaseFinished = false;
				GSE.Logger.LogInfo("TESTING", "OT: loading " + filename);
				// Invoke blocks until the UI thread has run LoadNewProject; Init and the loading
				// events follow from that call.
				_mainform.Invoke((MethodInvoker)(() => { _mainform.LoadNewProject(this, new StringEventArgs(filename)); }));
				GSE.Settings.INI.Values["OpenProjectInNewWindow"] = oldOpenInNewWindow;
				GSE.Logger.LogInfo("TESTING", "OT: wait for " + filename + " to be tested.");
				FIO.SumoFileHandler.CreateLocalDirectory(Path.Combine(_outputpath, path.RelativeDirectory), false);

				// ok is recreated for each file, so a failure in one case does not carry into the
				// next.
				bool ok = true;
				while (_testcaseFinished == false)
				{
					Thread.Sleep(100);
					// Requires the start button to be enabled before pressing cold start; because
					// of the shared enum value, this branch also fires once Engine_ModelLoaded has
					// set WaitForColdStart.
					if (_state == TestState.None && GSE.Simulate.isb_start.Enabled == true)
					{
						Thread.Sleep(2000); // process all after build finished event
						GSE.Logger.LogInfo("TESTING", "OT: pressing cold start");

						GSE.Logger.LogInfo("TESTING", "SWRESET - cold start");
						_sw.Restart();
						// Runs on the UI thread. When a reference file is missing, the run is
						// marked red but the simulation is still started, so later engine events
						// still advance _state.
						_mainform.Invoke((MethodInvoker)(() =>
						{
							// set up the engine
							if (!FIO.SumoFileHandler.Exists(_currentRun.ReferenceHeaders))
							{
								_currentRun.Passed = "reference headers not found";
								_currentRun.PassedColor = "red";
								ok = false;
							}
							else if (!FIO.SumoFileHandler.Exists(_currentRun.ReferenceTSV))
							{
								_currentRun.Passed = "reference data not found";
								_currentRun.PassedColor = "red";
								ok = false;
							}
							else
								GSE.Engine.SendCommand(string.Format("writetsv \"{0}\" \"{1}\"", _currentRun.ResultTSV, _currentRun.ReferenceHeaders));
							// Turns on engine debug output and solver messages before each run;
							// _coreErrors is emptied so it holds only this run's messages.
							GSE.Engine.SendCommand("set Sumo__Debug 1; set Sumo__SilentSolvers 0; set Sumo__pHSolver_Behav 0;");
							_coreErrors = "";

							if (_hassteady)
								GSE.Simulate.bt_steadyAndDynamic_Click(this, new EventArgs()); // do both cold and hot simulation, 2 runs
							else
								GSE.Simulate.bt_hotstart_Click(this, new EventArgs());
						}));

						GSE.Logger.LogInfo("TESTING", "OT: waiting for the simulation to finish");
						// With steady state enabled, two finish events are expected (steady, then
						// dynamic), so the wait starts at WaitForSteady.
						_state = _hassteady ? TestState.WaitForSteady : TestState.WaitForSimulationOver;
					}
					else if (_state == TestState.WaitForReadableTSV)
					{
						// Waits up to 50 × 100 ms = 5 s for the engine response that sets
						// _tsvdisabled. When Passed was already set at cold start, no response is
						// registered, so this always runs the full 5 s and adds the timeout note.
						for (int i = 0; i < 50 && !_tsvdisabled; i++)
							Thread.Sleep(100);
						if (!_tsvdisabled)
						{
							_currentRun.Notes += " TSV release timeout (5 sec) ";
							ok = false;
						}

						if (!FIO.SumoFileHandler.Exists(_currentRun.ResultTSV))
						{
							_currentRun.Passed = "result data not found";
							_currentRun.PassedColor = "red";
							ok = false;
						}

						// &= on bool evaluates both sides, so CheckTSVValues runs even when ok is
						// false, and its verdict replaces whatever Passed held.
						bool valuesok = ok;
						valuesok &= CheckTSVValues();

						_state = TestState.None;
						FinishedThisRun(ok, valuesok);
					}
					else if (_state == TestState.Error)
					{
						// A steady-state error skips the value check and counts the run as failed.
						_state = TestState.None;
						FinishedThisRun(false, false);
					}
				}

				GSE.Logger.LogInfo("TESTING", "OT: wait for engine shutdown");
				// Waits until the engine has stopped before saving or loading the next project.
				while (GSE.Engine.IsRunning)
					Thread.Sleep(100);

				GSE.Logger.LogInfo("TESTING", "OT: check save");
				// ***** END LOADING *****

				
				
				
				
				
				// ***** SAVING *****
				if (_currentEntry.Save)
				{
					// When loading found no errors, the project is saved as <name>.mmizu into the
					// test's output subfolder. The thread then polls _saved, which
					// _project_SaveFinished sets whether or not the save succeeded.
					Thread.Sleep(1000);
					GSE.Logger.LogInfo("TESTING", "OT: saving");
					if (GSE.CommandLineArguments.SaveMSumo)
						_project.SumoFilePath = Path.Combine(_outputpath, _currentTest.RelativeDirectory, _project.Name + ".mmizu");
					else
						_project.SumoFilePath = Path.Combine(_outputpath, _currentTest.RelativeDirectory, _project.Name + ".mmizu");
					_saved = false;
					_project.SaveFinished.RegisterProject(_project_SaveFinished);
					_mainform.Invoke((MethodInvoker)(() => { _mainform.mi_save_Click(this, new EventArgs()); }));
					while (_saved == false)
						Thread.Sleep(100);
					GSE.Logger.LogInfo("TESTING", "OT: saved.");
				}
				else
				{
					GSE.Logger.LogInfo("TESTING", "OT: no save for you!");
					// A project that failed to load is not saved; both modified flags are cleared
					// instead.
					_project.IsProjectModified = _project.IsPlantModified = false;
				}
				// ***** END SAVING ******


				
				
				
				
				Thread.Sleep(1000);
			}

			// publish html
			GSE.Logger.LogInfo("TESTING", "OT: writing html to " + _outputpath);
			// The header row has seven columns (Name, Loading, an empty one, Building, Run time,
			// Results, Notes), matching the cells emitted by TestEntry.GetTestResultRow.
			using (StreamWriter sw = new StreamWriter(Path.Combine(_outputpath, "testresults.html")))
			{
				sw.WriteLine("<html><head><meta charset=\"UTF-8\"></html>");
				sw.WriteLine("<body><table border=\"1\">");
				sw.WriteLine("<tr><td>Name</td><td>Loading</td><td></td>");
				sw.WriteLine("<td>Building</td><td>Run time</td><td>Results</td><td>Notes</td></tr>");
				foreach (var testentry in _testentries)
					sw.WriteLine(testentry.GetTestResultRow());
				sw.WriteLine("</table></body></html>");
			}
			GSE.Logger.LogInfo("TESTING", "OT: writing tldr.txt to " + _outputpath);
			// Writes three counts as good/successful/total. For example, "3/4/5" means five
			// entries were created, four runs finished successfully and three of those matched the
			// reference values.
			using (StreamWriter sw = new StreamWriter(Path.Combine(_outputpath, "tldr.txt")))
				sw.WriteLine("{0}/{1}/{2}", _goodTestValues, _successfulTests, _testentries.Count);

			// The batch is over, so example pulling is switched off and _running is cleared before
			// the form closes.
			GUISettings.PullExamples = false;
			_running = false;
			GSE.Logger.LogInfo("TESTING", "OT: overThread finished");

			_mainform.Invoke((MethodInvoker)(() => { _mainform.Close(); }));
		}

		/// <summary>
		/// Always records the project, so saving in the test thread uses the latest one. Only
		/// during a batch does it subscribe to loading progress, create a new TestEntry whose run
		/// entry becomes _currentRun, and restart the stopwatch to time loading.
		/// </summary>
		public void Init(BasicProject project)
		{
			_project = project;
			if (_running == false)
				return;

			GSE.Logger.LogInfo("TESTING", "EV: init called");
			if (_describedToEngine == false)
			{
				GSE.Logger.LogInfo("TESTING", "EV: describe to engine");
				_describedToEngine = true;

				GSE.Engine						 	.ModelLoaded			.RegisterPermanent(Engine_ModelLoaded);
				GSE.Engine						 	.SimulationFinished		.RegisterPermanent(Engine_SimulationFinished);
			}

			


			_project							 	.LoadingEvent			.RegisterProject(_project_LoadingEvent);

			_currentEntry = new TestEntry(_project.SumoFilePath);
			_currentRun = _currentEntry.Entry;
			_testentries.Add(_currentEntry);

			
			
			GSE.Logger.LogInfo("TESTING", "SWRESET - INIT");
			_sw.Restart();
		}

		/// <summary>
		/// Sets the flag the test thread polls after requesting a save; e.Succeed is logged but not
		/// checked.
		/// </summary>
		void _project_SaveFinished(object sender, SaveEventArgs e)
		{
			GSE.Logger.LogDebug("SAVE", string.Format("_project_SaveFinished: {0} {1}", e.Succeed, e.Retry));
			_saved = true;
		}

		/// <summary>
		/// Compares the last non-blank data row of the result TSV with that of the reference TSV,
		/// for every column listed in the headers file. It sets Passed and PassedColor on
		/// _currentRun and returns true only if every value is within tolerance. Any exception
		/// marks the run red and appends the message to Notes; for example, an empty TSV makes
		/// ReadLine return null, and the Split that follows throws.
		/// </summary>
		private bool CheckTSVValues()
		{
			try
			{
				using (StreamReader srpath = new StreamReader(_currentRun.ReferenceHeaders))
				using (StreamReader resultsr = new StreamReader(_currentRun.ResultTSV))
				using (StreamReader refsr = new StreamReader(_currentRun.ReferenceTSV))
				{
					// known holds the column names to check, one per non-blank line of the headers
					// file. The two dictionaries map each column name in a TSV header row to its
					// column index; a repeated name keeps its last index.
					List<string> known = new List<string>();
					Dictionary<string, int> _referenceheaders = new Dictionary<string, int>();
					Dictionary<string, int> _resultheaders = new Dictionary<string, int>();

					// load checkable headers
					string line;
					// The first ReadLine of each TSV reads its header row; the later loops read
					// only data rows.
					while ((line = srpath.ReadLine()) != null)
					{
						if (string.IsNullOrWhiteSpace(line))
							continue;
						known.Add(line.Trim());
					}
					srpath.Close();

					// load reference headers
					line = refsr.ReadLine();
					string[] parts = line.Split('\t');
					for (int i = 0; i < parts.Length; i++)
						_referenceheaders[parts[i]] = i;

					// load result headers
					line = resultsr.ReadLine();
					parts = line.Split('\t');
					for (int i = 0; i < parts.Length; i++)
						_resultheaders[parts[i]] = i;

					// compare headers
					bool headermatchok = false;
					// headermatchok becomes true when a checked column is missing from either TSV;
					// the first missing one is reported.
					foreach (string path in known)
					{
						if (!_referenceheaders.ContainsKey(path))
						{
							_currentRun.PassedColor = "red";
							_currentRun.Passed = path + " is missing from reference tsv";
							headermatchok = true;
							break;
						}
						if (!_resultheaders.ContainsKey(path))
						{
							_currentRun.PassedColor = "red";
							_currentRun.Passed = path + " is missing from result tsv";
							headermatchok = true;
							break;
						}
					}
					if (headermatchok)
					{
						refsr.Close();
						resultsr.Close();
						return false;
					}

					// load result tsv
					string resultLastLine = "a", refLastLine = "a";
					// Only the last non-blank line survives each loop. A file with no data rows
					// leaves "a", so indexing any column past 0 throws and lands in the catch.
					while ((line = resultsr.ReadLine()) != null)
					{
						if (string.IsNullOrWhiteSpace(line))
							continue;
						resultLastLine = line;
					}

					// load reference tsv
					while ((line = refsr.ReadLine()) != null)
					{
						if (string.IsNullOrWhiteSpace(line))
							continue;
						refLastLine = line;
					}

					refsr.Close();
					resultsr.Close();

					string[] result = resultLastLine.Split('\t');
					string[] reference = refLastLine.Split('\t');

					// The first column is taken as the stop time; a mismatch only adds a note and
					// does not fail the run.
					if (reference[0] != result[0])
						_currentRun.Notes += " Stop Time mismatch ";

					List<ErrorousData> eds = new List<ErrorousData>();
					foreach (string path in known)
					{
						bool ok = true;
						// Reference and result values are looked up by header name, so the two
						// files may order their columns differently.
						double referenceValue = SumoConverter.ToDouble(reference[_referenceheaders[path]]);
						double valueValue = SumoConverter.ToDouble(result[_resultheaders[path]]);

						if (double.IsNaN(referenceValue))
						{
							_currentRun.Passed = "Reference " + path + " is NaN";
							_currentRun.PassedColor = "red";
							return false;
						}
						if (double.IsNaN(valueValue))
						{
							_currentRun.Passed = "Result " + path + " is NaN";
							_currentRun.PassedColor = "red";
							return false;
						}

						// pH columns fail when the values differ by 0.1 or more. Other columns
						// fail only when both the ratio, in either direction, is at least 1.1 and
						// the absolute difference is at least 0.3. Example: reference 10 and
						// result 11.2 give ratio 1.12 and difference 1.2, so it fails; reference
						// 0.1 and result 0.2 give ratio 2 but difference 0.1, so it passes.
						if (path.EndsWith("__pH") || path.Contains("__pH("))
						{
							if (Math.Abs(referenceValue - valueValue) >= 0.1)
							{
								ok = false;
								eds.Add(new ErrorousData(path, referenceValue, valueValue));
							}
						}
						else
						{
							// max diff: diff = currentvalue / reference

							if (referenceValue / valueValue >= 1.1 || valueValue / referenceValue >= 1.1)
							{
								if (Math.Abs(referenceValue - valueValue) >= 0.3)
								{
									ok = false;
									eds.Add(new ErrorousData(path, referenceValue, valueValue));
								}
							}
						}
						GSE.Logger.LogInfo("TESTING", string.Format("{0} result: {1} ref: {2} ok: {3}", path, valueValue, referenceValue, ok));
					}
					// With no failing column the run is "OK". Otherwise Passed becomes an HTML
					// table with one row per failing column, sorted largest error first by
					// ErrorousData.CompareTo.
					if (eds.Count == 0)
					{
						_currentRun.Passed = "OK";
						_currentRun.PassedColor = "green";
						return true;
					}
					else
					{
						eds.Sort();
						_currentRun.Passed = string.Format("<table border=\"0\"><tr><th>Symbol</th><th>Test Result</th><th>Reference</th></tr>{0}</table>", string.Join("", eds));
						_currentRun.PassedColor = "red";
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				_currentRun.Passed = "Exception";
				_currentRun.PassedColor = "red";
				_currentRun.Notes += " " + ex.Message + " ";
				return false;
			}
		}

		/// <summary>
		/// Advances the state machine when the engine finishes a simulation. The steady phase
		/// either moves on to WaitForSimulationOver or fails with Error. The final phase records
		/// the run time and colour and asks the engine to write the result TSV.
		/// </summary>
		void Engine_SimulationFinished(object sender, EventArgs e)
		{
			if (_state == TestState.WaitForSteady)
			{
				GSE.Logger.LogInfo("TESTING", "EV: steady state over");
				// Records the composite solver's last result in the notes after every steady
				// phase, whether or not it raised errors.
				_currentRun.Notes += " Sumo__CompositeSolver_LastResult: " + SumoConverter.ToString(GSE.Engine.GetCurrentValue("Sumo__CompositeSolver_LastResult")) + " ";
				if (!GSE.Engine.ErrorousRun)
				{
					_state = TestState.WaitForSimulationOver;
					if (GSE.Engine.WarningousRun)
						_currentRun.RunningColor = "yellow";
				}
				else
				{
					GSE.Logger.LogInfo("TESTING", "EV: steady state is errorous");
					_currentRun.Passed = "Steady state raised errors." + _coreErrors;
					_currentRun.PassedColor = "red";
					_currentRun.RunningColor = "red";
					// Asks for a TSV write even on a steady-state error; the test thread then
					// takes the Error branch and does not read it.
					GSE.Engine.SendCommand("writetsv");
					_state = TestState.Error;
				}
			}
			else if (_state == TestState.WaitForSimulationOver)
			{
				GSE.Logger.LogInfo("TESTING", "EV: simulation finished");
				GSE.Logger.LogInfo("TESTING", "SWSTOP - SIMFINISHED");
				// _tsvdisabled is reset before the request, so only the response to this run's
				// writetsv can release the test thread.
				_tsvdisabled = false;
				_state = TestState.WaitForReadableTSV;
				_sw.Stop();
				_currentRun.Running = _sw.Elapsed.ToString();
				// The write is requested only while Passed is still "N/A", meaning no missing
				// reference was reported at cold start.
				if (_currentRun.Passed == "N/A")
				{
					GSE.Engine.AddResponse("530047", () => { _tsvdisabled = true; });
					GSE.Engine.SendCommand("writetsv");
				}
				// Errors colour the run red and append the collected core messages. Otherwise the
				// colour is set only if still white, so a yellow from the steady phase is kept.
				if (GSE.Engine.ErrorousRun)
				{
					_currentRun.RunningColor = "red";
					_currentRun.Running += _coreErrors;
				}
				else if (_currentRun.RunningColor == "white")
				{
					if (GSE.Engine.WarningousRun)
						_currentRun.RunningColor = "yellow";
					else
						_currentRun.RunningColor = "green";
				}
			}
			else
				GSE.Logger.LogInfo("TESTING", "EV: unplanned simulation finish");
		}

		/// <summary>
		/// The single completion point for a test file, called from the thread or from handlers. A
		/// run counts as successful only when successful is true, and counts towards good values
		/// only when valuesok is also true.
		/// </summary>
		private void FinishedThisRun(bool successful, bool valuesok)
		{
			if (successful)
			{
				_successfulTests++;
				if (valuesok)
					_goodTestValues++;
			}
			GSE.Logger.LogInfo("TESTING", "FTR: successful: " + successful);

			GSE.Logger.LogInfo("TESTING", "FTR: testcase finished");
			// lasttest.txt is overwritten on each call, so it always holds the row of the most
			// recent finished entry.
			using (StreamWriter sw = new StreamWriter(Path.Combine(_outputpath, "lasttest.txt")))
				sw.WriteLine(_currentEntry.GetTestResultRow());
			// Set only after lasttest.txt is written, so the thread does not move on while this
			// entry is still being recorded.
			_testcaseFinished = true;
		}

		string _single;

		/// <summary>
		/// Acts only at 100% progress, and unsubscribes right away so the next project's loading
		/// does not reach this handler. It records load time and load errors, collects the model
		/// options text, and either opens the build tab or finishes the entry as failed.
		/// </summary>
		public void _project_LoadingEvent(object sender, ProgressEventArgs e)
		{
			if (e.Progress == 100)
			{
				bool proceeed = true;
				GSE.Logger.LogInfo("TESTING", "EV: project loaded");
				_project.LoadingEvent.Unregister(_project_LoadingEvent);
				_currentEntry.Name = _project.SumoFilePath;

				GSE.Logger.LogInfo("TESTING", "SWSTOP - PROJECTLOADED");
				_sw.Stop();

				_currentEntry.Loading = _sw.Elapsed.ToString();
				_currentEntry.LoadingColor = "green";

				// check for errors
				_currentEntry.Save = true;
				// The first error stops the scan and disables saving; warnings only turn the
				// loading cell yellow.
				foreach (var error in _project.ErrorManager.ErrorsList)
				{
					if (error.ErrorType == Logic.Projects.BasicErrorTypes.Error)
					{
						_currentEntry.LoadingColor = "red";
						_currentEntry.Loading = error.ErrorMessage;
						_currentEntry.Entry.Notes = error.SuggestionMessage;
						_currentEntry.Save = false;
						proceeed = false;
						break;
					}
					else if (error.ErrorType == Logic.Projects.BasicErrorTypes.Warning)
					{
						_currentEntry.LoadingColor = "yellow";
						_currentEntry.Save = true;
					}
				}

				_project.IsPlantModified = true;

				GSE.Logger.LogInfo("TESTING", "SWRESET - EV-PL");
				_sw.Restart();
				GSE.Logger.LogInfo("TESTING", "EV-PL: build project");

				// ModelOptions builds a slash-separated summary: the global model name, the
				// selected symbol of each option from index 1 on, then "Fast" or "Accurate". For
				// example, "M/A/B/Fast".
				_currentEntry.ModelOptions = _project.Plant.GlobalModel.Name;
				GSE.Logger.LogDebug("TESTING", "EV-PL: BP-A");
				for (int i = 1; i < GSE.ModelSetup.ModelOptions.List.Count; i++)
				{
					GSE.Logger.LogDebug("TESTING", string.Format("EV-PL: BP-B-{0}", i));
					var option = GSE.ModelSetup.ModelOptions.List[i];
					// An option with nothing selected ends the scan and marks loading red, so the
					// project is neither built nor saved.
					if (option.Selected == null)
					{
						_currentEntry.LoadingColor = "red";
						_currentEntry.Loading = "Condition cannot be fulfilled for " + option.Name;
						_currentEntry.Save = false;
						proceeed = false;
						break;
					}
					_currentEntry.ModelOptions += "/" + option.Selected.Symbol;
				}
				_currentEntry.ModelOptions += "/" + (GSE.Simulate.isb_start.Pressed[5] ? "Fast" : "Accurate");
				GSE.Logger.LogDebug("TESTING", "EV-PL: BP-C");
				// Opens the tab at index 5 on the UI thread; on failure the entry is finished at
				// once instead of waiting for a build.
				if (proceeed)
				{
					GSE.Logger.LogDebug("TESTING", "EV-PL: BP-D-1");
					_mainform.Invoke((MethodInvoker)(() => { _mainform.tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new System.Drawing.Point(0, 0), 5, 0, false)); }));
				}
				else
				{
					GSE.Logger.LogDebug("TESTING", "EV-PL: BP-D-2");
					FinishedThisRun(false, false);
				}
			}
		}


		/// <summary>
		/// A build error ends the current entry as failed, putting the build state in the building
		/// cell and the error text in the results cell.
		/// </summary>
		void Builder_BuildError(object sender, BuildErrorArgs e)
		{
			if (_running == false || _currentEntry == null)
				return;
			GSE.Logger.LogInfo("TESTING", "SWRESET - BUILDERROR");
			_sw.Stop();
			GSE.Logger.LogInfo("TESTING", "EV: build error");
			_currentRun.BuildingColor = "red";
			_currentRun.Building = e.BuildState.ToString();
			_currentRun.Passed = e.Error;
			_currentRun.PassedColor = "red";

			FinishedThisRun(false, false);
		}

		/// <summary>
		/// Only logs; the cold start is triggered by the model-loaded event and the start button,
		/// not by this event.
		/// </summary>
		void Builder_BuildFinished(object sender, BuildFinishedArgs e)
		{
			if (_running == false || _currentEntry == null)
				return;
			GSE.Logger.LogInfo("TESTING", "EV: build finished");
		}

		/// <summary>
		/// Shares its name with the core-message handler above; the two are told apart by argument
		/// type. On success it records the build time, sets the three file paths for the current
		/// test and moves to WaitForColdStart. On failure it finishes the entry at once.
		/// </summary>
		void Engine_ModelLoaded(object sender, ModelLoadedArgs e)
		{
			if (_running == false || _currentEntry == null)
				return;
			GSE.Logger.LogInfo("TESTING", "SWRESET - MODELLOADED");
			_sw.Stop();
			if (e.Success)
			{
				GSE.Logger.LogInfo("TESTING", "EV: model loaded");
				_currentRun.BuildingColor = "green";
				_currentRun.Building = _sw.Elapsed.ToString();
				// Reference and header files are read from the test's input subfolder, while the
				// result TSV goes to the matching output subfolder created by the test thread.
				_currentRun.ReferenceTSV = Path.Combine(_inputpath, _currentTest.RelativeDirectory, "reference.tsv");
				_currentRun.ResultTSV = Path.Combine(_outputpath, _currentTest.RelativeDirectory, "result.tsv");
				_currentRun.ReferenceHeaders = Path.Combine(_inputpath, _currentTest.RelativeDirectory, "tsvheaders.tsv");
				_state = TestState.WaitForColdStart;
			}
			else
			{
				GSE.Logger.LogInfo("TESTING", "EV: model failed to load");
				_currentRun.BuildingColor = "red";
				_currentRun.Building = "ModelLoad";
				FinishedThisRun(false, false);
			}
		}

		/// <summary>
		/// Save and Load are part of the plugin interface and do nothing here.
		/// </summary>
		public void Save(string directory, HashSet<string> includedFiles)
		{

		}

		public void Load(string directory)
		{

		}
	}

	/// <summary>
	/// Holds the build, run and result cells of one report row, with a colour and text for each,
	/// plus the three file paths used by the value check.
	/// </summary>
	class TestRunEntry
	{
		public string BuildingColor { get; set;}
		public string PassedColor { get; set; }
		public string RunningColor { get; set;}

		public string Building { get; set; }
		public string Running { get; set; }
		public string Passed { get; set; }
		public string Notes { get; set; }

		public string ReferenceTSV { get; set; }
		public string ResultTSV { get; set; }
		public string ReferenceHeaders { get; set; }

		/// <summary>
		/// "N/A" in Passed signals that no verdict has been recorded yet; Engine_SimulationFinished
		/// checks for it.
		/// </summary>
		public TestRunEntry()
		{
			BuildingColor = "white";
			Building = "N/A";
			Running = "N/A";
			Passed = "N/A";
			PassedColor = "white";
			RunningColor = "white";
			Notes = "";
		}
		/// <summary>
		/// Emits four table cells (building, run time, result, notes) with no enclosing row tag,
		/// since TestEntry adds that. Text is inserted as-is, so the HTML table that CheckTSVValues
		/// puts into Passed renders as a table.
		/// </summary>
		public string GetTestResultRow()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<td bgcolor=\"");
			sb.Append(BuildingColor);
			sb.Append("\"><div>");
			sb.Append(Building);
			sb.Append("</div></td><td bgcolor=\"");
			sb.Append(RunningColor);
			sb.Append("\"><div>");
			sb.Append(Running);
			sb.Append("</div></td><td bgcolor=\"");
			sb.Append(PassedColor);
			sb.Append("\"><div>");
			sb.Append(Passed);
			sb.Append("</div></td><td><div>");
			sb.Append(Notes);
			sb.Append("</div></td>");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Pairs a test file's full path with the name of the folder it came from; that name selects
	/// the input and output subfolders.
	/// </summary>
	class SumoTestFileEntry
	{
		public string RelativeDirectory { get; set; }
		public string FullPath { get; set; }

		public SumoTestFileEntry(string fullpath, string reldir)
		{
			RelativeDirectory = reldir;
			FullPath = fullpath;
		}
	}

	/// <summary>
	/// One failing column, kept so the report can list the worst deviations first.
	/// </summary>
	class ErrorousData : IComparable<ErrorousData>
	{
		public string Symbol;
		public double Reference;
		public double CurrentValue;
		public double Error;
		public ErrorousData(string symbol, double reference, double value)
		{
			Symbol = symbol;
			Reference = reference;
			CurrentValue = value;
			
			// Error is the larger of the two ratios, so deviations above and below the reference
			// are ranked alike; reference 10 with result 5, or with result 20, both give 2.
			Error = Math.Max(Reference / CurrentValue, CurrentValue / Reference);
		}
		public int CompareTo(ErrorousData other)
		{
			// Negating the comparison sorts in descending order of Error.
			return -Error.CompareTo(other.Error);
		}
		public override string ToString()
		{
			return string.Format("<tr><td>{0}</td><td style=\"padding-left:10px; padding-right:10px\">{1}</td><td>{2}</td></tr>", Symbol, CurrentValue, Reference);
		}
	}

	/// <summary>
	/// One report row per loaded project: its name, load result and model options, plus the run
	/// entry that the handlers fill in.
	/// </summary>
	class TestEntry
	{
		public string Name { get; set; }
		public string LoadingColor { get; set; }
		public string Loading { get; set; }
		public TestRunEntry Entry { get; private set; }
		public bool Save { get; set; }
		public string ModelOptions { get; set; }
		public TestEntry(string name)
		{
			Name = name;
			Save = false;
			LoadingColor = "white";
			Loading = "N/A";
			Entry = new TestRunEntry();
		}
		public string GetTestResultRow()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<tr><td>");
			// Backslashes in the path are doubled so the path survives inside the JavaScript
			// string of the alert; the cell shows the file name and the model options.
			sb.Append(string.Format("<div onclick=\"alert('{0}');\">{1}<br/>{2}</div>", Name.Replace("\\", "\\\\"), Path.GetFileName(Name), ModelOptions));
			sb.Append("</td><td bgcolor=\"");
			sb.Append(LoadingColor);
			sb.Append("\"><div>");
			sb.Append(Loading);
			sb.Append("</div></td><td></td>");
			sb.Append(Entry.GetTestResultRow());
			sb.Append("</tr>");

			return sb.ToString();
		}
	}
}
