/*
 * Loads a project file into the main window on a worker thread and saves it back through normal,
 * save-as and crash paths. Loading first extracts the project data and offers to copy custom
 * process-code attachments into the third configured process-code root. If any are copied, it
 * relaunches the program. Otherwise it opens the project, fills tabs and charts, records
 * system-code and plant-wide changes as issues, loads or discards the compiled model DLL, lets
 * plugins load and offers a newer autosave, with UI work sent through Invoke. Saving uses
 * SaveState as a busy flag together with SetSaveEnabled. save falls back to saveAs for unsaved or
 * read-only projects, and every plugin adds its extra files before the project factory writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Sumo.Logic.Projects;
namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        #region Project flow methods

        /// <summary>
        /// Walks the attachment tree depth-first and adds one entry to lst for every file found.
        /// Each entry is paired with the matching file under a process-code root, if there is one.
        /// Spreadsheet, ini and epc files are searched in every configured root in order, and the
        /// first root holding the same relative path wins. Any other file is looked up only under
        /// target_pci.
        /// </summary>
        private void CheckAttachedProcessCode_Rec(string sourceDirectory, DirectoryInfo di, List<Logic.Projects.CustomCodeFileInfo> lst, AlriBex.Support.ProcessCodeInfo target_pci)
        {
            foreach (FileInfo f in di.GetFiles())
            {
                // The +1 skips the separator after the root, so root "X\Process Code" and file
                // "X\Process Code\sub\a.txt" give "sub\a.txt". This relies on sourceDirectory
                // having no trailing separator, as the Path.Combine result passed by
                // CheckAttachedProcessCode has none.
                string relativePath = f.FullName.Substring(sourceDirectory.Length + 1);
                string ext = f.Extension;
                AlriBex.Support.ProcessCodeInfo sourcePath_pci = null;
                FileInfo sourceCode = null;
                // The extension comparison is exact and case-sensitive, so ".XLSX" falls to the
                // target-only branch below.
                if (ext == ".xlsx" || ext == ".xlsm" || ext == ".ini" || ext == ".epc")
                {
                    foreach (AlriBex.Support.ProcessCodeInfo e in GSE.Settings.ProcessCodes)
                    {
                        string tmp = Path.Combine(e.Path, relativePath);
                        if (AlriBex.Support.SumoFileHandler.Exists(tmp))
                        {
                            sourcePath_pci = e;
                            sourceCode = new FileInfo(tmp);
                            break;
                        }
                    }
                }
                else
                {
                    string tmp = Path.Combine(target_pci.Path, relativePath);
                    if (AlriBex.Support.SumoFileHandler.Exists(tmp))
                    {
                        sourcePath_pci = target_pci;
                        sourceCode = new FileInfo(tmp);
                    }
                }
                // The entry is added even when no counterpart was found, in which case sourceCode
                // and sourcePath_pci stay null.
                lst.Add(
                    new Logic.Projects.CustomCodeFileInfo(relativePath, f, sourceCode, sourcePath_pci, true)
                );
            }
            // Subdirectories are visited after the files of the current directory, so a folder's
            // own files come before those of its subfolders in lst.
            foreach (DirectoryInfo e in di.GetDirectories())
            {
                CheckAttachedProcessCode_Rec(sourceDirectory, e, lst, target_pci);
            }
        }

        /// <summary>
        /// Returns true only after at least one selected attachment has been copied into the target
        /// root. It returns false with nothing copied when the command-line flag says to ignore
        /// attachments, when the project has no "Attachments\Process Code" folder, when that folder
        /// holds no files, when the dialog is cancelled or when nothing is selected.
        /// </summary>
        private bool CheckAttachedProcessCode()
        {
            if (GSE.CommandLineArguments.IgnoreCustomAttachments)
                return false;
            // Check if the project contains attachments
            string attachDir = Path.Combine(_currentProject.ProjectDataPath, "Attachments", "Process Code");
            if (!Directory.Exists(attachDir))
                return false;

            // The third configured process-code entry is the copy target, so at least three
            // entries must be configured for this indexing to succeed.
            AlriBex.Support.ProcessCodeInfo target_pci = GSE.Settings.ProcessCodes[2];
            List<Logic.Projects.CustomCodeFileInfo> lst = new List<Logic.Projects.CustomCodeFileInfo>();
            // The same path is passed as both root and start directory, so relative paths are
            // measured from the attachment folder itself.
            CheckAttachedProcessCode_Rec(attachDir, new DirectoryInfo(attachDir), lst, target_pci);

            if (lst.Count == 0)
                return false;

            var csf = new Logic.Projects.CustomCodeSelectionForm();
            csf.AddOpenInfoToSTV(lst, target_pci);
            csf.SetTitleAndText(
                Support.Conversion.LanguageSupport.Instance().Translate("@TR_LABEL_OPENCUSTOMCODE_TITLE", Array.Empty<string>()),
                Support.Conversion.LanguageSupport.Instance().Translate("@TR_LABEL_OPENCUSTOMCODE_TEXT", Array.Empty<string>()));
            // When the selection form reports itself empty the dialog is not shown and the
            // decision falls to SelectedCode. Otherwise any result other than OK ends the check.
            if (!csf.IsEmpty() && csf.ShowDialog() != DialogResult.OK)
                return false;
            if (csf.SelectedCode.Count == 0)
                return false;

            foreach (Logic.Projects.CustomCodeFileInfo f in csf.SelectedCode)
            {
                // f.File holds the relative path built by the recursive walk, so the copy keeps
                // the same subfolder layout under the target root.
                string source = Path.Combine(attachDir, f.File);
                string destination = Path.Combine(target_pci.Path, f.File);
                string directoryWhereIsCopy = Path.GetDirectoryName(destination);
                // The destination folder is created first when missing, so nested relative paths
                // land in their own subfolders.
                if (!AlriBex.Support.SumoFileHandler.DirectoryExists(directoryWhereIsCopy))
                    AlriBex.Support.SumoFileHandler.CreateLocalDirectory(directoryWhereIsCopy, false);
                AlriBex.Support.SumoFileHandler.Copy(
                    source, destination, true);
            }
            return true;
        }

        /// <summary>
        /// Runs off the UI thread, which is why every control access below goes through Invoke.
        /// Drawing-board refresh is held off for the whole load and turned back on in the final
        /// view setup or in the catch block. _loadingFile is cleared on each exit path except the
        /// relaunch.
        /// </summary>
        private void thread_loadProject(string path)
        {
            try
            {
                _basicDrawingBoard.DoNotRefresh = true;
                // _loaded is false only when the path is the default project named in the INI
                // file.
                _loaded = path != GSE.Settings.INI.GetString("Default_Project", "") ? true : false;
                _autosaves.Clear();
                Reinitialize();
                // ExtractData fills the same project object before the attachment check reads its
                // ProjectDataPath.
                _projectFactory.ExtractData(path, _currentProject);

                if (CheckAttachedProcessCode())
                {
                    var info = new System.Diagnostics.ProcessStartInfo();
                    info.FileName = System.Windows.Forms.Application.ExecutablePath;
                    // Relaunches this executable on the same project with the current window
                    // bounds and state, adding -ignorecustomattachments so the new instance skips
                    // this attachment check instead of prompting again in a loop. The loading window
                    // closes first (a window under a modal one ignores Close), then the current form
                    // clears the modified flag so Close does not ask to save, and shuts down.
                    info.Arguments = string.Format("\"{0}\" -size {1} {2} {3} {4} {5} -ignorecustomattachments",
                        path, Left, Top, Width, Height, (int)WindowState) + GSE.CommandLineArguments.NoInstallArguments;
                    System.Diagnostics.Process.Start(info);
                    // Progress 100 is reported with the text "Restarting" because this instance
                    // stops here and the relaunched one does the real load.
                    _currentProject.Ev_LoadingEvent("Restarting", 100);
                    this.Invoke(new MethodInvoker(() => { _currentProject.IsProjectModified = false; Close(); }));
                    return;
                }

                // Open may hand back a different project object, so the field is replaced. A null
                // result means the file could not be opened.
                _currentProject = _projectFactory.Open(path, _currentProject);
                if (_currentProject == null)
                {
                    Support.Logging.SumoMessageBox.Show("Unable to open file:\n\n" + path, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _loadingFile = false;
                    return;
                }

                // The title is set on the UI thread as soon as the project name is known, before
                // tabs and charts are filled.
                this.Invoke(new MethodInvoker(() => setProjectNameInTitle(_currentProject.Name)));

                _currentProject.Ev_LoadingEvent("Setting Tabs", Support.DataManipulation.Constants.Loading.SetTabs);
                _table = _currentProject.Plant;
                this.Invoke(new MethodInvoker(() =>
                {
                    mi_showProcUnitnames.Checked = Support.DataManipulation.SumoSettings.WorkingTableSettings.ShowProcUnitNames;
                    mi_pipenames.Checked = Support.DataManipulation.SumoSettings.WorkingTableSettings.ShowPipeNames;
                    setProjectToTabs(_currentProject);
                }));
                // Clearing _firstSave makes a later plain save write straight to the opened file
                // instead of prompting. It is set back to true further down when errors remain or
                // when the default project was loaded.
                _firstSave = false;

                _currentProject.Ev_LoadingEvent("Setting Charts", Support.DataManipulation.Constants.Loading.SetCharts);
                this.Invoke(new MethodInvoker(() =>
                {
                    // One chart is added per project output before the simulation view receives
                    // the resulting chart tabs.
                    foreach (var o in _currentProject.Results.Outputs)
                    {
                        monitor.AddChart(o);
                    }
                    sim.SetCharts(monitor.GetChartTabs());
                    _chartsOnOutputSetup = false;
                }));

                //Check if the systemcode changed and inform about this to the user
                if (!(_currentProject.SystemCodeMD5Check.SetEquals(GSE.SystemCode.MD5Check)))
                {
                    // The hashes are compared as sets, so order and duplicates do not matter. On a
                    // mismatch the stored set is replaced by the current one and an Info issue is
                    // recorded, so the message appears once per change rather than on every load.
                    _currentProject.SystemCodeMD5Check.Clear();
                    foreach (string a in GSE.SystemCode.MD5Check)
                    {
                        _currentProject.SystemCodeMD5Check.Add(a);
                    }
                    _currentProject.ErrorManager.AddError(Logic.Projects.BasicErrorTypes.Info,
                        Support.Conversion.LanguageSupport.Instance().Translate("@PROJECTISSUES_SYSTEMCODE_CHANGED", Array.Empty<string>()),
                        Support.Conversion.LanguageSupport.Instance().Translate("@PROJECTISSUES_SYSTEMCODE_CHANGED_SUGGESTION", Array.Empty<string>()), Support.DataManipulation.Constants.IssuePriorities.SystemCode);
                }

                //Check if plantwide file was changed outside of program
                string plantwideMD5 = Support.Conversion.DConv.MD5ofFile(_currentProject.GetPlantWideCodeFilePathInvariant());
                // A changed hash is stored back and the plant is marked modified. That flag keeps
                // the model DLL from being loaded in the branch below.
                if (plantwideMD5 != _currentProject.PlantwideMD5)
                {
                    _currentProject.PlantwideMD5 = plantwideMD5;
                    _currentProject.IsPlantModified = true;
                    _currentProject.ErrorManager.AddError(Logic.Projects.BasicErrorTypes.Info,
                        Support.Conversion.LanguageSupport.Instance().Translate("@PROJECTISSUES_PLANTWIDECODE_CHANGED", Array.Empty<string>()), "", Support.DataManipulation.Constants.IssuePriorities.PlantWide);
                }

                // The model step runs only in interactive mode and only when a built model DLL
                // exists for the project.
                if (!Support.DataManipulation.SumoSettings.GUISettings.PullExamples && AlriBex.Support.SumoFileHandler.Exists(_currentProject.ModelDllPath))
                {
                    Support.Undomanager.UndoManager.Instance.Clear();

                    // The question is asked only when issues exist and the IgnoreRebuildOnLoad INI
                    // option is on. Answering No clears the issue list, so the existing DLL is
                    // treated as usable.
                    if (_currentProject.ErrorManager.ErrorsList.Count > 0 &&
                        GSE.Settings.INI.GetBoolean("IgnoreRebuildOnLoad", false) &&
                        Support.Logging.SumoMessageBox.Show("CALSATIA wants to recompile your project, but you enabled a setting that allows you to override this. Do you want to recompile the project?",
                        "CALSATIA", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                    { _currentProject.ErrorManager.ErrorsList.Clear(); }

                    //If project has error - no need to load
                    if (_currentProject.ErrorManager.ErrorsList.Count > 0)
                    {
                        // With issues left, the DLL is deleted on the UI thread so the project
                        // must be rebuilt.
                        _firstbuild = false;
                        this.Invoke(new MethodInvoker(() => AlriBex.Support.SumoFileHandler.Delete(_currentProject.ModelDllPath)));
                    }
                    //If model is incompatible - no need to load
                    else if (!_currentProject.Plant.IncompatibleLoad)
                    {
                        _firstbuild = false;
                        // A plant modified since the last build, for example through the
                        // plant-wide check above, only tells the status manager the model is
                        // unloaded instead of loading a stale DLL.
                        if (!_currentProject.IsPlantModified)
                        {
                            _currentProject.Ev_LoadingEvent("Loading Model DLL", Support.DataManipulation.Constants.Loading.LoadModelDLLStart);
                            GSE.Engine.LoadModel(_currentProject.ModelDllPath, _currentProject.Plant);
                        }
                        else
                        {
                            this.Invoke(new MethodInvoker(() => _statusMgr.OnModelUnloaded(this, EventArgs.Empty)));
                        }
                    }
                    else
                    {
                        // An incompatible load also deletes the DLL rather than loading it.
                        this.Invoke(new MethodInvoker(() => AlriBex.Support.SumoFileHandler.Delete(_currentProject.ModelDllPath)));
                    }
                }
                // Undo history is cleared again here so that none of the load steps can be undone,
                // including when the model branch above was skipped.
                Support.Undomanager.UndoManager.Instance.Clear();

                if (!Support.DataManipulation.SumoSettings.GUISettings.PullExamples)
                    this.Invoke(new MethodInvoker(() =>
                    {
                        // Remaining issues open the error board, mark the next build as the first
                        // one and force the next save through Save As.
                        if (_currentProject.ErrorManager.ErrorsList.Count > 0)
                        {
                            _firstbuild = true;
                            _currentProject.Ev_LoadingEvent("Populating error board", Support.DataManipulation.Constants.Loading.PopulateErrorBoard);
                            _errorpanel.PopulateProjectInfo(_currentProject);
                            _errorpanel.Show();
                            _firstSave = true;
                        }
                        else { GSE.Logger.LogInfo("PROJECT", "Project opened successfully!"); }

                        // When the advanced model option is the selected one in its table, its
                        // label colour is set twice so the label repaints with the selected
                        // colour.
                        if (msetup.AdvancedMOP.Table.Selected == msetup.AdvancedMOP)
                        {
                            msetup.AdvancedMOP.Label.ForeColor = Color.Transparent;             //Little hack to refresh label
                            msetup.AdvancedMOP.Label.ForeColor = Support.DataManipulation.SumoSettings.ModelOptionColors.Col_Selected;
                        }
                        
                    }));

                // Each plugin loads its own data from the project data folder.
                foreach (Plugins.Interfaces.ISumoPlugin plugin in Plugins.PluginList.Plugins)
                {
                    plugin.Load(_currentProject.ProjectDataPath);
                }

                // Starting at MinValue lets any real autosave stamp beat it. With no autosaves
                // found it stays MinValue and the newer-autosave prompt cannot fire.
                DateTime newestAutosaveStamp = DateTime.MinValue;
                //Delete memory copies after trying to open a project
                try
                {
                    foreach (FileInfo f in new DirectoryInfo(_currentProject.ProjectDataPath).GetFiles("*.dat"))
                    {
                        // A failure while deleting is only logged, so the load goes on.
                        AlriBex.Support.SumoFileHandler.Delete(f.FullName);
                    }
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                }

                // A viewer licence cannot rebuild, so remaining issues only produce a warning.
                if (GSE.License.Result == Engine.LicenseTypeResult.Viewer && _currentProject.ErrorManager.ErrorsList.Count > 0)
                    Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_VIEWER_REBUILD", Array.Empty<string>()),
                        "CALSATIA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                // Autosaves are looked for only in interactive mode, meaning no PullExamples and
                // no DMQ queue argument.
                if (!Support.DataManipulation.SumoSettings.GUISettings.PullExamples && string.IsNullOrEmpty(GSE.CommandLineArguments.DMQQueue))
                {

                    Support.DataManipulation.AutoSaveInfo newestasi = null;
                    foreach (var info in Support.DataManipulation.AutoSaveInfo.RestoreInfosFromDirectory(_currentProject.Name))
                    {
                        GSE.Logger.LogDebug("GUI_OPERATION", "Found autosave: " + info.FileName);
                        // Only a strictly newer stamp replaces the current pick, so among equal
                        // stamps the first one found is kept.
                        if (info.TimeStamp > newestAutosaveStamp)
                        {
                            newestAutosaveStamp = info.TimeStamp;
                            newestasi = info;
                        }
                    }

                    // The modified flag is cleared before the title is refreshed, so the title
                    // shows the project as unmodified after loading.
                    _currentProject.IsProjectModified = false;
                    setProjectNameInTitle(_currentProject.Name);

                    _currentProject.Ev_LoadingEvent("Load finished", Support.DataManipulation.Constants.Loading.LoadingFinished);

                    // The autosave is offered only when it is newer than the loaded project's
                    // stamp. For example, a project stamped 10:00 with an autosave at 10:05
                    // triggers the question.
                    if (newestAutosaveStamp > _loadedProjectStamp)
                    {
                        DialogResult dres = DialogResult.No;
                        // Invoke blocks until the message box has returned, so dres already holds
                        // the answer when it is tested below.
                        this.Invoke(new MethodInvoker(() =>
                        dres = Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@TR_GUI_LABEL_NEWERAUTOSAVE",
                        new string[] { newestasi.FileName }), Support.Conversion.LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE", Array.Empty<string>()),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information)));

                        if (dres == DialogResult.Yes)
                        {
                            // _loadingFile is cleared before openProject is called for the
                            // autosave.
                            _loadingFile = false;
                            GSE.Logger.LogInfo("GUI_OPERATION", "User choose to load autosave");
                            this.Invoke(new MethodInvoker(() =>
                            {
                                // The autosave is opened only when closing the current project is
                                // not cancelled, and stands in for the opened file, which a save
                                // updates. The method returns early, so the view setup below never
                                // runs for this load.
                                if (handleCloseProject(false))
                                {
                                    openProject(newestasi.FileName);
                                    _currentProject.SumoFilePath = path;
                                }
                            }));
                            return;
                        }
                    }
                }
                else
                {
                    // In non-interactive mode the plant is always treated as modified and no
                    // autosave is offered.
                    _currentProject.IsPlantModified = true;
                    _currentProject.Ev_LoadingEvent("Load finished", Support.DataManipulation.Constants.Loading.LoadingFinished);
                }
                
                // This final view setup runs on the UI thread. Any exception inside it is only
                // logged, so a view problem never aborts a load that already succeeded.
                this.Invoke(new MethodInvoker(() =>
                {
                    try
                    {
                        // Energy units appear in the category viewer only when the plant's global
                        // "Energy" attribute is set.
                        if (_table.GetGlobalAttributeValue("Energy"))
                            dboard.FillCategoryViewer(new Logic.Plants.ProcUnitType[] { Logic.Plants.ProcUnitType.Energy, Logic.Plants.ProcUnitType.Regular });
                        else
                            dboard.FillCategoryViewer(new Logic.Plants.ProcUnitType[] { Logic.Plants.ProcUnitType.Regular });

                        _basicDrawingBoard.ZoomToPlantView();
                        // After fitting the plant to the view, any zoom above 1 is reset to 1
                        // around the board centre, so a small plant is never magnified. For an 800
                        // by 600 board, the point at 400,300 is converted to table coordinates and
                        // kept in place.
                        if (_basicDrawingBoard.PlantView.Zoom > 1)
                        {
                            PointF alvo = _basicDrawingBoard.PlantView.TableCoords(_basicDrawingBoard.Width * .5f, _basicDrawingBoard.Height * .5f);
                            _basicDrawingBoard.PlantView.ZoomAt(alvo.X, alvo.Y, 1.0f);
                        }

                        _basicDrawingBoard.DoNotRefresh = false;
                        _basicDrawingBoard.ForceBoundaryFix();
                        // The stored label setting is applied through the same handlers as the
                        // menu items, so the menu state and the drawing stay in step.
                        if (Support.DataManipulation.SumoSettings.WorkingTableSettings.UnitLabelVisible)
                        {
                            mi_switchtoGUInames_Click(this, EventArgs.Empty);
                        }
                        else
                        {
                            mi_switchtoSUMOnames_Click(this, EventArgs.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                    }
                }));
            }
            catch (Exception oex)
            {
                // Refresh is re-enabled first so the board is not left frozen after a failed load,
                // and _forcedClear is set before closing.
                _basicDrawingBoard.DoNotRefresh = false;
                GSE.Logger.LogException(oex);
                _forcedClear = true;

                // In PullExamples mode the failure is recorded as an error with priority 999999
                // instead of a message box, so no dialog blocks the run.
                if (Support.DataManipulation.SumoSettings.GUISettings.PullExamples)
                    _currentProject.ErrorManager.ErrorsList.Add(new Logic.Projects.BasicError(Logic.Projects.BasicErrorTypes.Error, oex.Message, oex.StackTrace, 999999));

                _currentProject.Ev_LoadingEvent("Load aborted", 100);

                if (!Support.DataManipulation.SumoSettings.GUISettings.PullExamples)
                {
                    Support.Logging.SumoMessageBox.Show("Unable to open project:\n\n" + oex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The plant is cleared on the window's thread, which paints it.
                    this.Invoke(new MethodInvoker(() => handleCloseProject(true)));
                }
                // Only now, with the new project made, may the plant-wide checker look at it.
                _loadingFile = false;

                return;
            }

            // This is reached only on the normal path.
            _loadingFile = false;

            // Notify viewers about notes when project is loaded
            if (GSE.License.Result == Engine.LicenseTypeResult.Viewer)
                this.Invoke(new MethodInvoker(() => mi_notes_Click(mi_notes, EventArgs.Empty)));

            // The default project is turned into an unnamed plant with no file path. _firstSave is
            // set so the first save asks for a location instead of overwriting the default
            // project.
            if (path == GSE.Settings.INI.GetString("Default_Project", "")) //Default project must be unnamed
            {
                _currentProject.SumoFilePath = "";
                _currentProject.Name = "Unnamed_plant";
                _firstSave = true;
            }
        }

        /// <summary>
        /// A second save request while one is running only shows a message. The save menu items are
        /// disabled before the save starts.
        /// </summary>
        internal void mi_save_Click(object sender, EventArgs e)
        {
            if (SaveState == SaveState.None)
            {
                SetSaveEnabled(false);
                save(false, null);
            }
            else
            {
                Support.Logging.SumoMessageBox.Show("Save is in progress");
            }
        }

        /// <summary>
        /// Returns true when there is no project or the file was written, and false when saving
        /// failed or the Save As dialog was cancelled. A project that was never saved, or whose
        /// file sits in a read-only location, goes through saveAs instead.
        /// </summary>
        private bool save(bool forClosure, List<string> customToSave)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "Save");
            SaveState = SaveState.Save;

            try
            {
                if (_currentProject != null)
                {
                    if (_firstSave || Support.Logging.SumoFileRestrictor.ReadonlyLocation(_currentProject.SumoFilePath)) //User selected project
                    {
                        SaveState = SaveState.None;   //else we would lock up save forms if user cancels dialog
                        return saveAs(forClosure, SaveType.Normal);
                    }
                    else
                    {
                        // Every plugin adds the names of its extra files to this set before the
                        // factory save. Being a set, duplicate names collapse to one.
                        HashSet<string> extrafiles = new HashSet<string>();
                        foreach (Plugins.Interfaces.ISumoPlugin plugin in Plugins.PluginList.Plugins)
                        {
                            plugin.Save(_currentProject.ProjectDataPath, extrafiles);
                        }
                        // The SaveMSumo command-line option switches a plain save to the email
                        // format.
                        _projectFactory.Save(_currentProject, GSE.CommandLineArguments.SaveMSumo ? SaveType.Email : SaveType.Normal,
                            forClosure, false, customToSave, extrafiles);
                        SavedProject(_currentProject.SumoFilePath);
                        // The modified flag is cleared only after the factory save returns, so a
                        // failing save leaves the project marked as modified.
                        _currentProject.IsProjectModified = false;
                        setProjectNameInTitle(_currentProject.Name);
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oex)
            {
                // On failure the busy state is reset, any wait form is closed and the save items
                // are enabled again, so the user can retry.
                SaveState = SaveState.None;
                if (form_wff != null) form_wff.Quit();
                SetSaveEnabled(true);
                GSE.Logger.LogException(oex);
                Support.Logging.SumoMessageBox.Show("Unable to save project:\n\n" + oex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the current project as an autosave copy after a fatal exception, tells the user
        /// where it went and then closes the form. _quiting is set, the background expander is
        /// cancelled and the autosave directory is blanked before anything else.
        /// </summary>
        public void ForceSaveAndCrash(Exception oex)
        {
            _quiting = true;
            _backgroundExpander.CancelAsync();
            _autosavedir = "";

            bool oom = oex is System.OutOfMemoryException;

            // The keyword picks the message keys. An out-of-memory failure with an unusable
            // autosave folder, for example, uses "@ERROR_OUTOFMEMORY_NOPATH".
            string kw = oom ? "OUTOFMEMORY" : "UNHANDLEDEXCEPTION";
            string title = oom ? Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE_OUTOFMEMORY", Array.Empty<string>())
                : Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE", Array.Empty<string>());

            Support.DataManipulation.AutoSaveInfo cri = null;
            // "N/A" stays as the log path shown to the user if reading the logger's path throws.
            string ciplog = "N/A";
            try
            {
                ciplog = GSE.Logger.FilePath;
                cri = new Support.DataManipulation.AutoSaveInfo(_currentProject.Name);
                // If the autosave info or its directory cannot be created, the user gets the
                // NOPATH message and the form closes without trying to save.
                AlriBex.Support.SumoFileHandler.CreateLocalDirectory(GSE.Settings.INI.GetString("AutoSave_Directory", ""), false);
            }
            catch (Exception)
            {
                Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_" + kw + "_NOPATH",
                    new string[] { GSE.Settings.INI.GetString("AutoSave_Directory", ""), ciplog }), title,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            try
            {
                HashSet<string> extrafiles = new HashSet<string>();
                foreach (Plugins.Interfaces.ISumoPlugin plugin in Plugins.PluginList.Plugins)
                {
                    // Each plugin is guarded separately, so one failing plugin does not stop the
                    // crash save.
                    try
                    {
                        plugin.Save(_currentProject.ProjectDataPath, extrafiles);
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                    }
                }

                SaveState = SaveState.CrashSave;
                //Save Project
                _projectFactory.SaveAs(_currentProject, cri.FileName, cri.SaveType, true, false, null, extrafiles);
                // Clearing the modified flag before handleCloseProject and Close keeps them from
                // asking the user to save again.
                _currentProject.IsProjectModified = false;

                handleCloseProject(false);
                
                Support.Logging.SumoMessageBox.Show(
                    Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_" + kw,
                    new string[] { cri.FileName, ciplog }), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // Any failure during the crash save shows the NOSAVE message. The form is closed
                // in both cases.
                Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_" + kw + "_NOSAVE",
                    new string[] { cri.FileName, ciplog }), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Close();
        }

        /// <summary>
        /// Shows a save dialog and writes the project to the chosen file. It returns true only when
        /// the file was written, and false on cancel, a read-only target or an exception. Each
        /// false path resets SaveState.
        /// </summary>
        private bool saveAs(bool forClosure, SaveType defaultExt, List<string> customToSave = null)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "Save As");
            SaveState = SaveState.Save;

            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.FileOk += Dialog_FileOk;
            // Add some filter options to the save file dialog box
            saveFile.Filter = string.Format("{0} files (*.{1})|*.{1}|Debug {0} files (*.d{1})|*.d{1}|{0} files for email (*.m{1})|*.m{1}",
                "CALSATIA", "mizu");

            saveFile.FileName = _currentProject.Name;
            // FilterIndex is 1-based. For support saves the filter list is replaced by a single
            // entry, so index 1 selects it.
            switch (defaultExt)
            {
                case SaveType.ForSupport:
                    saveFile.Filter = "CALSATIA files with custom code (*.ccmizu)|*.ccmizu";
                    saveFile.FilterIndex = 1;
                    break;
                case SaveType.Email:
                    saveFile.FilterIndex = 3;
                    break;
                case SaveType.Debug:
                    saveFile.FilterIndex = 2;
                    break;
                default:
                    saveFile.FilterIndex = 1;
                    break;
                    
            }
            // The dialog starts in the current file's folder only when there is a path and it is
            // not read-only.
            if (!string.IsNullOrEmpty(_currentProject.SumoFilePath) && !Support.Logging.SumoFileRestrictor.ReadonlyLocation(_currentProject.SumoFilePath))
                saveFile.InitialDirectory = Path.GetDirectoryName(_currentProject.SumoFilePath);
            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string oldname = _currentProject.Name;
                    SaveType type = SaveType.Normal;
                    // The save type comes from the chosen file name, not from the selected filter,
                    // compared without case. "Plant.MMIZU" becomes Email, and any other extension
                    // stays Normal.
                    string text = saveFile.FileName.ToLowerInvariant();
                    if (text.EndsWith(".dmizu"))
                    {
                        type = SaveType.Debug;
                    }
                    else if (text.EndsWith(".mmizu"))
                    {
                        type = SaveType.Email;
                    }
                    else if (text.EndsWith(".ccmizu"))
                    {
                        type = SaveType.ForSupport;
                    }
                    // Dialog_FileOk already refuses read-only locations while the dialog is open.
                    // This check returns false without saving if one still gets through.
                    if (Support.Logging.SumoFileRestrictor.ReadonlyLocation(saveFile.FileName))
                    {
                        SaveState = SaveState.None;
                        if (form_wff != null) form_wff.Quit();
                        return false;
                    }
                    else
                    {
                        HashSet<string> extrafiles = new HashSet<string>();
                        foreach (Plugins.Interfaces.ISumoPlugin plugin in Plugins.PluginList.Plugins)
                        {
                            plugin.Save(_currentProject.ProjectDataPath, extrafiles);
                        }

                        // The current data path is recorded as the autosave data path before the
                        // factory writes the project to its new file.
                        _currentProject.AutoSaveProjectDataPath = _currentProject.ProjectDataPath;
                        _projectFactory.SaveAs(_currentProject, saveFile.FileName, type, forClosure, false, customToSave, extrafiles);
                        _firstSave = false;
                        // When the save changed the project name, every autosave tracked for this
                        // session is renamed to match.
                        if (oldname != _currentProject.Name)
                        {
                            foreach (var info in _autosaves)
                            {
                                info.Rename(_currentProject.Name);
                            }
                        }
                        SavedProject(_currentProject.SumoFilePath);
                        _currentProject.IsProjectModified = false;
                        
                        // The title is left alone when saving for closure.
                        if (!forClosure)
                            setProjectNameInTitle(_currentProject.Name);
                        
                        return true;
                    }
                }
                catch (Exception oex)
                {
                    SaveState = SaveState.None;
                    if (form_wff != null) form_wff.Quit();
                    SetSaveEnabled(true);
                    GSE.Logger.LogException(oex);
                    Support.Logging.SumoMessageBox.Show("Unable to save project:\n\n" + oex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                SaveState = SaveState.None;
                if (form_wff != null) form_wff.Quit();
                SetSaveEnabled(true);
                return false;
            }
        }

        private void Dialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var sfd = sender as SaveFileDialog;
            // Setting Cancel keeps the dialog open, so the user can choose another location after
            // the warning.
            e.Cancel = Support.Logging.SumoFileRestrictor.ReadonlyLocation(sfd.FileName);
            if (e.Cancel)
            {
                Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_SAVE_READONLYLOCATION", Array.Empty<string>()),
                        "CALSATIA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Can be called from any thread because it re-enters itself on the UI thread. A demo
        /// licence forces false, so the four save menu items can never be enabled under it.
        /// </summary>
        private void SetSaveEnabled(bool val)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => SetSaveEnabled(val)));
                return;
            }

            if (GSE.License.Result == Engine.LicenseTypeResult.Demo) val = false;

            mi_save.Enabled = mi_saveAs.Enabled = mi_saveasemail.Enabled = mi_saveForSupport.Enabled = val;
        }

        /// <summary>
        /// Uses the same busy guard as mi_save_Click but always opens the save dialog with the
        /// normal format preselected.
        /// </summary>
        private void mi_saveAs_Click(object sender, EventArgs e)
        {
            if (SaveState == SaveState.None)
            {
                SetSaveEnabled(false);
                saveAs(false, SaveType.Normal);
            }
            else
            {
                Support.Logging.SumoMessageBox.Show("Save is in progress");
            }
        }

        #endregion
    }
}
