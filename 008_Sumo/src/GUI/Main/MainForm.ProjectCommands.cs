/*
 * Handles the main window's project lifecycle: closing or resetting the current project, building
 * a fresh default one, reacting to save results, the startup sequence and collecting custom
 * process-code files for support saves. handleCloseProject asks the user about unsaved work and
 * tears down the engine and project. When asked to, it calls createDefaultProject, which runs
 * Reinitialize and setProjectToTabs to rewire every panel to the new project. Saves run elsewhere
 * and report back through _currentProject_SaveFinished, which clears SaveState and re-enables the
 * save commands. Shared state includes _currentProject, _table, SaveState, _quiting and
 * _forcedClear, and most UI-touching methods re-invoke themselves on the UI thread.
 */
using AlriBex.Support;
using Sumo.Engine;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.Simulation;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Collects the custom process-code files offered in the support-save dialog, in two
        /// stages. Files sitting directly in the "System files" and "Languages" folders of each
        /// active custom process code go straight into ret. Files referenced by the global model
        /// and the plant's units go into the units dictionary, keyed by full path, so each is added
        /// once. The dictionary entries are appended last.
        /// </summary>
        private List<CustomCodeFileInfo> GetCustomFiles()
        {
            List<CustomCodeFileInfo> ret = new List<CustomCodeFileInfo>();
            Dictionary<string,CustomCodeFileInfo> units = new Dictionary<string, CustomCodeFileInfo>();
            // Rule, always add more specified first, for avoir duplication with common files.
            foreach (ProcessCodeInfo pci in GSE.Settings.ProcessCodes)
            {
                if (pci.Active && pci.Source == ProcessCodeSource.Custom)
                {
                    string language = Path.Combine(pci.Path, "Languages");
                    string systemfiles = Path.Combine(pci.Path, "System files");
                    if (Directory.Exists(systemfiles))
                    {
                        DirectoryInfo dir = new DirectoryInfo(systemfiles);
                        foreach (FileInfo f in dir.GetFiles())
                        {
                            // Strips the process-code folder and the separator, e.g. folder
                            // "C:\Codes\Mine" and file "C:\Codes\Mine\System files\a.xlsx" give
                            // "System files\a.xlsx". GetFiles() without options lists only the top
                            // level, so subfolders are not included.
                            string path = f.FullName.Substring(pci.Path.Length+1);
                            // Folder-level files are passed false as the last argument, while the
                            // model and unit files below are passed true.
                            ret.Add(new CustomCodeFileInfo(path, f, null, pci, false));
                        }
                    }
                    if (Directory.Exists(language))
                    {
                        DirectoryInfo dir = new DirectoryInfo(language);
                        foreach (FileInfo f in dir.GetFiles())
                        {
                            string path = f.FullName.Substring(pci.Path.Length+1);
                            ret.Add(new CustomCodeFileInfo(path, f, null, pci, false));
                        }
                    }
                }
            }
            // The global model's Excel file is cut the same way as the folder files, so the
            // substring expects its path to begin with the process-code path plus a separator.
            if (GSE.Project.Plant.GlobalModel.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
            {
                string path = GSE.Project.Plant.GlobalModel.ExcelFile.Substring(GSE.Project.Plant.GlobalModel.ProcessCodeInfo.Path.Length+1);
                ret.Add(new CustomCodeFileInfo(path,
                    new FileInfo(GSE.Project.Plant.GlobalModel.ExcelFile), null, 
                    GSE.Project.Plant.GlobalModel.ProcessCodeInfo, true));
            }
            // Only units whose own process code is custom are inspected. The custom files they
            // pull in are their Excel file, MultiPU group info, images, tools, nested components,
            // connector pipe styles and port images, and the empty input/output palette units for
            // each connector phase.
            foreach (var u in GSE.Project.Plant.Units.Values)
            {                
                if (u.Shared.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                {
                    addFileToUnits(u.Shared.ExcelFile, u.Shared.ProcessCodeInfo);
                    // MultiPU.ProcessCodeInfo is checked for null before its source is read; the
                    // unit's own info was not checked.
                    if(u.Shared.MultiPU.ProcessCodeInfo != null && u.Shared.MultiPU.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                        addFileToUnits(u.Shared.MultiPU.GroupInfo, u.Shared.MultiPU.ProcessCodeInfo);
                    foreach (PUImageEntry pie in u.Shared.Images)
                        addFileToUnits(pie.ImageFile, u.Shared.ProcessCodeInfo);
                    foreach (var tool in u.Shared.Tools)
                    {
                        // GetPath returns a pair: Item1 is the process-code info that owns the
                        // tool and Item2 its file path.
                        var path = tool.GetPath(true);
                        if (path.Item1.Source == ProcessCodeSource.Custom)
                        {
                            addFileToUnits(path.Item2, path.Item1);                        
                        }
                    }
                    gatherCustomChildrenFiles_Rec(u.Shared);
                    foreach (Connector c in u.Connectors)
                    {
                        // Both the pipe style and the port image are looked up first, so phases or
                        // image entries without a registered entry are skipped rather than
                        // throwing.
                        if (FilePipeStyle.RegisteredStyles.ContainsKey(c.Phase) && FilePipeStyle.RegisteredStyles[c.Phase].ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                            addFileToUnits(FilePipeStyle.RegisteredStyles[c.Phase].GetPath(), FilePipeStyle.RegisteredStyles[c.Phase].ProcessCodeInfo);
                        if(ImageCache.PortImages.ContainsKey(c.ImageEntry) && ImageCache.PortImages[c.ImageEntry].ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                            addFileToUnits(ImageCache.PortImages[c.ImageEntry].Path, ImageCache.PortImages[c.ImageEntry].ProcessCodeInfo);
                    
                        // Palette names are built from the phase, "EmptyInput" or "EmptyOutput"
                        // followed by c.Phase. Such a unit's file is added only if the palette
                        // holds that name and its code is custom.
                        string compname = "EmptyInput"+c.Phase;
                        if (UnitPalette.Instance().Units.ContainsKey(compname))
                        {
                            ProcUnit eu = UnitPalette.Instance().Units[compname];
                            if(eu.Shared.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                                addFileToUnits(eu.Shared.ExcelFile, eu.Shared.ProcessCodeInfo);
                        }
                        compname = "EmptyOutput"+c.Phase;
                        if (UnitPalette.Instance().Units.ContainsKey(compname))
                        {
                            ProcUnit eu = UnitPalette.Instance().Units[compname];
                            if(eu.Shared.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                                addFileToUnits(eu.Shared.ExcelFile, eu.Shared.ProcessCodeInfo);
                        }
                    }
                }
            }
            // Unit-referenced files come after the folder files in the returned list.
            foreach (var x in units)
            {
                ret.Add(x.Value);
            }
            return ret;

            // Walks a complex unit's component names depth-first through the palette. A name
            // missing from the palette is skipped. A component whose code is not custom is neither
            // added nor descended into, so its children are never visited.
            void gatherCustomChildrenFiles_Rec(SharedPUData shared)
            {
                foreach (string name in shared.ComplexUnitsComponents)
                {
                    if (UnitPalette.Instance().Units.ContainsKey(name))
                    {
                        ProcUnit u = UnitPalette.Instance().Units[name];
                        if (u.Shared.ProcessCodeInfo.Source == ProcessCodeSource.Custom)
                        {
                            addFileToUnits(u.Shared.ExcelFile, u.Shared.ProcessCodeInfo);
                            gatherCustomChildrenFiles_Rec(u.Shared);
                        } 
                    }               
                }
            }
            // The first registration of a path wins; later calls for the same path return early.
            // The prefix test ignores case. A path under the process-code folder is stored
            // relative to it together with pci. Any other path keeps its full form and gets a null
            // process-code info, e.g. "D:\Other\x.xlsx" with pci.Path "C:\Codes\Mine".
            void addFileToUnits(string path, ProcessCodeInfo pci)
            {
                if (units.ContainsKey(path)) // List already in list.
                    return;
                if (path.ToLowerInvariant().StartsWith(pci.Path.ToLowerInvariant()))
                {
                    string officialpath = path.Substring(pci.Path.Length + 1);
                    units[path] = new CustomCodeFileInfo(officialpath,  new FileInfo(path), null, pci, true);
                }
                else
                {
                    units[path] = new CustomCodeFileInfo(path, new FileInfo(path), null, null, true);
                }
            }
        }

        /// <summary>
        /// Runs only when no save is in progress. If custom files exist, the user picks which to
        /// include. Cancelling the dialog returns before anything is disabled. With no custom
        /// files, selectedfiles stays null when passed to saveAs.
        /// </summary>
        private void mi_saveForSupport_Click(object sender, EventArgs e)
        {
            if (this.SaveState == SaveState.None)
            {
                List<CustomCodeFileInfo> customfiles = GetCustomFiles();
                List<string> selectedfiles = null;
                if (customfiles.Count > 0)
                {
                    CustomCodeSelectionForm f = new CustomCodeSelectionForm();
                    f.AddSaveInfoToSTV(customfiles);
                    f.SetTitleAndText(LanguageSupport.Instance().Translate("@TR_LABEL_SAVECUSTOMCODE_TITLE"), 
                        LanguageSupport.Instance().Translate("@TR_LABEL_SAVECUSTOMCODE_TEXT"));
                    if (f.ShowDialog() != DialogResult.OK)
                        return;
                    selectedfiles = new List<string>();
                    foreach (var x in f.SelectedCode)
                    {
                        // The chosen entries are passed on as full file names taken from their
                        // attached FileInfo.
                        selectedfiles.Add(x.Attached.FullName);
                    }
                }
                // The save commands are disabled before the save starts;
                // _currentProject_SaveFinished turns them back on.
                SetSaveEnabled(false);
                saveAs(false, SaveType.ForSupport, selectedfiles);
            }
            else
                SumoMessageBox.Show("Save is in progress");
        }

        /// <summary>
        /// Same in-progress guard as the support save, but without any custom-file selection.
        /// </summary>
        private void mi_saveasemail_Click(object sender, EventArgs e)
        {
            if (this.SaveState == SaveState.None)
            {
                SetSaveEnabled(false);
                saveAs(false, SaveType.Email, null);
            }
            else
                SumoMessageBox.Show("Save is in progress");
        }

        private void mi_quit_Click(object sender, EventArgs e)
        {
            // Close raises the form's closing events before Application.Exit ends the message
            // loop.
            Close();
            System.Windows.Forms.Application.Exit();
        }
                
        private void AnalyzeLanguage(string codedirectory)
        {
            LanguageSupport.Instance().AnalyzeCode(codedirectory);
        }

        private void lb_undo_Click(object sender, EventArgs e)
        {
            // The undo popup is hidden before the undo runs.
            pn_popupundo.Hide();

            UndoManager.Instance.Undo(null);
        }

        private void mi_about_Click(object sender, EventArgs e)
        {
            AboutForm about = new AboutForm();
            about.ShowDialog(this);
        }

        /// <summary>
        /// Safe to call from any thread: off the UI thread it re-invokes itself and returns. It
        /// reads _currentProject.IsProjectModified, so a current project must exist.
        /// </summary>
        private void setProjectNameInTitle(string projectName)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { setProjectNameInTitle(projectName); }));
                return;
            }

            // A null or empty name shows as "Unnamed". The modified flag picks the "unsaved" title
            // key over the normal one.
            string name = string.IsNullOrEmpty(projectName) ? "Unnamed" : projectName;
            if (_currentProject.IsProjectModified)
            {
                Text = LanguageSupport.Instance().Translate("@TR_GUI_TITLE_UNSAVED", name);
            }
            else
            {
                Text = LanguageSupport.Instance().Translate("@TR_GUI_TITLE_NORMAL", name);
            }

            
            // The script and notes windows register their title through LanguageSupport with the
            // project name appended. The core window's title is set directly and not translated.
            LanguageSupport.Instance().AddControl(form_script, LanguageSupport.ControlText, "@TR_GUI_LABEL_SCRIPTFORM_TITLE - " + name);
            LanguageSupport.Instance().AddControl(form_notes, LanguageSupport.ControlText, "@TR_GUI_LABEL_NOTESFORM_TITLE - " + name);
            form_acw.Text = "Core Window - " + name;
        }

        #region Project Commands
        /// <summary>
        /// Returns false when the old project stays open: the user cancelled, a save failed, or a
        /// simulation is running while not quitting. On true the project is torn down, and a
        /// default project is created if createNewOne is set. A Demo license skips every prompt.
        /// Prompts appear only when the engine runs or the project is modified.
        /// </summary>
        private bool handleCloseProject(bool createNewOne)
        {
            if (_currentProject != null)
            {

                if ((GSE.Engine.IsRunning) || (_currentProject.IsProjectModified))
                {
                    if (GSE.License.Result != LicenseTypeResult.Demo)
                    {
                        if (GSE.Engine.IsRunning)
                        {
                            if (_quiting)
                            {
                                // While quitting with a running simulation, Cancel aborts the
                                // close and Yes saves. Yes returns the save result straight away,
                                // so the teardown below is skipped. Any other answer falls through
                                // to the teardown, which force-quits the core.
                                DialogResult answer = ForceQuitForm.Show(GSE.Engine);
                                if (answer == DialogResult.Cancel)
                                {
                                    return false;
                                }
                                else if (answer == DialogResult.Yes)
                                {
                                    try
                                    {
                                        return save(true, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        SumoMessageBox.Show("Unable to save project:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                // Outside quitting, a running simulation blocks the close
                                // entirely.
                                SumoMessageBox.Show("Please pause/finish the simulation before you try to open a new project",
                                    "Simulation is running", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return false;
                            }
                        }
                        else if (!_forcedClear && !SumoSettings.GUISettings.PullExamples && !GSE.CommandLineArguments.HitNRun)
                        {
                            string saveMessage = "@TR_GUI_QUIT_SAVE";
                            // A project with recorded errors gets a different save prompt text.
                            if (_currentProject.ErrorManager.ErrorsList.Count > 0)
                            {
                                saveMessage = "@TR_GUI_QUIT_SAVE_ERRORS";
                            }
                            DialogResult answer = SumoMessageBox.Show(LanguageSupport.Instance().Translate(saveMessage),
                                LanguageSupport.Instance().Translate("@TR_GUI_QUIT_TITLE"),
                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                            if (DialogResult.Yes == answer)
                            {
                                try
                                {
                                    // The project's handlers stay until the save has finished (it
                                    // clears the save state); the reset below then closes it.
                                    if (!save(true, null))
                                        return false;
                                }
                                catch (Exception ex)
                                {
                                    SumoMessageBox.Show("Unable to save project:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                            }
                            else if (DialogResult.No == answer || DialogResult.None == answer)
                            {
                                // Declining the save drops the project's event handlers at once;
                                // the teardown below clears them again.
                                AlriBex.Support.EventHandling.ClearProject();
                            }
                            else if (DialogResult.Cancel == answer)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // The teardown starts here. It resets the first-save and chart flags, aborts the
            // builder and marks the project as closing before touching the engine.
            _chartsOnOutputSetup = true;
            _firstSave = true;
            _builder.Abort();
            GSE.ClosingProject = true;
            // This check is reached even when the prompts were skipped, e.g. under a Demo license.
            // A running engine is force-quit only when quitting; otherwise the method returns
            // false with GSE.ClosingProject already set.
            if (GSE.Engine.IsRunning)
            {
                if (_quiting)
                {
                    GSE.Engine.Core.ForceQuit();
                }
                else
                {
                    SumoMessageBox.Show("Please pause/finish the simulation before you try to open a new project",
                        "Simulation is running", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
            }
            else
            {
                GSE.Engine.UnloadModel();
            }

            // The plant-wide checker is stopped before the project is disposed. It is restarted
            // only when a new project is created below.
            _plantwideChecker.Stop();

            if (_currentProject != null && _currentProject.Plant != null)
            {
                // The plant is reset before the project factory is cleared and the project closed.
                _currentProject.Plant.NewDocument(_currentProject);
            }

            _projectFactory.Clear();
            if(_currentProject != null)
                _currentProject.Close();
            _currentProject = null;
            // The old project's handlers go before a new project registers its own.
            AlriBex.Support.EventHandling.ClearProject();

            // The rest runs on the UI thread. If no new project is created, GSE.ClosingProject
            // stays true; the zoom bar is reset in both cases.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    GC.Collect();
                    if (createNewOne)
                    {
                        createDefaultProject();
                        _plantwideChecker.Start();
                        GSE.ClosingProject = false;
                    }
                    _zoombar.Value = 0;
                }));
            }
            else
            {
                if (createNewOne)
                {
                    GC.Collect();
                    createDefaultProject();
                    _plantwideChecker.Start();
                    GSE.ClosingProject = false;
                }
                _zoombar.Value = 0;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh "Unnamed_plant" project on the UI thread and wires it into the form.
        /// Afterwards the project counts as unmodified and the undo history is empty.
        /// </summary>
        private void createDefaultProject()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { createDefaultProject(); }));
                return;
            }
            _forcedClear = false;

            // Every main tab is re-enabled and the tab map reset before the new project exists.
            tp_drawingboard.Enabled = tp_modelsetup.Enabled = tp_plantwide.Enabled = tp_input.Enabled = tp_inputconstants.Enabled = tp_monitor.Enabled = true;
            tc.ResetMap();

            _currentProject = _projectFactory.Create("Unnamed_plant");
            // Registering the save-finished handler here is what lets saves of this project report
            // back to _currentProject_SaveFinished.
            _currentProject.SaveFinished.RegisterProject(_currentProject_SaveFinished);
            // The project's MD5 list is replaced with a copy of the current system code's entries.
            _currentProject.SystemCodeMD5Check.Clear();
            foreach (string x in GSE.SystemCode.MD5Check)
                _currentProject.SystemCodeMD5Check.Add(x);
            _table = _currentProject.Plant;
            // The drawing board and its event wiring are set up only once per form; needinit stays
            // false afterwards.
            if (needinit)
            {
                _basicDrawingBoard.Init(_table, GSE.Settings);
                initBoardEvents(_table);
                needinit = false;
            }
            string classTemplateFilePath = GSE.GetClassTemplateFilePath();
            // The plant-wide template's MD5 is recorded before the template is attached. The code
            // file is set only if the template exists.
            Constants.Versioning.PlantwideTemplateMD5 = DConv.MD5ofFile(classTemplateFilePath);

            string newNote = GSE.GetNoteTemplate();
            GSE.PlantSetup.SetNoteRtf(newNote);
            form_notes.SetText(newNote, true);
            if (SumoFileHandler.Exists(classTemplateFilePath))
            {
                _currentProject.SetPlantWideCodeFile(classTemplateFilePath);
            }
            // Panels are rebuilt before the title and tabs point at the project.
            Reinitialize();
            
            setProjectNameInTitle(_currentProject.Name);
            setProjectToTabs(_currentProject);
            GSE.SystemCode.ModelOptions.Init(_currentProject);
            // Each model option is applied through an undo command so its effect reaches the
            // project. The history is then cleared, so these defaults cannot be undone.
            foreach (var x in GSE.SystemCode.ModelOptions.List)
            {
                UndoManager.Instance.Execute(new Logic.SystemCodes.Commands.ChangeModelOptionCommand(_currentProject, x, x.Selected));
            }
            UndoManager.Instance.Clear();
            // Both modified flags are reset after the option commands, so the default setup does
            // not count as an unsaved change.
            _currentProject.IsPlantModified = false;
            _currentProject.IsProjectModified = false;
            
            dboard.PanelSelected = false;
            msetup.PanelSelected = false;
            plantwide.PanelSelected = false;
            inputsetup.PanelSelected = false;
            inputconstants.PanelSelected = false;
            monitor.PanelSelected = false;
            sim.PanelSelected = false;

            tc.HideAllPages();
            // Units flagged AutoChosenPU get their prototype chosen again. A replacement happens
            // only when the chosen unit's CompName differs, and the command is executed directly
            // rather than through UndoManager.
            foreach (var u in _table.Units.Values)
            {
                if (u.AutoChosenPU)
                {
                    var newu = u.ModelBased.ChoosePrototype(_table, out var rules);
                    if (newu.Shared.CompName != u.Shared.CompName)
                        new ChangeProcessUnitCommand(_currentProject, u, newu, true).Execute();
                }
            }
        }
        #endregion

        /// <summary>
        /// Receives the result of a save started for the current project. While quitting, it closes
        /// the wait form, resets the state and returns at once, before any switch to the UI thread.
        /// Otherwise it re-invokes itself on the UI thread before touching controls.
        /// </summary>
        private void _currentProject_SaveFinished(object sender, SaveEventArgs e)
        {
            GSE.Logger.LogDebug("SAVE", "Save finished");
            if (_quiting)
            {
                if (form_wff != null)
                    form_wff.Quit();
                SaveState = SaveState.None;
                SetSaveEnabled(true);
                return;
            }
            else if (InvokeRequired)
            {
                GSE.Logger.LogDebug("SAVE", "Save finished - invoke required.");
                Invoke(new MethodInvoker(() => { _currentProject_SaveFinished(sender, e); }));
                return;
            }
            GSE.Logger.LogDebug("SAVE", "Save finished - running last touches.");
            // A failed manual save marks the project modified again, so the unsaved state is not
            // lost.
            if (false == e.Succeed && SaveState == SaveState.Save)
            {
                _currentProject.IsProjectModified = true;
            }

            if (e.Succeed)
            {
                // SaveState.Save means a manual save; any other state is reported here as an
                // autosave.
                if (this.SaveState == SaveState.Save)
                {
                    TextBroadcaster.Broadcast(this, this, BroadCastType.StatusTemp, LanguageSupport.Instance().Translate("@TR_STATUS_SAVESUCCEED", _currentProject.SumoFilePath));
                }
                else
                {
                    TextBroadcaster.Broadcast(this, this, BroadCastType.StatusTemp, LanguageSupport.Instance().Translate("@TR_STATUS_AUTOSAVESUCCEED", _currentProject.AutoSaveFilePath));

                    try
                    {
                        // After a successful autosave, the autosave directory is deleted if one is
                        // set. Failures are only logged.
                        if (!string.IsNullOrEmpty(_autosavedir))
                        {
                            AlriBex.Support.SumoFileHandler.DeleteDirectory(_autosavedir, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                    }
                }
            }
            else
            {
                if (this.SaveState == SaveState.Save)
                {
                    this.SaveState = SaveState.None;
                    // On Retry, e.Retry is handed back to the event's raiser and SaveState is set
                    // to Save again. The method then returns early, leaving the wait form open and
                    // the save commands disabled.
                    if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SAVE_MESSAGE"), LanguageSupport.Instance().Translate("@ERROR_SAVE_TITLE"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                    {
                        e.Retry = true;
                        this.SaveState = SaveState.Save;
                        return;
                    }
                }
                else
                {
                    TextBroadcaster.Broadcast(this, this, BroadCastType.StatusTemp, LanguageSupport.Instance().Translate("@TR_STATUS_AUTOSAVEFAILED", _currentProject.AutoSaveFilePath));
                    try
                    {
                        // A failed autosave also removes its directory. Unlike the success branch
                        // there is no empty check, and any exception is logged.
                        AlriBex.Support.SumoFileHandler.DeleteDirectory(_autosavedir, true);
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                    }
                }
            }

            // Every path that gets here ends the save: the state is cleared, the wait form closed
            // and the save commands re-enabled.
            this.SaveState = SaveState.None;
            if (form_wff != null)
                form_wff.Quit();

            SetSaveEnabled(true);
            GSE.Logger.LogDebug("SAVE", "Save finished - finished.");
        }

        // CONTROLS
        private void Reinitialize()
        {
            // Rebinds every panel to _table and the engine on the UI thread. Calls after the first
            // clear the panels' old content before initializing them again.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { Reinitialize(); }));
                return;
            }

            // Reinitialize allready exisitng control.
            if (_initialized)
            {
                dboard.ClearControl();
                msetup.ClearControl();
                inputsetup.ClearControl();
                inputconstants.ClearControl();
                sim.ClearControl();
                monitor.ClearControl();
                plantwide.ClearControl();
            }

            // Plant view events are muted while the panels initialize and turned back on at the
            // end.
            _basicDrawingBoard.PlantView.DisableEvents = true;

            _initialized = true;

            // Model options are also initialized again in createDefaultProject after this call.
            GSE.SystemCode.ModelOptions.Init(_currentProject);
            dboard.Init(_table);
            msetup.Init(_table, GSE.Engine, null);
            plantwide.Init(_table);

            inputsetup.Init();
            inputconstants.Init(_table, GSE.Engine);
            sim.Init(_table, GSE.Engine);
            monitor.Init(_table, GSE.Engine);

            // Every loaded plugin is given the current project after the panels are ready.
            foreach (ISumoPlugin plugin in PluginList.Plugins)
                plugin.Init(_currentProject);
            _basicDrawingBoard.PlantView.DisableEvents = false;
        }

        /// <summary>
        /// Makes the given project current and points _table at its plant. It then pushes the
        /// project into the panels and selects the starting tab.
        /// </summary>
        private void setProjectToTabs(Logic.Projects.V1.BasicProject project)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { setProjectToTabs(project); }));
                return;
            }

            _currentProject = project;
            _table = _currentProject.Plant;
            
            // The pipe-name and unit-name display settings follow the menu check states. Connector
            // circles come from the INI, defaulting to off.
            SumoSettings.WorkingTableSettings.ShowPipeNames = mi_pipenames.Checked;
            SumoSettings.WorkingTableSettings.ShowProcUnitNames = mi_showProcUnitnames.Checked;
            SumoSettings.WorkingTableSettings.ShowConnCircles = GSE.Settings.INI.GetBoolean("Default_ShowConnectorCircles", false);

            if (_table != null && _table.GlobalModel != null)
                lb_model.Text = _table.GlobalModel.Name;

            inputconstants.Project = project;
            msetup.Project = project;
            monitor.Project = project;
            plantwide.Project = project;
            
            if (_basicDrawingBoard != null && _basicDrawingBoard.PlantView != null)
            {
                _statusMgr.SetZoom(_basicDrawingBoard.PlantView.Zoom);
            }

            // Viewer licenses open on the Simulate tab. Otherwise StartOnConfigure selects the
            // drawing board, and any other case passes -1 as the tab.
            if (GSE.License.Result == LicenseTypeResult.Viewer)
            {
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(), (int)DyTabNames.Simulate, tc.SelectedTabIndex, true));
            }
            else
            {
                if (GSE.CommandLineArguments.StartOnConfigure)
                {
                    tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(), (int)DyTabNames.DrawingBoard, tc.SelectedTabIndex, true));
                }
                else
                {
                    tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(), -1, tc.SelectedTabIndex, true));
                }
            }
        }

        /// <summary>
        /// Runs its body only while no splash exists. A MainRect height of 0 fills the screen's
        /// working area; otherwise the window takes the rectangle and state from the command line.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (form_splash == null)
            {
                if (GSE.CommandLineArguments.MainRect.Size.Height == 0)
                {
                    Screen screen = Screen.FromControl(this);
                    Height = screen.WorkingArea.Height;
                    Width = screen.WorkingArea.Width;
                    Location = screen.WorkingArea.Location;
                }
                else
                {
                    this.Top = GSE.CommandLineArguments.MainRect.Top;
                    this.Left = GSE.CommandLineArguments.MainRect.Left;
                    this.Width = GSE.CommandLineArguments.MainRect.Width;
                    this.Height = GSE.CommandLineArguments.MainRect.Height;
                    this.WindowState = GSE.CommandLineArguments.MainWindowState;
                }
                // The main form stays hidden while the splash is shown.
                Visible = false;
                
                form_loading = new LoadingForm(Screen.FromControl(this),null,true);
                form_splash = new LoadingForm(Screen.FromControl(this), ImageCache.LongLogo, true);
                form_splash.Load += new EventHandler(form_splash_Load);
                // Test runs show the splash modeless. Otherwise ShowDialog blocks here until the
                // splash is closed.
                if (GSE.CommandLineArguments.TriggerTest)
                {
                    form_splash.Show();
                }
                else
                {
                    form_splash.ShowDialog();
                }
            }
        }

        private void form_splash_Load(object sender, EventArgs e)
        {
            // A WinForms timer with its default interval defers SplashInit until the splash is up
            // and the message loop is running.
            System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
            tm.Tick += new EventHandler(splashInit_Tick);
            tm.Start();
        }

        private void splashInit_Tick(object sender, EventArgs e)
        {
            // The timer is stopped and disposed first, so SplashInit runs only once.
            System.Windows.Forms.Timer tm = (System.Windows.Forms.Timer)sender;
            tm.Stop();
            tm.Dispose();
            SplashInit();
        }

        private void SplashInfo(string info)
        {
            if (form_splash != null)
            {
                // A progress of -1 passes only the message text. Refresh repaints at once, because
                // the startup work runs on the UI thread.
                form_splash.project_LoadingEvent(this, new ProgressEventArgs(info, -1));
                form_splash.Refresh();
            }
        }

        /// <summary>
        /// Finishes startup once the splash is done. It hooks FormClosing, detaches MainForm_Shown
        /// and closes the splash, which ends the modal ShowDialog. A failed license check closes
        /// the main form.
        /// </summary>
        public void MainForm_OldShown()
        {
            this.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            this.Shown -= new EventHandler(MainForm_Shown);

            form_splash.Close();
            if (false == handleLicense())
            {
                Close();
                return;
            }

            // A test run, or opening a project named on the command line, is deferred to
            // _loadtimer firing after 100 ms. If neither applies, the timer is not started.
            if (GSE.CommandLineArguments.TriggerTest)
            {
                _loadtimer.Interval = 100;
                _loadtimer.Tick += new EventHandler(_loadtimer_Tick);
                _loadtimer.Start();
            }
            else if (!string.IsNullOrEmpty(GSE.CommandLineArguments.OpenProject))
            {
                if (GSE.CommandLineArguments.StartOnConfigure)
                {
                    tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(), (int)DyTabNames.DrawingBoard, tc.SelectedTabIndex, true));
                }
                // A missing project file is reported and the load timer is never started.
                if (!SumoFileHandler.Exists(GSE.CommandLineArguments.OpenProject))
                {
                    SumoMessageBox.Show("Unable to open project: " + GSE.CommandLineArguments.OpenProject,"Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                _loadtimer.Interval = 100;
                _loadtimer.Tick += new EventHandler(_loadtimer_Tick);
                _loadtimer.Start();
            }
        }

        private void _performanceTimer_Tick(object sender, EventArgs e)
        {
            // The working set is in bytes; both the current value and the running peak are shown
            // divided by _mega.
            _memory = Environment.WorkingSet;
            if (_memory > _maxmemory)
            {
                _maxmemory = _memory;
            }
            ts_log.Text = string.Format("RAM: {0} Max: {1} E: {2}", _memory / _mega , _maxmemory / _mega, _expanding);
        }

        private void _loadtimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so a long open does not let it fire again. It is disposed
            // and nulled afterwards, so it fires only once.
            _loadtimer.Stop();
            if (GSE.CommandLineArguments.TriggerTest)
            {
                PluginList.Testing.Execute(GSE.CommandLineArguments.SingleTest, GSE.CommandLineArguments.TestHasSteady);
            }
            else
            {
                openProject(GSE.CommandLineArguments.OpenProject);
            }
            _loadtimer.Dispose();
            _loadtimer = null;
        }

        private void SetupAutosave()
        {
            // The INI interval is used as the timer interval in milliseconds. The timer starts
            // only with a positive interval and autosave switched on. Otherwise the timer's state
            // is left as it is.
            int interval = GSE.Settings.INI.GetInteger("AutoSave_Interval", 0);
            bool active = GSE.Settings.INI.GetBoolean("AutoSave_On", false);
            if (interval > 0 & active)
            {
                tm_autosave.Interval = interval;
                tm_autosave.Start();
            }
        }
    }
}
