#region using

using System;
using System.Collections.Generic;
using System.IO;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using UndoManagerPayload = Sumo.Support.DataManipulation.Constants.UndoManager;

#endregion using

namespace Sumo.Logic.Projects.V1
{
	internal class BasicProject : BasicProjectPackager, IDisposable
	{
		protected ICommand _dummy = new DummyCommand();

		protected string _sumoFilePath = null;
		protected ICommand _lastsaved;

        protected ICommand _lastbuilt;
		protected BasicProjectSerializer _saver = null;

		private string _name = "";
        protected bool _autosave = false;
        private bool _disposed;

        public string Name
		{
			get { return _name; }
			// Strips whatever matches the autosave suffix, so opening an autosaved file gives the
			// same project name as the original.
			set { _name = Sumo.Support.DataManipulation.Constants.Loading.AutosaveSuffix.Replace(value, ""); }
		}

		public HashSet<string> SystemCodeMD5Check { get; private set; } = new HashSet<string>();

		// CHANGE: Plant Layout users want to remember layout panel sizes and restore them after opening a project.
		//         Such a setting is considered project dependent data.
		public float HorizontalSplitterPercentagle { get; set; }

		// CHANGE: Plant Layout users want to remember layout panel sizes and restore them after opening a project.
		//         Such a setting is considered project dependent data.
		public float VerticalSplitterPercentagle { get; set; }

		public string SumoFilePath
		{
			get
			{
				return _sumoFilePath;
			}

			set
			{
				_sumoFilePath = value;
				Name = Path.GetFileNameWithoutExtension(_sumoFilePath);
			}
		}

		public bool EncryptedPlantwide { get; set; }

		public string GetSumoProjectFilePath()
		{
		    return Path.Combine((_autosave ? AutoSaveProjectDataPath : ProjectDataPath), "sumoproject.proj");
		}

		public string GetPlantFilePath()
		{
		    return Path.Combine((_autosave ? AutoSaveProjectDataPath : ProjectDataPath), "sumoproject.plant");
		}

        public string GetParametersExportFilePath()
        {
            return Path.Combine((_autosave ? AutoSaveProjectDataPath : ProjectDataPath), "parameters.txt");
        }

        public string ModelXmlPath { get { return Path.Combine(ProjectDataPath, "sumoproject.xml"); } }
        public string ModelDllPath { get { return Path.Combine(ProjectDataPath, "sumoproject.dll"); } }

        public string GetPlantWideCodeFilePathInvariant()
        {
            return Path.Combine(ProjectDataPath, EncryptedPlantwide ? "plantwide.epc" : "plantwide.xlsx");
        }

        public string GetPlantWideCodeFilePath()
		{
			return Path.Combine((_autosave ? AutoSaveProjectDataPath : ProjectDataPath), EncryptedPlantwide ? "plantwide.epc" : "plantwide.xlsx");
		}

        /// <summary>
        /// Returns the states file for "dynamic", "steady" or "algebraic", and "" for any other
        /// mode. Always under ProjectDataPath, whatever the autosave flag.
        /// </summary>
        public string GetSystemStatesPathInvariant(string mode)
        {
            switch (mode)
            {
                case "dynamic":
                    return Path.Combine(ProjectDataPath, "lastdynamicrun.ss");
                case "steady":
                    return Path.Combine(ProjectDataPath, "laststeadyrun.ss");
                case "algebraic":
                    return Path.Combine(ProjectDataPath, "lastalgebraicrun.ss");
                // "any" looks only at the dynamic and steady files. If neither exists the steady
                // path is returned even though it is missing. On equal write times the dynamic
                // file wins.
                case "any":
                    var dynfile = Path.Combine(ProjectDataPath, "lastdynamicrun.ss");
                    var stdfile = Path.Combine(ProjectDataPath, "laststeadyrun.ss");

                    // use the file that has the newer write time
                    if (!SumoFileHandler.Exists(dynfile))
                        return stdfile;
                    if (!SumoFileHandler.Exists(stdfile))
                        return dynfile;

                    var dynwritetime = new FileInfo(dynfile).LastWriteTime;
                    var stdwritetime = new FileInfo(stdfile).LastWriteTime;
                    return stdwritetime > dynwritetime ? stdfile : dynfile;
            }

            return "";
        }

