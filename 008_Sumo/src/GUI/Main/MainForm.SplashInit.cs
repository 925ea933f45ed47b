/*
 * Drives the main form's startup and its later reactions to edits, builds and the engine.
 * SplashInit runs in a fixed order: it loads languages (falling back to English on failure) and
 * hands the GUI panels to the global GSE object. It then parses the system code, builds the
 * drawing board, creates a default project, wires builder and engine events and checks the build
 * data files. Either failed check closes the form before anything later runs. Setup ends by
 * starting a one-second plantwide-file check and a background worker that re-expands every unit
 * whenever a new plant-modifying command shows up in the undo history. The remaining handlers turn
 * drawing-board buttons, model changes and executed undo commands into grouped commands or view
 * refreshes, and Rebuild starts the model builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using System.IO;
using System.Media;

using AlriBex;
using AlriBex.Support;
using System.ComponentModel;
using System.Threading;
using Sumo.Engine;
using Sumo.Logic.SystemCodes;
using Sumo.Logic.SystemCodes.Commands;
using Sumo.Logic.Plants;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.Dialogs;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Charts;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.ModelConfiguration.Commands;
using Sumo.GUI.Panels.Simulation;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.Support.Logging;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Translation;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Undomanager;
using Sumo.Logic.SystemCodes.Commands;
using AlriBex.Support;
using Sumo.GUI.Basic.VariableTrees;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// Creation of the main gui form
    /// </summary>
    internal partial class MainForm : Form
    {
        #region Splash Init

        /// <summary>
        /// Initialization of the languagesupport
        /// And registration of some events
        /// This has to be done before showing a messagebox in the constructor
        /// Because we need the language full initialized
        /// </summary>
        public void SplashInit()
        {
            // The DoWork loop polls CancellationPending, and BackgroundWorker.CancelAsync throws
            // unless this flag is set.
            _backgroundExpander.WorkerSupportsCancellation = true;

            SystemCodeParser sysParser;

            try
            {
                SplashInfo("Loading Languages");

                // load the languages
                LanguageSupport.Instance().Init(GSE.Settings.ProcessCodes);
                // Init loads the language data first; only then can the default language from the
                // settings be selected.
                LanguageSupport.Instance().ChangeLanguage(GSE.Settings.GetDefaultLanguage());

                // and we need them for low-level access to several dialogs 
                var languages = string.Join("\t", LanguageSupport.Instance().GetLanguages());
                // The dialog library receives a tab-separated table as a char array. Its first row
                // is "code" followed by each language name. Each later row is a label followed by
                // the strings GetLangLine returns for one key, and every row ends with a newline.
                AlriBex.Language.Init(
                    (@"code" + "\t" + languages + 
                    "\nCULTUREINFO" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@CULTUREINFO", "en")) +
                    "\nChart colors" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_CHART", "@TR_COLORDIALOG_CHART")) +
                    "\nOther colors" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_OTHER", "@TR_COLORDIALOG_OTHER")) +
                    "\nRandom colors" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_RANDOM", "TR_COLORDIALOG_RANDOM")) +
                    "\nGradient colors" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_GRADIENT", "@TR_COLORDIALOG_GRADIENT")) +
                    "\nCustom colors" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_CUSTOM", "@TR_COLORDIALOG_CUSTOM")) +
                    "\nDRAG" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_COLORDIALOG_DRAG", "@TR_COLORDIALOG_DRAG")) +
                    "\nOK" + "\t" + string.Join("\t", LanguageSupport.Instance().GetLangLine("@TR_GUI_GENERALBUTTON_OK", "@TR_GUI_GENERALBUTTON_OK")) +
                    "\n").ToCharArray());

            }
            catch (Exception ex)
            {
                // A failure anywhere above is logged, and English is then forced so that later
                // message boxes still have text.
                GSE.Logger.LogException(ex);

                // because when a parser has since a problem, the default language most of the time isn't available
                // and we need at least one there for messageboxes
                try { LanguageSupport.Instance().ChangeLanguage("English"); }
                catch (Exception ex2) { GSE.Logger.LogException(ex2); }
            }

            // GSE is filled with the panels and services here, before the system code is parsed
            // and before Init() and SanityCheck run.
            SplashInfo("Setting up Environment");

            // Here we let the GSE receive the needed objects from the rest of the GUI
            GSE.PlantSetup = dboard;
            GSE.ModelSetup = msetup;
            GSE.PlantWide = plantwide;

            GSE.InputConstants = this.inputconstants;
            GSE.InputSetup = this.inputsetup;
            GSE.OutputSetup = monitor;
            GSE.Simulate = sim;
            GSE.WorkingTable = new WorkingTable();

            GSE.NoteForm = this.form_notes;
            GSE.ScriptForm = this.form_script;
            GSE.MainForm = this;

            GSE.DPIHandler = _dpihandler;

            GSE.UnitExpander = new UnitExpander();

            SplashInfo("Loading Systemcode");

            // create the parser and load the systemcode
            sysParser = new SystemCodeParser();

            GSE.UnitExpander.RefreshExpander(null);
            GSE.SystemCode = sysParser.Parse(); // parse the systemcode

            // A null result means parsing failed. The message key is built from LastError, so each
            // error value maps to its own translated text. The form closes and setup stops, so
            // none of the events below get registered.
            if (GSE.SystemCode == null)
            {
                // systemcode loading failed - this should be done 
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SYSTEMCODEPARSING_" + sysParser.LastError.ToString(), sysParser.DuplicatedMessage), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            SplashInfo("Setting up the drawing board");

            // Puts every system-code parameter whose value converts to a double into the
            // converter's known values, keyed by its symbol. NaN serves as the failure marker:
            // "3.5" stores 3.5, while a non-numeric value comes back as NaN and is skipped.
            var parameters = GSE.SystemCode.Settings.ParameterByKey;
            foreach (var param in parameters)
            {
                double result = SumoConverter.ToDouble(param.Value.Value, double.NaN);
                if (!Double.IsNaN(result))
                {
                    SumoConverter.KnownValues[param.Value.Symbol] = result;
                }
            }

            InsertSymbolForm.Init(GSE.SystemCode);

            // load all the components
            _basicDrawingBoard = new BasicDrawingBoard();
            _basicDrawingBoard.Dock = DockStyle.Fill;

            _basicDrawingBoard.AllowBasicUnitSelect = false;
            _basicDrawingBoard.AllowPopupPanels = false;
            _basicDrawingBoard.AllowRectangleUnitSelect = true;
            // A sumo file received by the board is passed to LoadNewProject.
            _basicDrawingBoard.ReceivedSumoFile.RegisterPermanent(LoadNewProject);

            GSE.DrawingBoard = _basicDrawingBoard;
            HoverFocusHelper.RegisterControl(_basicDrawingBoard);

            _basicDrawingBoard.BackColor = Color.White;
            _basicDrawingBoard.Font = new Font("Calibri", 9.75f, FontStyle.Bold);

            // Runs only after every GSE field above has been assigned.
            GSE.SanityCheck();

            _projectFactory = new BasicProjectFactory();

            Init();

            // support the statusbar
            _statusMgr = new StatusBarMgr(ss, lb_status, lb_graphicsStatus, bt_messagepane);

            // create a default project
            SplashInfo("Creating default project");

            // Comes after the status bar manager exists and after Init().
            createDefaultProject();

            SplashInfo("Loading Events");

            // register events
            this.msetup.ModelChanged.RegisterPermanent(msetup_ModelChanged);
            TextBroadcaster.Broadcasting.RegisterPermanent(_statusMgr.BroadcastHandler);

            // statusbar events
            this._builder.BuildStarted.RegisterPermanent(_statusMgr.OnBuildStarted);
            this._builder.BuildFinished.RegisterPermanent(_statusMgr.OnBuildFinished);
            this._builder.BuildError.RegisterPermanent(_statusMgr.OnBuildError);
            this._builder.BuildAborted.RegisterPermanent(_statusMgr.OnBuildAborted);

            // the rest
            this._builder.BuildFinished.RegisterPermanent(GSE.Engine.OnBuildFinished);
            this._builder.BuildStarted.RegisterPermanent(_builder_BuildStarted);
            this._builder.BuildStarted.RegisterPermanent(this.monitor.OnBuildStarted);
            this._builder.BuildFinished.RegisterPermanent(_builder_BuildFinished);
            // The run-time variables pool is hooked to BeforeModelLoaded, so it is notified ahead
            // of the ModelLoaded subscribers registered below.
            GSE.Engine.BeforeModelLoaded.RegisterPermanent(Sumo.Engine.RunTimeVariablesPool.Instance.OnModelLoaded);
            GSE.Engine.ModelLoaded.RegisterPermanent(sim.OnModelLoaded);
            GSE.Engine.ModelLoaded.RegisterPermanent(monitor.OnModelLoaded);
            GSE.Engine.ModelLoaded.RegisterPermanent(plantwide.OnModelLoaded);
            GSE.Engine.ModelLoaded.RegisterPermanent(OnModelLoaded);
            GSE.Engine.ModelInitialized.RegisterPermanent(sim.OnModelInitialized);
            GSE.Engine.AfterModelInitialized.RegisterPermanent(_statusMgr.AfterModelInitialized);
            GSE.Engine.ModelUnloaded.RegisterPermanent(sim.OnModelUnloaded);
            GSE.Engine.ModelUnloaded.RegisterPermanent(monitor.OnModelUnloaded);
            GSE.Engine.ModelUnloaded.RegisterPermanent(Sumo.Engine.RunTimeVariablesPool.Instance.OnModelUnloaded);
            GSE.Engine.ModelUnloaded.RegisterPermanent(_statusMgr.OnModelUnloaded);
            // Registered after msetup_ModelChanged, so the monitor is added as the second
            // ModelChanged handler.
            this.msetup.ModelChanged.RegisterPermanent(monitor.OnModelChanged);

            GSE.Engine.IsRunningChanged.RegisterPermanent(inputconstants.engine_IsRunningChanged);
            GSE.Engine.SystemStateLoaded.RegisterPermanent(sim.OnEngineSystemStateLoaded);
            GSE.Engine.CallbackStarted.RegisterPermanent(sim.OnCallbackStarted);
            GSE.Engine.CallbackEnded.RegisterPermanent(sim.OnCallbackEnded);
            GSE.Engine.SimulationFinished.RegisterPermanent(_engine_SimulationFinished);

            TextBroadcaster.BroadcastingMsg.RegisterPermanent(_statusMgr.OnMessageArrived);
            _basicDrawingBoard.ButtonClicked.RegisterPermanent(this.bdbButtonClicked);
            SumoFileHandler.Init(GSE.Logger);
            // Root of the data folder under BuildPath, i.e. build/mingw/bin/data.
            SumoFileRestrictor.Init(Path.Combine(GSE.Settings.BuildPath, "build", "mingw", "bin", "data"));

            // Any file error reported by the restrictor stops startup unless the test trigger was
            // given on the command line. In that case Initialized stays false and the timer and
            // worker never start.
            if (SumoFileRestrictor.Errors.Count > 0 && !GSE.CommandLineArguments.TriggerTest)
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_INIT_PCCORRUPTION", string.Join("\n", SumoFileRestrictor.Errors)));
                Close();
                return;
            }

            // Set only once every startup check above has passed.
            Initialized = true;
            // The plantwide file check runs once per second.
            _plantwideChecker.Interval = 1000;
            _plantwideChecker.Tick += new EventHandler(_plantwideChecker_Tick);
            _plantwideChecker.Start();

            MainForm_OldLoad();

            _errorpanel.BringToFront(); // the versioncheck already may have displayed a tooltip that we don't want to be covered by this one, so put this above
            _errorpanel.Show();
            _errorpanel.Hide();
            Visible = true;

            MainForm_OldShown();
            // If a preceding call closed the form, it is disposed, and the background worker is
            // not started.
            if (!IsDisposed)
            {
                Refresh();
                // Form.Opacity is clamped to the 0 to 1 range, so 100 ends up fully opaque.
                Opacity = 100; // so the close button remains black
                _backgroundExpander.DoWork += _backgroundExpander_DoWork;
                _backgroundExpander.RunWorkerAsync();
            }
        }

        /// <summary>
        /// After each model load, clears the Loaded flag on every input data table of every unit in
        /// GSE's working table.
        /// </summary>
        private void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            foreach (var unit in GSE.WorkingTable.Units.Values)
            {
                foreach (var table in unit.InputData)
                {
                    table.Loaded = false;
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms until cancelled. It expands units only when the newest
        /// plant-modifying command differs by reference from the last one fully processed.
        /// </summary>
        private void _backgroundExpander_DoWork(object sender, DoWorkEventArgs e)
        {
            // Thread names can be set only once, and worker threads may be reused, so the name is
            // set only when none exists.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Background Expander";
            }

            // Starts as null, so a history whose newest plant-modifying command is also null
            // counts as up to date and reports "OK".
            ICommand prev =null;
            
            while (!_backgroundExpander.CancellationPending)
            {
                // when loading a file, don't start doing anything with the unit expansion
                // the plant might be messed up
                if (!_loadingFile)
                {
                    var lastCommand = UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.PlantModifyingCommand);
                    if (lastCommand != prev)
                    {
                        // "WIP" marks expansion in progress and "OK" marks the units as current
                        // for the latest command.
                        _expanding = "WIP";
                        try
                        {
                            // Loops over a copy of the unit collection taken at this moment.
                            foreach (var unit in _table.Units.Values.ToList())
                            {
                                // Cancelling mid-loop returns without updating prev.
                                if(_backgroundExpander.CancellationPending) { return; }

                                GSE.UnitExpander.UpdateUnitParameters(_table, unit);
                                GSE.UnitExpander.UpdateUnitCode(_table, unit);
                            }
                            // Reached only when every unit expanded without error. After an
                            // exception prev keeps its old value, so the same command is retried
                            // on the next pass.
                            prev = lastCommand;
                        }
                        catch (Exception ex)
                        {
                            GSE.Logger.LogError("PROJECT", "Error during background expansion");
                            GSE.Logger.LogException(ex);
                        }
                    } else
                    {
                        _expanding = "OK";
                    }
                }
                // The pause also applies while a file is loading, so polling resumes at most 500
                // ms after loading ends.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Handles buttons that are clicked on the unit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdbButtonClicked(object sender, StringEventArgs e)
        {
            // Each recognised message is handled and returns. An unrecognised message does
            // nothing.
            if(e.Message == "Script")
            {
                mi_userscript_Click(sender, e);
                return;
            }
            if (e.Message == "Plantwide")
            {
                plantwide.bt_plantwide_Click(sender, e);
                return;
            }
            if (e.Message == "EnergyMode")
            {
                // The option change and the board refresh run inside one group tagged as a layout
                // change, which UndoManager_Executed checks to refresh the category viewer.
                GroupCommand newEnergyModeGroup = new GroupCommand();
                newEnergyModeGroup.Context = Constants.UndoManager.LayoutModifyCommand;
                UndoManager.Instance.BeginGroupCommandExecution(newEnergyModeGroup);
                var ceTable = msetup.ModelOptions.Tables["Energy"];
                // Picks the last row after row 0 that is not selected, falling back to row 0. With
                // rows [Off, On], Off selected gives On, and On selected leaves Off, so two rows
                // toggle.
                var ceOption = ceTable.Rows[0];
                for (int i = 1; i < ceTable.Rows.Count; i++)
                {
                    if (ceTable.Rows[i] != ceTable.Selected)
                    {
                        ceOption = ceTable.Rows[i];
                    }
                }
                UndoManager.Instance.Execute(new ChangeModelOptionCommand(_currentProject, ceTable, ceOption));
                dboard.table_SelectionChanged(sender, e);
                UndoManager.Instance.FinishGroupCommandExecution();
                return;
            }
            if (e.Message == "CFPMode")
            {
                GroupCommand newCFPModeGroup = new GroupCommand();
                newCFPModeGroup.Context = Constants.UndoManager.LayoutModifyCommand;
                UndoManager.Instance.BeginGroupCommandExecution(newCFPModeGroup);
                // Same toggle as EnergyMode, applied to the "CFPcalc" options table.
                var ceTable = msetup.ModelOptions.Tables["CFPcalc"];
                var ceOption = ceTable.Rows[0];
                for (int i = 1; i < ceTable.Rows.Count; i++)
                {
                    if (ceTable.Rows[i] != ceTable.Selected)
                    {
                        ceOption = ceTable.Rows[i];
                    }
                }
                UndoManager.Instance.Execute(new ChangeModelOptionCommand(_currentProject, ceTable, ceOption));
                dboard.table_SelectionChanged(sender, e);
                UndoManager.Instance.FinishGroupCommandExecution();
            }

        }

        private void _plantwideChecker_Tick(object sender, EventArgs e)
        {
            // Fires when a project is open, no file is loading and its plantwide code file no
            // longer exists.
            if(_currentProject != null && !_loadingFile && !SumoFileHandler.Exists(_currentProject.GetPlantWideCodeFilePathInvariant()))
            {
                GSE.Logger.LogError("PROJECT", "PLANTWIDE FILE LOST");
                // Saving and autosave are turned off, and the checker stops itself so the message
                // appears once.
                SetSaveEnabled(false);
                tm_autosave.Stop();
                _plantwideChecker.Stop();
                SumoMessageBox.Show("Plantwide file lost. Please send log to support@vendor.example. Saving is disabled to prevent the creation of unloadable .sumo file.");
            }
        }

        private void _builder_BuildStarted(object sender, EventArgs e)
        {
            // The first build keeps the chart tabs as they are; every later build resets them.
            if (_firstbuild == false)
            {
                // because the model also on a rebuild is accually filling and emptying 
                // it keeps its states

                foreach (OutputTab tab in this.monitor.GetChartTabs().TabPages)
                {
                    tab.Reset();
                }
            }
            _firstbuild = false;
        }

        private void _builder_BuildFinished(object sender, BuildFinishedArgs e)
        {
            // Every finished build marks the project as modified.
            _currentProject.IsProjectModified = true;
        }


        private void initBoardEvents(WorkingTable table)
        {
            _basicDrawingBoard.PlantView.ZoomChanged.RegisterPermanent(new EventHandler<FloatEventArgs>(_table_ZoomChanged));
            _basicDrawingBoard.PlantView.ZoomChanged.RegisterPermanent(_statusMgr.OnZoomChanged);
            // Zoom events fire only on change, so the current zoom is pushed to the status bar
            // once here.
            _statusMgr.SetZoom(_basicDrawingBoard.PlantView.Zoom);

            _basicDrawingBoard.Warning.RegisterPermanent(_statusMgr.OnWarningText);
            GSE.Engine.ModelLoaded.RegisterPermanent(_basicDrawingBoard.OnModelLoaded);
            _basicDrawingBoard.PlantModifyingBlink.RegisterPermanent(_basicDrawingBoard_PlantModifyingBlink);
            _basicDrawingBoard.ElementMovementBlink.RegisterPermanent(_basicDrawingBoard_ElementMovementBlink);
            _basicDrawingBoard.ElementClickBlink.RegisterPermanent(_basicDrawingBoard_ElementClickBlink);
        }

        private void _basicDrawingBoard_ElementClickBlink(object sender, EventArgs e)
        {
            // Blinks the input constants tab only while the simulation tab is selected.
            if(tc.SelectedTabIndex == this.sim.MyTabIndex)
            {
                tc.BlinkPage(this.tp_inputconstants);
            }
        }

        private void _basicDrawingBoard_ElementMovementBlink(object sender, EventArgs e)
        {
            // Blinks the monitor tab only while the simulation tab is selected.
            if (tc.SelectedTabIndex == this.sim.MyTabIndex)
            {
                tc.BlinkPage(this.tp_monitor);
            }
        }

        private void _table_ZoomChanged(object sender, FloatEventArgs e)
        {
            // Zoom events can arrive off the UI thread, so the call is re-run on the form's
            // thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => _table_ZoomChanged(sender, e)));
            }
            else
            {
                // The flag is raised while the zoom bar is set, so a nested call arriving during
                // that assignment leaves the bar alone.
                if (!_nozoombackfeed)
                {
                    _nozoombackfeed = true;
                    _zoombar.Value = ZoomFactorToZoomBar(e.Value);
                    _nozoombackfeed = false;
                }
            } 
        }

        private void _basicDrawingBoard_PlantModifyingBlink(object sender, EventArgs e)
        {
            this.tc.BlinkPage(this.tp_drawingboard);
        }

        private void msetup_ModelChanged(object sender, ModelChangedArgs e)
        {
            // Collects every change into one group so it executes as a single command: first the
            // global model, then the matching advanced option, then the other option tables.
            GroupCommand chapeau = new GroupCommand();
            chapeau.AddCommand(new ChangeGlobalModelCommand(_currentProject, e.Table, e.OldModel, e.NewModel));

            // Matching ignores case: a new model named "Sumo1" matches a row whose value is "model
            // sumo1". Every matching row adds its own command.
            string modelOption = ("model " + e.NewModel.Name).ToLowerInvariant();
            bool modelOptionFound = false;
            foreach (var entry in this.msetup.AdvancedMOP.Table.Rows)
            {
                if (modelOption == entry.Value.ToLowerInvariant())
                {
                    modelOptionFound = true;
                    chapeau.AddCommand(new ChangeModelOptionCommand(_currentProject, msetup.AdvancedMOP.Table, entry));
                }
            }
            if (modelOptionFound == false)
            {
                chapeau.AddCommand(new ChangeModelOptionCommand(_currentProject, msetup.AdvancedMOP.Table, msetup.AdvancedMOP));
            }

            // Every other table owned alongside the advanced option table re-applies its current
            // selection. Tables with nothing selected are skipped.
            foreach (var fellowTable in this.msetup.AdvancedMOP.Table.Owner.List)
            {
                if (fellowTable != this.msetup.AdvancedMOP.Table)
                {
                    if (fellowTable.Selected != null)
                    {
                        chapeau.AddCommand(new ChangeModelOptionCommand(_currentProject, fellowTable, fellowTable.Selected));
                    }
                }
            }

            UndoManager.Instance.Execute(chapeau);
        }

        private void assignDefaultGlobalModel()
        {
            _table.AssignDefaultGlobalModel();
        }

        // This is for updating the controls when the UndoManager changes
        private void UndoManager_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Commands may execute off the UI thread, so the handler re-runs itself on the form's
            // thread and returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => UndoManager_Executed(sender, e)));
                return;
            }

            this.pn_popupundo.Hide();
            if (_currentProject != null)
            {
                setProjectNameInTitle(_currentProject.Name);
            }

            // Context reactions are skipped while a file is loading.
            if (!_loadingFile)
            {
                if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
                {
                    _currentProject.OnPlantModified();
                }

                if (e.Command.InContext(Constants.UndoManager.LayoutModifyCommand))
                {
                    // The global "Energy" attribute decides whether energy unit types are listed
                    // alongside regular ones.
                    if (_table.GetGlobalAttributeValue("Energy"))
                    {
                        dboard.FillCategoryViewer(new ProcUnitType[] { ProcUnitType.Energy, ProcUnitType.Regular });
                    }
                    else
                    {
                        dboard.FillCategoryViewer(new ProcUnitType[] { ProcUnitType.Regular });
                    }
                    Refresh();
                }

                if (e.Command.InContext(Constants.UndoManager.ModelModifyingCommand))
                {
                    // Commands are collected first and executed after the loop, so any change they
                    // make to the units happens after the enumeration ends. They run directly
                    // rather than through UndoManager.Instance.Execute.
                    List<ICommand> goodModels = new List<ICommand>();
                    foreach (ProcUnit unit in _table.Units.Values)
                    {
                        if (unit.AutoChosenPU)
                        {
                            ProcUnit newModel;
                            Dictionary<string, Attribute<string>> problems;
                            newModel = unit.ModelBased.ChoosePrototype(_table, out problems);
                            goodModels.Add(new ChangeProcessUnitCommand(_currentProject, unit, newModel, true));
                        }
                    }
                    foreach (ICommand cmd in goodModels)
                    {
                        cmd.Execute();
                    }

                    // Validity is recomputed for every unit, including those not auto-chosen,
                    // after the prototype changes.
                    foreach (ProcUnit unit in _table.Units.Values)
                    {
                        Dictionary<string, Attribute<string>> problems;
                        unit.IsValidForModel = unit.ModelBased.IsValidModelForUnit(_table, unit, out problems);
                    }


                    Refresh();
                }

                if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
                {
                    sim.ParameterSelection.UpdateSelection(_table);
                }
            }
        }

        private void UndoManager_PopUpMessageToUndo(object sender, StringEventArgs e)
        {
            this.lb_undopopuptext.Text = e.Message;
            this.pn_popupundo.Visible = true;
            // Places the undo label 10 px right of the text. The panel width adds the text's left
            // offset to the undo label's right edge. With text at 8..200 and a 40 px undo label,
            // the label sits at 210..250 and the panel is 258 wide.
            this.lb_undo.Left = this.lb_undopopuptext.Right + 10;
            this.pn_popupundo.Width = this.lb_undo.Right + this.lb_undopopuptext.Left;
            this.pn_popupundo.BringToFront();
        }

        /// <summary>
        /// Rebuilds the model if needed
        /// </summary>
        private void Rebuild()
        {
            // An empty plant is left as it is, and any loaded model stays.
            if (_table.Units.Count == 0)
            {
                return;
            }

            // Builds when at least one real unit exists or the plantwide entry has its "Changed"
            // attribute set.
            if (_table.RealUnitCount > 0 || _table.Plantwide.Attributes.GetAttributeValue("Changed") == AttributePresent.True)	// only build the model if attributes are added to the plantwide entry
            {
                // The old model is unloaded and the old build and core messages are cleared before
                // the builder starts, so stale results are not shown next to the new build.
                GSE.Engine.UnloadModel();

                this._errorpanel.ClosePanel();
                _errorpanel.ClearMessages(Sumo.Support.DataManipulation.SumoMessageCategory.ModelBuilding);
                _errorpanel.ClearMessages(Sumo.Support.DataManipulation.SumoMessageCategory.CoreMessages);
                sim.LastSimulation.Reset();

                // Cleared before the build starts, marking the plant as current with what is being
                // built.
                _currentProject.IsPlantModified = false;
                _builder.InputFile = _currentProject.ModelXmlPath;
                _builder.OutputFile = _currentProject.ModelDllPath;
                this._builder.Start(_currentProject, _table);
                TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_BUILDPRECHECK"));
                this._basicDrawingBoard.PleaseRefresh();
            }
            else
            {
                GSE.Engine.UnloadModel();
                // dummy project = no building needed
                _currentProject.IsPlantModified = true; // so the model will autobuild/load when pressing play on the simulation tab
            }
        }
        #endregion
    }
}
