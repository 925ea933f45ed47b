using System;
using System.Collections.Generic;
using System.IO;
using Sumo.Logic.Projects.V1;
using AlriBex.Support;
using Sumo.Support.Conversion;
using Loading = Sumo.Support.DataManipulation.Constants.Loading;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     The BasicProjectFactory is used to build <see cref="BasicProject"/>
    /// </summary>
    internal class BasicProjectFactory
    {
        private BasicProjectErrorManager _basicProjectErrorManager;

        /// <summary>
        ///     Gets or sets the project error manager.
        ///     Warning : changing this setting will lose all the errors
        /// </summary>
        /// <value> The project error manager. </value>
        public BasicProjectErrorManager ProjectErrorManager
        {
            get
            {
                return _basicProjectErrorManager;
            }
            set
            {
                // Replaces the manager outright, so errors collected in the old one are not
                // carried over. Create calls Clear on it directly and needs a non-null manager;
                // Clear on the factory tolerates null.
                SetProjectErrorManager(value);
            }
        }

        /// <summary>
        ///     Gets or sets the default project version.
        /// </summary>
        /// <value> The default project version. </value>
        public string DefaultProjectVersion { get; set; }

        private BasicProjectPackager _packager = new BasicProjectPackager();

        private List<BasicProject> _extractedProjects = new List<BasicProject>();

        public BasicProjectFactory()
        {
            _basicProjectErrorManager = new BasicProjectErrorManager();
        }

        /// <summary>
        ///     Creates the specified name.
        /// </summary>
        /// <param name="name"> The name. </param>
        /// <returns>
        /// </returns>
        /// <exception cref="IOException">Project can not be properly created.</exception>
        public virtual BasicProject Create(string name)
        {
            // The manager is emptied on every Create, so afterwards it holds only the errors from
            // this creation.
            _basicProjectErrorManager.Clear();
            // Create
            BasicProject newProject = CreateDefaultProject();
            if (newProject == null)
            {
                return null;
            }

            // A failed creation becomes an IOException; any errors the project reported stay in
            // the error manager for the caller to read.
            if (!newProject.Create(name, null, _basicProjectErrorManager))
            {
                throw new IOException("Project can not be properly created.");
            }

            // Tracked so Clear can wipe its data folder later. Only Create passes the project to
            // GSE.SetProject; Open does not.
            _extractedProjects.Add(newProject);
            GSE.SetProject(newProject);
            return newProject;
        }

        /// <summary>
        ///     <see cref="Open(string, Sumo.Logic.Projects.V1.BasicProject)">
        ///         related doc
        ///     </see>
        ///     <param name="projectFilePath"> Path of the project files </param>
        ///     <return>The opened <see cref="BasicProject">BasicProject</see></return>
        /// </summary>
        public virtual BasicProject Open(string projectFilePath, BasicProject projectforloading)
        {
            // projectforloading is used here and in Load without a null check, so callers must
            // pass one. Every failure path raises "Load aborted" with LoadingFinished so the
            // loading progress is always closed.
            if (!SumoFileHandler.Exists(projectFilePath))
            {
                projectforloading.Ev_LoadingEvent("Load aborted", Loading.LoadingFinished);
                return null;
            }
            // Load
            BasicProject newProject = Load(projectFilePath, projectforloading);
            // Load returns null only when extraction failed, and the packager has already logged
            // the exception by then.
            if (newProject == null)
            {
                GSE.Logger.LogError("PROJECT", "Error during instantiate project");
                if (projectforloading != null) { projectforloading.Ev_LoadingEvent("Load aborted", Loading.LoadingFinished); }
                return null;
            }
            // Open
            if (!newProject.Open(projectFilePath, _basicProjectErrorManager))
            {
                if (projectforloading != null) { projectforloading.Ev_LoadingEvent("Load aborted", Loading.LoadingFinished); }
                return null;
            }
            bool isOldProject = newProject.Version != "1";

            // Unlike Create, the error manager is not cleared before Open, so errors from earlier
            // calls stay alongside the new ones.
            _extractedProjects.Add(newProject);
            return newProject;
        }

        /// <summary>
        ///     extracts the data from a sumo file.
        /// </summary>
        /// <param name="projectFilePath"> The sumo file. </param>
        /// <param name="projectforloading"> The project for loading. </param>
        /// <exception cref="Exception">Extraction failed</exception>
        public virtual void ExtractData(string projectFilePath, BasicProject projectforloading)
        {
            // Unlike Load, this always extracts, even into a folder that already holds files, and
            // turns a failed extraction into an exception.
            projectforloading.Ev_LoadingEvent("Extracting data", Loading.ExtractDataStart);
            if (!_packager.ExtractArchive(projectFilePath, projectforloading.ProjectDataPath, projectforloading))
            {
                throw new Exception("Extraction failed");
            }
        }

        /// <summary>
        ///     Loads the specified Sumo file and sets it up for
        /// </summary>
        /// <exception cref="Exception">Problem while restoring project content from file;</exception>
        /// <param name="projectFilePath"> The project file path. </param>
        /// <param name="projectforloading"> The project for loading. </param>
        /// <returns>
        /// </returns>
        protected virtual BasicProject Load(string projectFilePath, BasicProject projectforloading)
        {
            projectforloading.Ev_LoadingEvent("Generating Project directory", Loading.CreateProjectDirectory);

            string projectDataPath = projectforloading.ProjectDataPath;
            // An existing extracted copy is reused as it is. Only top-level files count, so a
            // folder that holds only subfolders is extracted again.
            if (!Directory.Exists(projectDataPath) || Directory.GetFiles(projectDataPath).Length == 0)
            {
                projectforloading.Ev_LoadingEvent("Extracting data", Loading.ExtractDataStart);
                if (!_packager.ExtractArchive(projectFilePath, projectforloading.ProjectDataPath, projectforloading))
                {
                    return null; // error has already been reported
                }
            }

            string sumoName = Path.GetFileNameWithoutExtension(projectFilePath);
            // The project returned is the same instance that was passed in; no new project is
            // built.
            BasicProject newProject = projectforloading;
            // Must run before the EncryptedPlantwide check below, because it may delete the
            // plant-wide file or copy the standard template in its place.
            HackToChangeOldPlantWideTemplate(newProject, newProject.GetPlantWideCodeFilePathInvariant());

            projectforloading.Ev_LoadingEvent("Setting Data path", Loading.SetDataPath);

            newProject.SetProjectDataPath(projectDataPath);

            // Ends up true exactly when the plant-wide code file exists after the template step
            // above.
            newProject.EncryptedPlantwide = true;
            if (!File.Exists(newProject.GetPlantWideCodeFilePathInvariant()))
            {
                newProject.EncryptedPlantwide = false;
            }

            return newProject;
        }

        /// <summary>
        /// Deletes the project's plant-wide code file when it matches one of the listed files,
        /// then, if no plant-wide file is left, installs the standard class template and marks the
        /// plant as modified.
        /// </summary>
        private void HackToChangeOldPlantWideTemplate(BasicProject project, string filename)
        {
            if (!SumoFileHandler.Exists(filename)) { return; }
            // A file counts as a match only when its MD5 and its byte size both agree with one
            // listed pair. && binds tighter than ||, so each hash is tied to its own size.
            string md5 = DConv.MD5ofFile(filename);
            long size = new FileInfo(filename).Length;
            //Hack to fix previous template which crashes with more than one wrong update and hack of other kind
            if (md5 == "77d8a3b2b5a65249685545112efb844f" && size == 14066 || md5 == "6162582eb8902ba3ea2f1149f61f6bca" && size == 11533 || md5 == "1d60c41cf43deb6e44ab2dc2674a669a" && size == 15341 || md5 == "e03c064743976ec2eb6f6bfe8868a55c" && size == 11992 || md5 == "db86adba476c4ac2d83f0a8251033c75" && size == 12026 || md5 == "e1aebe802c7f02d0dfdd4749edccb499" && size == 55381 || md5 == "949fe9f34b6dc6144c63c48e723bc420" && size == 55406 || md5 == "928b7d377986a65e9dee5abef76111bf" && size == 55448 || md5 == "62ccb712940b69a0bb623fe6f10a2fde" && size == 56293)
            {
                SumoFileHandler.Delete(filename);
            }

            // Also reached when the file was missing from the start, not only after the deletion
            // above.
            if (!SumoFileHandler.Exists(project.GetPlantWideCodeFilePathInvariant()))
            {
                string standardFilename = GSE.GetClassTemplateFilePath();
                // Overwrites the shared Versioning value with the MD5 of the standard template.
                Support.DataManipulation.Constants.Versioning.PlantwideTemplateMD5 = DConv.MD5ofFile(standardFilename);
                if (SumoFileHandler.Exists(standardFilename)) { project.SetPlantWideCodeFile(standardFilename); }
                // Set whenever no plant-wide file was found, whether or not a template was copied.
                project.IsPlantModified = true;
            }
        }

        /// <summary>
        ///     Save the .sumo file
        /// </summary>
        /// <param name="project"> </param>
        /// <param name="savetype"> Save type (Email or Normal or ...) </param>
        public virtual void Save(BasicProject project, SaveType savetype, bool onSameThread,
            bool autosave, List<string> customToSave, HashSet<string> includedFiles)
        {
            // Autosaves leave SumoFilePath unchanged.
            if (!autosave)
            {
                string newpath = project.SumoFilePath;
                // Normal saves force the .mizu extension by replacing whatever follows the last
                // dot. Example: "plant.sumo" becomes "plant.mizu" and "plant" becomes
                // "plant.mizu". Other save types keep the path as it is.
                if (!newpath.EndsWith(".mizu") && (savetype == SaveType.Normal))
                {
                    int point = newpath.LastIndexOf('.');
                    if (point >= 0) { newpath = newpath.Substring(0, point); }

                    newpath += ".mizu";
                }
                project.SumoFilePath = newpath;
            }

            project.Save(savetype, onSameThread, autosave, customToSave, includedFiles);
        }

        /// <summary>
        ///     Save the .sumo file at the specified location
        /// </summary>
        /// <param name="project"> The project. </param>
        /// <param name="name"> name of the file path or the new project NAME </param>
        /// <param name="savetype"> Save type (Email or Normal or ...) </param>
        public virtual void SaveAs(BasicProject project, string name, SaveType savetype,
            bool onSameThread, bool autosave, List<string> customToSave, HashSet<string> includedFiles)
        {
            if (!autosave)
            {
                // The name becomes the main path for regular saves or the autosave path for
                // autosaves. For regular saves, Save then applies its extension rule.
                project.SumoFilePath = name;
            }
            else
            {
                project.AutoSaveFilePath = name;
            }

            Save(project, savetype, onSameThread, autosave, customToSave, includedFiles);
        }

        /// <summary>
        ///     Closes the specified project.
        /// </summary>
        /// <param name="project"> The project. </param>
        public virtual void Close(BasicProject project)
        {
            if (project != null)
            {
                project.Close();
                // Once it is out of the tracked list, Clear no longer wipes this project's data
                // folder. A null project is ignored.
                _extractedProjects.Remove(project);
            }
        }

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        public virtual void Clear()
        {
            // Wipes the data folder of every project created or opened and not yet closed, then
            // forgets those projects and their errors.
            foreach (BasicProject proj in _extractedProjects)
            {
                BasicProject.ClearFolder(proj.ProjectDataPath);
            }
            _extractedProjects.Clear();
            if (ProjectErrorManager != null) { ProjectErrorManager.Clear(); }
        }

        /// <summary>
        ///     Creates the default project.
        /// </summary>
        /// <returns>
        /// </returns>
        private BasicProject CreateDefaultProject()
        {
            return new BasicProject();
        }

        /// <summary>
        ///     Creates the actual project. <see cref="CreateDefaultProject">related doc</see>
        /// </summary>
        /// <returns>default project</returns>
        private BasicProject CreateProject()
        {
            return new BasicProject();
        }

        /// <summary>
        ///     Creates the project for loading. A project that is on loading an empty project.
        /// </summary>
        /// <returns>
        /// </returns>
        public BasicProject CreateProjectForLoading()
        {
            // Goes through Create, so the error manager is cleared and the project is tracked and
            // passed to GSE.SetProject.
            return Create("loading");
        }

        /// <summary>
        ///     Sets the project error manager.
        /// </summary>
        /// <param name="errorManager"> The error manager. </param>
        public void SetProjectErrorManager(BasicProjectErrorManager errorManager)
        {
            _basicProjectErrorManager = errorManager;
        }

        public void CreateFolderStructure(string directory)
        {
            // An existing directory goes through BasicProject.ClearFolder before it is created
            // again.
            if (Directory.Exists(directory)) { BasicProject.ClearFolder(directory); }

            try { SumoFileHandler.CreateLocalDirectory(directory, true); }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
                // Logs the failure and rethrows it as an ApplicationException with the original as
                // its inner exception.
                throw new ApplicationException(String.Format("Unable to create project structure in '{0}' for project.", directory), ex);
            }
        }
    }
}