        public BasicResultsData Results { get; set; }
        public ChartIDStore ChartIDStore { get; private set; } = new ChartIDStore();

        public WorkingTable Plant { get; set; }

        public bool IsProjectModified
        {
            get
            {
                // Dirty-checking compares object references: the project counts as saved only
                // while _lastsaved is the very command the undo manager reports as last executed.
                // A new project has _lastsaved null, so it counts as unmodified until a
                // project-modifying command runs.
                var lastexecuted = UndoManager.Instance.GetLastExecutedInContext(UndoManagerPayload.ProjectModifyingCommand);

                GSE.Logger.LogDebug("GUI_OPERATION", $"Last saved: {_lastsaved?.Message() ?? "(null)"}\nLast executed: {lastexecuted?.Message() ?? "(null)"}");

                // if notes changed, we want to mark it dirty (to save)
                if (GSE.PlantSetup.NotesChanged)
                {
                    GSE.Logger.LogDebug("GUI_OPERATION", "Notes changed, save required");
                    return true;
                }
                if (_lastsaved != lastexecuted)
                {
                    GSE.Logger.LogDebug("GUI_OPERATION", "Save required");
                    return true;
                }

                return false;
            }

            set
            {
                //we force the last saved equals to dummy if we are modifying the plant. load corresponds to setre
                if (value)
                {
                    // _dummy is a private instance that no shown code gives to the undo manager,
                    // so the getter reports modified until the flag is set back to false.
                    _lastsaved = _dummy;
                }
                else
                {
                    // Marking saved also clears the notes flag. Otherwise the notes check above
                    // would keep the project dirty.
                    _lastsaved = UndoManager.Instance.GetLastExecutedInContext(UndoManagerPayload.ProjectModifyingCommand);
                    GSE.PlantSetup.NotesChanged = false;
                }
            }
        }

        public bool IsPlantModified
        {
            // Same reference rule as IsProjectModified, but against plant-modifying commands and
            // the last build.
            get { return _lastbuilt != UndoManager.Instance.GetLastExecutedInContext(UndoManagerPayload.PlantModifyingCommand); }

            set
            {
                //we force the last built equals to dummy if we are modifying the plant. load corresponds to setre
                if (value)
                {
                    _lastbuilt = _dummy;
                }
                else
                {
                    _lastbuilt = UndoManager.Instance.GetLastExecutedInContext(UndoManagerPayload.PlantModifyingCommand);
                }
            }
        }

        // CHANGE: Default custom text may have changed and the plant needed recalculation. This is added so that
        //         project editor does not recalculation unnecessarily when the custom text has not changed.
        public bool IsCustomTextModified
        {
            get
            {
                var cmd = _lastbuilt as Sumo.GUI.Basic.EquationDefinitions.Commands.SelectVariableChoiceCommand;
                return cmd != null && cmd.HasPendingTextChange();
            }

            // Writes the same _lastbuilt field as IsPlantModified, so setting either flag changes
            // both.
            set
            {
                //we force the last built equals to dummy if we are modifying the plant. load corresponds to setre
                if (value)
                {
                    _lastbuilt = _dummy;
                }
                else
                {
                    _lastbuilt = UndoManager.Instance.GetLastExecutedInContext(UndoManagerPayload.PlantModifyingCommand);
                }
            }
        }

        public string ProjectDataPath { get; set; }

        public BasicProjectErrorManager ErrorManager { get; protected set; }

        public string Version { get; protected set; }

		public AlriBex.Support.Event PlantModified = new AlriBex.Support.Event(false);

		public String PlantwideMD5 { get; set; }

		public String AutoSaveProjectDataPath { get; set; }

        public String AutoSaveFilePath { get; set; }

        public BasicProject()
		{
			Version = "1";
			HorizontalSplitterPercentagle = GSE.Settings.INI.GetFloat("Default_HSplitter", 0f);
			VerticalSplitterPercentagle = GSE.Settings.INI.GetFloat("Default_VSplitter", 0f);
			_lastsaved = null;
		}

