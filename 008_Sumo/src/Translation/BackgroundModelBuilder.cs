/*
 * Runs a model build on a background thread. The plant is translated into the input file, that
 * file is compared with the previous one so an unchanged model skips recompiling, and the SL
 * compiler turns it into the output file. Start, or a direct call to Build, drives doBuild, which
 * reports its outcome through the BuildStarted, BuildAborted, BuildFinished, XmlReady and
 * BuildError events and through broadcast messages. Abort and OnPlantModified can run on other
 * threads and share _aborting under _abortLock, while _buildLock keeps builds one at a time.
 * SetProject or Start must supply the project and table, and InputFile and OutputFile must be set,
 * before a build.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Translation.Interfaces;
using AlriBex.Support;
using Utl;
using System.Collections.Generic;

using System.Text;

namespace Sumo.Translation
{
    /// <summary>
    /// This manages the background building of a translated dynamic model for processes using the Sumo system.
    /// </summary>
    class BackgroundModelBuilder
    {
        #region Properties

        /// <summary> The input file (data) </summary>
        public string InputFile { get; set; }

        /// <summary> The output file (dll) to create. </summary>
        public string OutputFile { get; set; }

        /// <summary> Sets whether a build is currently under way. </summary>
        public bool BuildingInProgress { get { return _bipLock.Protect<bool>(() => _buildings > 0); } }

        /// <summary>
        /// Counts builds up and down instead of storing a flag. Build calls it with true before
        /// doBuild and with false in a finally block, so the count returns to zero even when
        /// doBuild throws.
        /// </summary>
        private void SetBuildingInProgress(bool value)
        {
            _bipLock.Protect(() =>
            {
                if (value) _buildings++;
                else _buildings--;
            });
            
        }
        #endregion // Properties


        #region Data Members

        /// <summary>
        /// Supplies the data path, the plant-modified event and the plant-wide code path. doBuild
        /// dereferences it without a null check, so it must be set before a build runs.
        /// </summary>
        private BasicProject _project;
        /// <summary>
        /// Number of builds currently running; it is read and changed only inside _bipLock.
        /// </summary>
        private int _buildings;

        private MixedSettingsMgr _settings;
        private TranslatorWrapper _translator;
        private SLCompilerAbstractWrapper _slcompiler;
        private Sumo.Engine.ProtoEngine _engine;
        private WorkingTable _table;
        private Thread _buildThread;

        /// <summary>
        /// Set by Abort and cleared at the start of each Build. doBuild checks it after
        /// translation, after compilation and when an exception escapes, so that it reports an
        /// abort instead of a result or an error.
        /// </summary>
        private bool _aborting;

        private Lock _bipLock = new Lock();
        private Lock _abortLock = new Lock();
        private Lock _buildLock = new Lock();
        #endregion // Data Members


        #region Events

        /// <summary> This event is raised as soon as the build starts </summary>
        public AlriBex.Support.Event BuildStarted = new AlriBex.Support.Event(true);

        /// <summary> This event is raised when the build has been aborted. </summary>
        public AlriBex.Support.Event BuildAborted = new AlriBex.Support.Event(true);

        /// <summary> This event is raised when the build has successfully finished. </summary>
        public Event<BuildFinishedArgs> BuildFinished = new Event<BuildFinishedArgs>(true);

        /// <summary> Signals XML is ready. This is useful if we're just interested in debugging the XML, and nothing else. </summary>
        public Event<bool> XmlReady = new Event<bool>(true);

        /// <summary> This event is raised when an error occurred while building. </summary>
        public Event<BuildErrorArgs> BuildError = new Event<BuildErrorArgs>(true);


        #endregion  // Events


        #region Constructor

        /// <summary> Constructor </summary>
        public BackgroundModelBuilder(MixedSettingsMgr settings, TranslatorWrapper translator, SLCompilerAbstractWrapper slcompiler, Sumo.Engine.ProtoEngine engine)
        {
            _settings = settings;
            _translator = translator;
            _slcompiler = slcompiler;
            _engine = engine;

            // Reads the line split from the INI key SLCompiler_LineSplit, with a default of 0.
            // SetLinesSplit throws for a negative value and SetBuildPath throws when the build
            // directory is missing, so construction fails on bad settings.
            _slcompiler.SetLinesSplit(_settings.INI.GetInteger("SLCompiler_LineSplit", 0));
            _slcompiler.SetBuildPath(_settings.BuildPath);
        }

        #endregion // Constructor


        #region Starting and stopping

        /// <summary>
        /// Sets the project to build, together with its plant.
        /// </summary>
        public void SetProject(BasicProject project)
        {
            // Unlike Start, this takes the table from the project's plant and starts no thread, so
            // a caller can then run Build on its own thread.
            _project = project;
            _table = project.Plant;
            // Throws ArgumentException when the project data directory does not exist.
            _slcompiler.SetSourcePath(project.ProjectDataPath);
        }

        /// <summary>
        /// Starts the background build process for the model.
        /// </summary>
        /// <param name="table">The plant being built.</param>
        public void Start(BasicProject project, WorkingTable table)
        {
            _project = project;
            _slcompiler.SetSourcePath(project.ProjectDataPath);
            _table = table;
            _buildThread = new Thread(Build);
            // The invariant culture keeps number and date formatting on the build thread
            // independent of the user's locale. IsBackground lets the process exit without waiting
            // for a running build.
            _buildThread.CurrentCulture = _buildThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            _buildThread.Name = "Build Thread";
            _buildThread.IsBackground = true;
            _buildThread.Start();
        }

        public void Abort()
        {
             _abortLock.Protect(() => 
             {
                // doBuild reads this flag later and turns its result into BuildAborted.
                _aborting = true;

                // The translator is asked to stop XML generation, and the thread reference is
                // dropped, only when the build thread is in the Background state. The compiler is
                // asked to abort in every case.
                if (_buildThread != null && _buildThread.ThreadState == ThreadState.Background)
                {
                    if (_translator != null && _translator.Translator != null)
                    {
                        _translator.Translator.IsXmlGenerationCanceled = true;
                    }

                    _buildThread = null;
                }
                _slcompiler.Abort();
             });
            
        }

        /// <summary>
        /// Build registers this handler for the length of a build. A plant change during a build
        /// marks the project modified and aborts the build, so the stale model is not finished.
        /// Outside a build the handler does nothing.
        /// </summary>
        public void OnPlantModified(object sender, EventArgs e)
        {
            if (BuildingInProgress)
            {
                _project.IsPlantModified = true;
                Abort();
            }
        }

        #endregion  // Starting and Stopping


        #region Building and Compiling

        /// <summary> Actually executes the build process in another thread. </summary>
        public void Build() 
        {
            // The handler is registered before _buildLock is taken and removed after doBuild
            // returns, so plant changes during the whole build reach OnPlantModified.
            if (_project != null)
            {
                _project.PlantModified.RegisterPermanent(OnPlantModified);
            }

            // Makes overlapping Build calls wait, so the engine unload, file moves and compilation
            // of two builds never interleave.
            _buildLock.Protect(() =>
            {
                SetBuildingInProgress(true);

                // Clears any abort left over from an earlier build before this one starts.
                _abortLock.Protect(() => _aborting = false);
                try
                {
                    // The engine unloads its model before the output file is rebuilt; doBuild
                    // later deletes that file and runs GC.Collect before compiling.
                    _engine.UnloadModel();
                    PluginList.RecycleChecker.Explore();                    
                    doBuild();                  
                }
                finally
                {
                    SetBuildingInProgress(false);
                }

                if (_project != null)
                {
                    _project.PlantModified.Unregister(OnPlantModified);
                }
            });
            
       }

        /// <summary>
        /// Raises BuildStarted, then usually ends with BuildAborted, BuildFinished or BuildError,
        /// or stops after XmlReady when the translation options contain a dash. Exceptions are
        /// caught at the end and reported together with the step held in state.
        /// </summary>
        private void doBuild() {
            BuildState state = BuildState.Starting;
            try {
                BuildStarted.Invoke(this, EventArgs.Empty);

                bool success = false;

                // Missing file names throw IOException, which the general catch below reports as
                // BuildError in the Starting state.
                if (String.IsNullOrEmpty(InputFile))
                {
                    throw new IOException("Input file not specified");
                }

                if (String.IsNullOrEmpty(OutputFile))
                {
                    throw new IOException("Output file not specified");
                }
                
                // A leftover _old copy must be removed before the current input can be moved
                // there. When deleting it fails, doBuild restarts from the top after one second,
                // which raises BuildStarted again, and keeps retrying until the delete succeeds.
                if (SumoFileHandler.Exists(InputFile + "_old"))
                {
                    try
                    {
                        SumoFileHandler.Delete(InputFile + "_old");
                    }
                    catch (Exception)
                    {
                        GSE.Logger.LogInfo("PROJECT", "Deleting build files failed, retry in 1 second");
                        Thread.Sleep(1000);
                        doBuild();
                        return;
                    }
                }

                if (SumoFileHandler.Exists(InputFile))
                {
                    try
                    {
                        // success becomes true only when the previous input is kept as _old, which
                        // later allows the old and new XML to be compared. If the move fails, the
                        // input is deleted instead, and a failed delete retries the whole build
                        // after one second.
                        SumoFileHandler.Move(InputFile, InputFile + "_old");
                        success = true; // indicate that we moved an old file, in case the new build fails, we can put that one back                        
                    }
                    catch (Exception e)
                    {
                        GSE.Logger.LogException(e);
                        try
                        {
                            SumoFileHandler.Delete(InputFile);
                        }
                        catch (Exception ex)
                        {
                            GSE.Logger.LogException(ex);
                            GSE.Logger.LogInfo("PROJECT", "Deleting build files failed, retry in 1 second");
                            Thread.Sleep(1000);
                            doBuild();
                            return;
                        }
                    }
                }

                // Without an existing output file the comparison shortcut is disabled, because
                // unchanged XML would otherwise finish with no model to load.
                if (!SumoFileHandler.Exists(OutputFile))
                {
                    success = false;
                }

                PlantwideInfo info = new PlantwideInfo();

                // Each plant-wide equation page adds its code and control variables to info, which
                // the translator receives together with the table.
                foreach (GeneralEquationTab et in GSE.PlantWide.GetPages())
                {
                    et.CreatePlantWideCode(info);
                }

                // The translator writes its XML to InputFile, which is the file the compiler later
                // reads.
                _translator.SetOutputFilePath(InputFile);
                _translator.SetPlantWideCodeFilePath(_project.GetPlantWideCodeFilePathInvariant());

                state = BuildState.Translation;
                // A false result, a missing input file or a pending abort each end the build with
                // BuildAborted; a failed translation raises no error.
                if (!_translator.Translate(_table, info) || !SumoFileHandler.Exists(InputFile) || _aborting)
                {
                    BuildAborted.Invoke(this, EventArgs.Empty);
                    return;
                }

                state = BuildState.Intermediate;

                // if there are no actual changes to the XML, then there is no
                // reason to rebuild the model
                if (success && !SumoSettings.GUISettings.PullExamples)
                {
                    // Both files are read whole and compared as strings. Identical XML reuses the
                    // existing output file and raises BuildFinished without compiling. A read
                    // failure is only logged, and the build continues to compilation.
                    try
                    {
                        StreamReader sr = new StreamReader(InputFile);
                        string newXml = sr.ReadToEnd();
                        sr.Close();

                        StreamReader oldSr = new StreamReader(InputFile + "_old");
                        string oldXml = oldSr.ReadToEnd();
                        oldSr.Close();

                        if (newXml == oldXml)
                        {
                            BuildFinished.Invoke(this, new BuildFinishedArgs(OutputFile, _table));
                            TextBroadcaster.Broadcast(this, null, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_MODELBUILDER_OLDDLLGOOD"));
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        GSE.Logger.LogException(e);
                    }
                }



                // THIS PART OF THE BUILD PROCESS IS SKIPPED IF JUST DEBUGGING XML
                var translationOptions = _settings.INI.GetString("TranslationOptions", "");
                // The flag passed to XmlReady tells whether the options contain a dash; in that
                // case the build stops here and nothing is compiled.
                XmlReady.Invoke(this, translationOptions.Contains("-"));
                if (translationOptions.Contains("-"))
                {
                    TextBroadcaster.Broadcast(this, this, BroadCastType.Status, "XML ready");
                    return;
                }

                // An output file that cannot be deleted raises GUIFriendlyException, which the
                // catch below handles while state is still Intermediate.
                if (SumoFileHandler.Exists(OutputFile))
                {
                    // we handle the delete here because we need to be able to guarantee a valid output
                    // we cannot guarantee this on the SLCompiler side
                    try
                    {
                        SumoFileHandler.Delete(OutputFile);
                    }
                    catch (IOException e)
                    {
                        GSE.Logger.LogException(e);

                        // can't delete dll
                        throw new GUIFriendlyException(
                            String.Format("Unable to delete output file"),    // Internal Message
                            "@ERROR_MODELBUILDER_UNABLETODELETEDLL",        // Localizable message
                            ExceptionSource.CONVERTER)                      // Source
                        { Data = { { ExDataKey.PATH, OutputFile } } };      // Context  
                    }
                }

                // Collect the garbage so that we can unload the DLL
                      
                GC.Collect(); 

                // don't continue if we have no file to process, trust in Translator.cs
                _slcompiler.SetInputFile(InputFile);
                // SetInputFile throws ArgumentException if the translated file has vanished, and
                // SetOutputFile throws on an empty path; both reach the general catch.
                _slcompiler.SetOutputFile(OutputFile);

                state = BuildState.Compilation;

                // TidyDirectory runs on the project data path before compiling; on failure,
                // CheckDirectory reads the same path to list the compilation errors.
                CompilationErrorToHuman.TidyDirectory(_project.ProjectDataPath);

                CompilationResult result = _slcompiler.SLCompile();
                state = BuildState.Finishing;
                // An Aborted result while this builder's _aborting is false returns without
                // raising any event.
                if (result == CompilationResult.Aborted && !_aborting) return;

                // _aborting is checked before the output file, so a file left by an aborted
                // compile is not reported as finished.
                if (_aborting)
                {
                    GSE.Logger.LogInfo("PROJECT", "Build aborted");
                    BuildAborted.Invoke(this, EventArgs.Empty);
                }
                else if (SumoFileHandler.Exists(OutputFile))
                {
                    GSE.Logger.LogInfo("PROJECT", "Build finished");
                    BuildFinished.Invoke(this, new BuildFinishedArgs(OutputFile, _table));
                }
                else
                {
                    GSE.Logger.LogInfo("PROJECT", "Build failed");
                    // The compiler's LastError goes into the failure message, and at most three
                    // detailed errors follow it.
                    TextBroadcaster.Broadcast(this, new SumoMessage(
                        SumoMessageCategory.ModelBuilding,
                        LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_SLCOMPILERFAILED", _slcompiler.LastError),
                        "", BasicErrorTypes.Error));



                    try
                    {
                        List<CompilationError> errors = CompilationErrorToHuman.CheckDirectory(_project.ProjectDataPath);
                        int errorCount = 0;
                        foreach (CompilationError err in errors)
                        {
                            // Each error is shown as two messages: the XML equation as an Error,
                            // and a multi-line Info block with the file, line, message, C++ and
                            // XML equations and variable types.
                            StringBuilder expStr = new StringBuilder();
                            expStr.Append($"FILE:    {err.FileName}");
                            expStr.Append($"\nLINE:    {err.Line}");
                            expStr.Append($"\nMESSAGE: {err.Message}");
                            expStr.Append($"\nCPPEQ:   {err.CPPEquation}");
                            expStr.Append($"\nXMLEQ:   {err.Equation}");
                            expStr.Append($"\nVARIABLES:");
                            foreach (var n in err.VariableTypes)
                            {
                                expStr.Append($"\n  {n.Key}: {n.Value}");
                            }
                            
                            TextBroadcaster.Broadcast(this, new SumoMessage(
                                SumoMessageCategory.ModelBuilding, err.Equation, "", BasicErrorTypes.Error));
                            TextBroadcaster.Broadcast(this, new SumoMessage(
                                SumoMessageCategory.ModelBuilding, expStr.ToString(), "", BasicErrorTypes.Info));

                            errorCount++;
                            // After the third detailed error, a summary with the total count is
                            // shown and the loop stops. For example, 5 errors give 3 detailed
                            // pairs and one summary carrying 5, and exactly 3 errors also give a
                            // summary; fewer than 3 give none.
                            if (errorCount >= 3)
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(
                                    SumoMessageCategory.ModelBuilding, LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_COMPILATIONERRORCOUNT", errors.Count.ToString()),
                                    "", BasicErrorTypes.Error));
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures while reading the errors are only logged, so BuildError below
                        // is still raised.
                        GSE.Logger.LogException(e);
                    }


                    // Reports the Compilation state here rather than the current value of state,
                    // which is Finishing.
                    BuildError.Invoke(this, new BuildErrorArgs(LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_SLCOMPILERFAILED", _slcompiler.LastError), BuildState.Compilation));
                }
            }
            catch (GUIFriendlyException e)
            {
                // GUIFriendlyException carries a language entry and its parameters, so the user
                // sees a translated message, and the step reached is passed on in state.
                GSE.Logger.LogException(e);
                GSE.Logger.LogError("EXCEPTION", e.DataToString());

                TextBroadcaster.Broadcast(this, new SumoMessage(
                    SumoMessageCategory.ModelBuilding,
                    LanguageSupport.Instance().Translate(e.LangEntry, e.GetLangParams()),
                    "", BasicErrorTypes.Error));
                BuildError.Invoke(this, new BuildErrorArgs(LanguageSupport.Instance().Translate(e.LangEntry,
                    e.GetLangParams()), state));
            }
            catch (Exception e)
            {
                // Any other exception that arrives while an abort is pending is reported as
                // BuildAborted instead of an error.
                if (_aborting)
                {
                    BuildAborted.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    GSE.Logger.LogException(e);
                    TextBroadcaster.Broadcast(this, new SumoMessage(
                        SumoMessageCategory.ModelBuilding,
                        LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_EXCEPTION", e.Message + e.StackTrace),
                        "", BasicErrorTypes.Error));
                    // The error text passes the exception message and stack trace on to listeners.
                    BuildError.Invoke(this, new BuildErrorArgs("Inner Exception: " + e.Message + "\n" + e.StackTrace, state));
                }
            }
        }

        #endregion // Building and Compiling
    }
}