		public void OnPlantModified()
		{
			// CHANGE: The plant was modified; since there's no automatic mechanism that checks whether a model has been built,
			//         lets do it here whenever the plant is modified.
			if (GSE.Engine.IsModelLoaded)
			{
				GSE.Engine.UnloadModel();
			}
			PlantModified.Invoke(this, EventArgs.Empty);
		}

		public virtual bool Create(string name, string projectDataPath, BasicProjectErrorManager errorManager)
		{
			// Setting SumoFilePath also rewrites Name, so Name must be assigned after it. Here the
			// empty path first gives an empty Name, which the next line replaces.
			SumoFilePath = string.Empty;
			Name = name;
			ErrorManager = errorManager;
			InitProject();

            if (string.IsNullOrEmpty(projectDataPath))
            {
                ProjectDataPath = GSE.Settings.CreateNewTempDirectory();
            }
            else
            {
                ProjectDataPath = projectDataPath;
            }

            // Deletes everything already in ProjectDataPath. Passing an existing folder to Create
            // wipes its contents.
            CreateFolderStructure(this);
            return true;
        }

		protected virtual void InitProject()
		{
			Plant = GSE.WorkingTable;
			// CHANGE: Create a document instead of new working table.
			Plant.NewDocument(this);

			Results = new BasicResultsData();
		}

		public virtual bool Exists(string projectFilePath)
		{
			if (string.IsNullOrEmpty(projectFilePath)) { return false; }

			return SumoFileHandler.Exists(projectFilePath);
		}

		public virtual bool Open(string projectFilePath, BasicProjectErrorManager errorManager)
		{
			// Both checks return before any state changes, so a failed lookup leaves the current
			// project untouched.
			if (string.IsNullOrEmpty(projectFilePath)) { return false; }
			if (Exists(projectFilePath) == false) { return false; }

			Name = Path.GetFileNameWithoutExtension(projectFilePath);
			SumoFilePath = projectFilePath;
			ErrorManager = errorManager;

            Ev_LoadingEvent("Initializing project", Sumo.Support.DataManipulation.Constants.Loading.InitializeProject);

            InitProject();

            if (!OpenWithLoader(projectFilePath))
			{
				return false;
			}

			return true;
		}

		protected virtual bool OpenWithLoader(string projectFilePath)
		{
			var loader = new BasicProjectSerializer(this);

			if (!loader.Load(this))
			{
				return false;
			}

			return true;
		}

        public String GetSavingPath()
        {
            return _autosave ? AutoSaveProjectDataPath : ProjectDataPath;
        }

		/// <summary>
		/// Tries to save the project and returns true if succeed, false otherwise
		/// </summary>
		public virtual bool Save(SaveType savetype, bool onSameThread, bool autosave, List<string> customToSave, HashSet<string> includedFiles)
        {
            // While this is true, the path getters point at AutoSaveProjectDataPath. The finally
            // block resets it even if saving throws.
            _autosave = autosave;
            var succeed = false;
            try
            {
                // copy plant image
                Sumo.GUI.Basic.Drawingboards.PlantView.ExportPlantImage(Path.Combine(GetSavingPath(), "plant.png"), false, 300, PlantView.PlantImageType.Normal);

                // to export plant image at a size specified by user
                string filename = GSE.CommandLineArguments.ExtraImage;
                if (!string.IsNullOrEmpty(filename))
                {
                    PlantView.ExportPlantImage(Path.Combine(GetSavingPath(), filename), false, GSE.CommandLineArguments.ExtraImageSize, PlantView.PlantImageType.HighRes);
                    // includedFiles must be non-null whenever an extra image name is given on the
                    // command line.
                    includedFiles.Add(filename);
                }

                _saver = new BasicProjectSerializer(this);

                // On a background save, completion and cleanup come through _saver_SaveFinished.
                // On the same thread, the finally block does it.
                if (onSameThread == false)
                {
                    _saver.SaveFinished.RegisterProject(_saver_SaveFinished);
                }

                succeed = _saver.Save(this, savetype, onSameThread, autosave, customToSave, includedFiles);
            }
            catch (Exception e)
            {
                _saver = null;
                GSE.Logger.LogException(e);
                throw;
            }
            finally
            {
                if (onSameThread == true)
                {
                    _saver = null;

                    // Raised even when an exception is being rethrown. In that case succeed is
                    // still false.
                    SaveFinished.Invoke(this, new SaveEventArgs(succeed));
                }
                _autosave = false;
            }

			return succeed;
		}

		private void _saver_SaveFinished(object sender, SaveEventArgs e)
		{
			GSE.Logger.LogDebug("SAVE", "_saver_SaveFinished: " + e.Succeed + " " + e.Retry);


			// Forwarded for every attempt, including failed ones that will be retried.
			SaveFinished.Invoke(this, e);

			// The serializer is kept while a retry is pending, so the handler stays registered for
			// the next attempt.
			if (e.Succeed || !e.Retry)
			{
				_autosave = false;
				_saver.SaveFinished.Unregister(_saver_SaveFinished);
				_saver = null;
			}

		}

		public Event<ProgressEventArgs> LoadingEvent = new Event<ProgressEventArgs>(false);

		public Event<SaveEventArgs> SaveFinished = new Event<SaveEventArgs>(false);

		public void Ev_LoadingEvent(String msg, Int32 progress)
		{
			GSE.Logger.LogDebug("PROJECT", $"Loading Event: {msg} - {progress}");

			LoadingEvent.Invoke(this, new ProgressEventArgs(msg, progress));
		}

		public virtual void Close()
		{
			ClearFolder(ProjectDataPath);
		}

		public virtual void Clear()
		{
		}

		public virtual void CreateFolderStructure(BasicProject project)
		{
			// - check if directory exists
			// - if true delete all content
			if (Directory.Exists(project.ProjectDataPath)) { ClearFolder(project.ProjectDataPath); }

			// - create directory
			try
			{
                SumoFileHandler.CreateLocalDirectory(project.ProjectDataPath, true);
			}
			catch (Exception e)
			{
				throw new ApplicationException($"Unable to create project structure in '{project.ProjectDataPath}' for project '{project.Name}'.", e);
			}
		}

		public virtual void SetProjectDataPath(string projectDataPath)
		{
			this.ProjectDataPath = projectDataPath;
		}

		public virtual void SetPlantWideCodeFile(string filePath)
		{
			// An empty or missing source leaves PlantwideMD5 unchanged.
			if (string.IsNullOrEmpty(filePath) || !SumoFileHandler.Exists(filePath)) { return; }

			try
			{
				// Always copies into ProjectDataPath, never the autosave folder, and overwrites
				// any existing file. The hash is taken from the source file.
				SumoFileHandler.Copy(filePath, GetPlantWideCodeFilePathInvariant(), true);
				PlantwideMD5 = DConv.MD5ofFile(filePath);
			}
			catch (Exception e1)
			{
				GSE.Logger.LogError("PROJECT", $"Error while copying plant wide code file from: {filePath} to {GetPlantWideCodeFilePathInvariant()}. Reason: {e1.Message}");
				GSE.Logger.LogException(e1);
				// CHANGE: Handle situation where file opening fails.
				PlantwideMD5 = "";
			}
		}

		public static void ClearFolder(string path)
		{
			var retry = 0;

			// change the current directory to the install path to allow deleting the folder
			// with the files in it, as the folder is the one that needs deleting
			Directory.SetCurrentDirectory(GSE.Settings.InstallPath);

			// At most three delete attempts, with 100 ms of sleep after each failure, including
			// the last. A folder that does not exist ends the loop at once.
			while (retry < 3)
			{
				try
				{
					if (Directory.Exists(path) == false) { break; }

					// CHANGE: Allow deleting the folder even though there are files in it.
					SumoFileHandler.DeleteDirectory(path, true);
					// Any value of 3 or more ends the loop. This marks success.
					retry = 999;
				}
				catch (Exception e)
				{
					GSE.Logger.LogException(e);
					// CHANGE: Add some wait time because reason of failure may be that files have just been
					//         created by a loader and the file handles have not yet been closed.
					retry++;
					if (retry < 3) { GSE.Logger.LogDebug("PROJECT", $"Close project failed. Retry ({retry}) in 0.1 sec"); }
					else { GSE.Logger.LogDebug("PROJECT", $"Close project failed. No more retries"); }
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Deletes the project data folder only on an explicit Dispose call.
					ClearFolder(ProjectDataPath);
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Support
	}
}
