/*
 * Drives a simulation core through a model's lifecycle and turns the core's feedback into engine
 * state and events. LoadModel initializes a built model, sends the plant's commands, the user
 * script, any storages and any saved system state, and then starts the core with stop time 0.
 * After that, Start, Continue, Pause and MapToIC send plain text commands. The core reports back
 * through two callbacks. coreDataComm pushes the current time and values into the shared
 * RunTimeVariablesPool. Core_CoreMessages splits the '#'-separated status messages, runs one-shot
 * responses registered by AddResponse, updates the running, mode and error flags, and forwards
 * each message. A blocking SaveSystemState holds forwarded messages in a queue until the core
 * confirms the save or ten seconds pass. SimRunMeta labels and numbers each run.
 */
using Microsoft.CSharp;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using SumoOpc;
using AlriBex;
using AlriBex.Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using Utl;
using Ionic.Zip;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
namespace Sumo.Engine
{
    /// <summary>
    /// The constructor registers this engine's handlers on the core's DataComm, CoreMessages and
    /// SimFinished events, so all later state changes arrive either from callers or from those
    /// callbacks.
    /// </summary>
    internal class ProtoEngine
    {
        private RunTimeVariablesPool _pool;
        /// <summary>
        /// Array position of Sumo__StopTime in the core's variable table. It is captured in
        /// LoadModel after the initial start and is used by GetStopTimeInMs for a positional read.
        /// </summary>
        private int StopTimeIndex;
        /// <summary>
        /// Path from the last LoadSystemState call. It is passed on through SystemStateLoaded when
        /// the core confirms a load with message 530041.
        /// </summary>
        private string _systemstatexml;
        private bool _isRunning;

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            private set
            {
                // The event is raised only on a real change, so repeated start or stop messages
                // from the core do not notify listeners twice.
                if (value != _isRunning)
                {
                    _isRunning = value;
                    IsRunningChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Starts as "dynamic" to match the "mode dynamic" command sent by LoadModel. Message
        /// 530020 replaces it.
        /// </summary>
        public string RunningMode { get; private set; } = "dynamic";
        public bool AlgebraicModel { get; private set; }
        public bool DynamicModel { get; private set; }
        /// <summary>
        /// Set by any message whose id begins with '2' (error) or '4' (warning). Only Start clears
        /// these flags, so they build up across Pause and Continue within one run.
        /// </summary>
        public bool ErrorousRun { get; private set; }
        public bool WarningousRun { get; private set; }
        /// <summary>
        /// LoadModel replaces this with an "Init" run. Messages 530004, 530008 and 530002 read and
        /// change it, so it has to be assigned before the core reports those messages.
        /// </summary>
        public SimRunMeta CurrentMeta;
        public long LastStartedStopTime;

        /// <summary>
        /// File paths of blocking saves that still wait for confirmation. They are matched as
        /// substrings of the message text. While any path is listed, forwarded core messages wait
        /// in _delayedMessages.
        /// </summary>
        private LockedType<List<string>> _blockedForSave = new LockedType<List<string>>(new List<string>());
        /// <summary>
        /// One-shot callbacks keyed by a six-character message id. Each id holds a list so several
        /// callers can wait for the same message, and the whole entry is dropped after it fires.
        /// </summary>
        private LockedType<Dictionary<string, IList<Action>>> _responses = new LockedType<Dictionary<string, IList<Action>>>(new Dictionary<string, IList<Action>>());
        public Event IsRunningChanged = new Event(true);
        public Event<StringEventArgs> SystemStateLoaded = new Event<StringEventArgs>(true);
        public Event<ModelLoadedArgs> ModelLoaded = new Event<ModelLoadedArgs>(true);
        public Event<ModelLoadedArgs> BeforeModelLoaded = new Event<ModelLoadedArgs>(true);
        public Event ModelUnloaded = new Event(true);
        public Event<ModelLoadedArgs> ModelInitialized = new Event<ModelLoadedArgs>(true);
        public Event<ModelLoadedArgs> AfterModelInitialized = new Event<ModelLoadedArgs>(true);
        public Event CallbackStarted = new Event(true);
        public Event<CallbackEndedEventArgs> CallbackEnded = new Event<CallbackEndedEventArgs>(true);
        public Event SimulationFinished = new Event(true);
        public Event<CoreMessageEventArgs> CoreMessageArrived = new Event<CoreMessageEventArgs>(true);
        /// <summary>
        /// Messages parsed but not yet raised through CoreMessageArrived. The queue is flushed in
        /// arrival order once no blocking save is pending.
        /// </summary>
        private LockedType<List<CoreMessageEventArgs>> _delayedMessages = new LockedType<List<CoreMessageEventArgs>>(new List<CoreMessageEventArgs>());
        public Event CoreMessagesStopped = new Event(true);
        public ProtoEngine(MixedSettingsMgr settings, SumoCore core)
        {
            Core = core;
            _pool = RunTimeVariablesPool.Instance;
            Core.DataComm.RegisterPermanent(coreDataComm);
            Core.CoreMessages.RegisterPermanent(Core_CoreMessages);
            Core.SimFinished.RegisterPermanent(Core_SimFinished);
            Enabled = true;
            IsModelLoaded = false;
            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;
            IsRunning = false;
        }
        public bool Enabled { get; set; }
        public SumoCore Core { get; private set; }
        public bool Initialized { get; private set; }
        /// <summary>
        /// Indicates if a User Model is succesfully loaded (stage 1 or 2)
        /// </summary>
        public bool IsModelLoaded { get; set; }

        /// <summary>
        /// Registers an action to run the next time a message with this id arrives.
        /// </summary>
        public void AddResponse(string message, Action action)
        {
            // A non-null LockingThread is taken to mean that a Protect call currently holds the
            // dictionary. In that case the method logs where the lock was taken and throws instead
            // of waiting.
            if (_responses.LockingThread != null)
            {
                GSE.Logger.LogError("CORE_COMMUNICATION", $"AddResponse while Response is locked from\n{_responses.LockedFrom}");
                throw new Exception("AddResponse while Response is locked");
            }
            _responses.Protect(r =>
            {
                // The list for an id is created on its first registration, and later registrations
                // for the same id append to it.
                if (!r.ContainsKey(message))
                {
                    r[message] = new List<Action>();
                }
                r[message].Add(action);
            });
        }
        /// <summary>
        /// It is the sent response from core regarding of current simfinished.
        /// </summary>
        private void Core_SimFinished(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns true if any listed path occurs inside message. When clean is true, every
        /// matching entry is removed. After RemoveAt the index steps back, so the element that
        /// moved into slot i is still checked. For example, with the list [a.xml, a.xml] and a
        /// message containing a.xml, both entries are removed and the method returns true.
        /// </summary>
        private bool CheckBlock(string message, bool clean)
        {
            bool check = false;
            _blockedForSave.Protect(b =>
            {
                for (int i = 0; i < b.Count; i++)
                {
                    if (message.Contains(b[i]))
                    {
                        check = true;
                        if (clean)
                        {
                            b.RemoveAt(i);
                            i--;
                        }
                    }
                }
            });
            return check;
        }
        /// <summary>
        /// Duplicate entries are allowed; SaveSystemState removes any old entry for the same path
        /// before it adds one.
        /// </summary>
        private void AddBlock(string path)
        {
            _blockedForSave.Protect(b =>
            {
                b.Add(path);
            });
        }
        private void Core_CoreMessages(object sender, StringEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Message))
            {
                return;
            }
            GSE.Logger.LogDebug("ENGINE", "Message callback started: " + e.Message);
            // One callback can carry several messages joined by '#'. Empty segments are dropped,
            // so a separator at the end adds no entry.
            string[] pieces = e.Message.Split("#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < pieces.Length; i++)
            {
                string msg = pieces[i];
                GSE.Logger.LogDebug("ENGINE", msg);
                // A message is a six-character id, one separator character and then text. Anything
                // shorter than seven characters cannot hold both, so it is broadcast as
                // unformatted and skipped.
                if (msg.Length < 7)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@WARNING_CORE_MESSAGE_UNFORMATTED", msg), "", BasicErrorTypes.Info));
                    continue;
                }
                string msgId = msg.Substring(0, 6);
                // Registered responses run before the id-specific handling and the forwarding
                // below. They are then removed, so each registration fires once at most.
                _responses.Protect(r =>
                {
                    if (r.ContainsKey(msgId))
                    {
                        foreach (var act in r[msgId])
                        {
                            act();
                        }
                        r[msgId].Clear();
                        r.Remove(msgId);
                    }
                });
                // The first digit of the id sorts the message: '2' marks the run as having errors
                // and '4' as having warnings.
                if (msgId.StartsWith("2"))
                {
                    ErrorousRun = true;
                }
                else if (msgId.StartsWith("4"))
                {
                    WarningousRun = true;
                }
                switch (msgId)
                {
                    // The first 530004 after loading moves the status from Loaded to Initialized
                    // and raises the initialization events once. Every 530004 also stores the
                    // state under sc_ plus the run ID, marks the run finished, stops running,
                    // hands the final time to the pool and raises SystemStateLoaded with an empty
                    // string. Initialized is set last, after these events have run.
                    case "530004":
                        if (Core.ModelLoaded == ModelLoadedStatus.Loaded)
                        {
                            Core.ModelLoaded = ModelLoadedStatus.Initialized;
                            ModelInitialized.Invoke(this, new ModelLoadedArgs(Core, true));
                            AfterModelInitialized.Invoke(this, new ModelLoadedArgs(Core, true));
                        }
                        SendCommand(string.Format("store sc_{0}", CurrentMeta.ID));
                        CurrentMeta.Finished = true;
                        IsRunning = false;
                        _pool.SimulationFinished(this, Core.CSumo_Var_Get_Time_Int());
                        SystemStateLoaded.Invoke(this, new StringEventArgs(""));
                        SimulationFinished.Invoke(this, EventArgs.Empty);
                        Initialized = true;
                        break;
                    case "530013":
                        // "memory" tells SystemStateLoaded listeners that the state came from a
                        // restore rather than from a file.
                        SystemStateLoaded.Invoke(this, new StringEventArgs("memory"));
                        GSE.Logger.LogDebug("ENGINE", "System state restored");
                        break;
                    case "530041":
                        SystemStateLoaded.Invoke(this, new StringEventArgs(_systemstatexml));
                        GSE.Logger.LogDebug("ENGINE", "System state loaded");
                        break;
                    // A successful save (530045) and a failed save (430030) both release the
                    // matching block, which ends the polling loop in SaveSystemState. This works
                    // only if the message text contains the saved path.
                    case "530045":
                        GSE.Logger.LogDebug("ENGINE", "System state saved");
                        CheckBlock(msg, true);
                        GSE.Logger.LogDebug("ENGINE", "System state block cleaned");
                        break;
                    case "430030":
                        GSE.Logger.LogDebug("ENGINE", "System state failed");
                        CheckBlock(msg, true);
                        GSE.Logger.LogDebug("ENGINE", "System state block cleaned");
                        break;
                    case "530020"://Runmode change
                        // Example: for "530020 Mode: steady" the text is "Mode: steady", the colon
                        // is at index 4, and RunningMode becomes "steady". Text without a colon is
                        // used whole.
                        string external = msg.Substring(7);
                        int modeStart = external.IndexOf(':');
                        if (modeStart >= 0)
                        {
                            external = external.Substring(modeStart + 1).Trim();
                        }
                        RunningMode = external;
                        break;
                    case "530003"://simulate stopped
                        IsRunning = false;
                        break;
                    case "530008"://stop time changed
                        // A new stop time means the run goes on, so the run is no longer treated
                        // as finished.
                        CurrentMeta.Finished = false;
                        IsRunning = true;
                        break;
                    case "530002"://Started simulation due start or resume
                        if (CurrentMeta.Finished)//beacuse finished runs are reported as run
                        {                       //So stop time switches between old and new
                            CurrentMeta.Finished = false;
                        }
                        // Records the stop time that applies to the run just started, read back
                        // from the core.
                        LastStartedStopTime = GetStopTimeInMs();
                        IsRunning = true;
                        break;
                    default:
                        break;
                }
                // Every message is queued, and the queue is raised only while no blocking save is
                // pending. This takes _delayedMessages first and then _blockedForSave; any code
                // that takes both locks should use the same order.
                _delayedMessages.Protect(m =>
                {
                    m.Add(new CoreMessageEventArgs(msgId, msg.Substring(7)));
                    _blockedForSave.Protect(b =>
                    {
                        if (b.Count == 0)
                        {
                            foreach (CoreMessageEventArgs em in m)
                            {
                                CoreMessageArrived.Invoke(this, em);
                            }
                            m.Clear();
                        }
                    });
                });
            }
            // Raised once per callback, after the whole batch has been handled.
            CoreMessagesStopped.Invoke(this,null);
            GSE.Logger.LogDebug("ENGINE", "Message callback ended");
        }


        /// <summary>
        /// Returns false if the core rejects the model. Otherwise it returns true after the load
        /// commands, the initial start and the load events, with the status still short of
        /// Initialized until message 530004 arrives.
        /// </summary>
        public bool LoadModel(string modelFilePath,WorkingTable plant)
        {
            GSE.ForceEnvironmentChanges();
            // Clears all run state before the core is asked to load, so a failed load leaves the
            // engine marked as having no model.
            Initialized = false;
            _stopTime = 0;
            IsModelLoaded = false;
            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;
            CurrentMeta = new SimRunMeta(new List<string> { "Init" }, 0);
            GSE.Logger.LogDebug("ENGINE", string.Format("Loading model ... ({0})",modelFilePath));
            InitModelReturnVal retval = Core.InitModel(modelFilePath, true);
            // On failure all four load events are raised with false, so listeners waiting at any
            // stage are told. The core is not started.
            if (retval != InitModelReturnVal.OK)
            {
                GSE.Logger.LogDebug("ENGINE", "Model loading failed");
                BeforeModelLoaded.Invoke(this, new ModelLoadedArgs(Core, false));
                ModelLoaded.Invoke(this, new ModelLoadedArgs(Core, false));

                ModelInitialized.Invoke(this, new ModelLoadedArgs(Core, false));
                AfterModelInitialized.Invoke(this, new ModelLoadedArgs(Core, false));
                return false;
            }
            // Sets stop time 0 and a data-exchange step of 1 ms before any initialization commands
            // run.
            setStopTimeDataComm(0, 1);
            GSE.Logger.LogDebug("ENGINE", "Model loaded, sending commands");


            foreach(var command in plant.GetInputCommandsForCore(Core,SCSType.Initialize,true))
            {
                Core.CSumo_Command_Send(command);
            }
            // The executed path is the same file name passed to SaveNote, combined with the
            // project data folder and sent in quotes.
            GSE.ScriptForm.SaveNote(plant.Project, "userscript.txt", false);
            string xmlfile = Path.Combine(plant.Project.ProjectDataPath, "userscript.txt");
            Core.CSumo_Command_Send(string.Format("execute \"{0}\"", xmlfile));
            string strPath = Path.Combine(plant.Project.ProjectDataPath, "storages");
            // Storages are loaded only when that folder exists, and this send blocks, unlike the
            // other commands here.
            if (SumoFileHandler.Exists(strPath))
            {
                GSE.Engine.Core.CSumo_Command_Send_Blocking("loadstorages \"" + strPath + "\"");
            }

            string systemStateFile = plant.Project.GetSystemStatesPathInvariant("any");
            // A saved system state is applied with onlybetter set, so the -if-better-by option
            // goes with the load command.
            if (SumoFileHandler.Exists(systemStateFile))
            {
                LoadSystemState(systemStateFile, true);
            }

            GSE.Logger.LogDebug("ENGINE", "Commands sent");

            // Runs the model up to time 0. The completion message 530004 then promotes the status
            // to Initialized and raises the initialization events.
            Core.CSumo_Command_Send("mode dynamic; set Sumo__StopTime 0; start");

            StopTimeIndex = Core.Variables["Sumo__StopTime"].ArrayIndex;
            // Each flag is true only when the core reports the variable as exactly "1".
            AlgebraicModel = Core.CSumo_Var_Get("Sumo__AlgebraicModel") == "1";
            DynamicModel = Core.CSumo_Var_Get("Sumo__IntegratedModel") == "1";
            IsModelLoaded = true;
            BeforeModelLoaded.Invoke(this, new ModelLoadedArgs(Core, true));
            ModelLoaded.Invoke(this, new ModelLoadedArgs(Core,true));
            Core.ProcessMessages();
            return true;
        }

        /// <summary>
        /// Engine flags are cleared first, then the variable pool is reset and emptied before the
        /// core unloads, and ModelUnloaded is raised last.
        /// </summary>
        public void UnloadModel()
        {
            IsModelLoaded = false;
            IsRunning = false;
            Initialized = false;
            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;
            GSE.Logger.LogDebug("ENGINE", "Unloading model ...");
            _pool.Reset(true);
            _pool.Clear();
            Core.UnloadModel();
            ModelUnloaded.Invoke(this, EventArgs.Empty);
            GSE.Logger.LogDebug("ENGINE", "Model unloaded");
        }

        public void SaveSystemState(string fileName, bool blocking)
        {
            // There is nothing to save when no model is loaded, when the status is below Loaded
            // (this relies on the enum's order), or while the model runs. Any existing file is
            // then deleted so an outdated state does not stay behind; a failed delete is only
            // logged.
            if (!IsModelLoaded||Core.ModelLoaded<ModelLoadedStatus.Loaded ||IsRunning)
            {
                GSE.Logger.LogDebug("ENGINE", string.Format("No system state to save delete old one."));
                try
                {
                    if (SumoFileHandler.Exists(fileName))
                    {
                        SumoFileHandler.Delete(fileName);
                    }
                }
                catch(Exception)
                {
                    GSE.Logger.LogDebug("ENGINE", string.Format("Failed to delete old systemstate"));
                }
                return;
            }
            GSE.Logger.LogDebug("ENGINE", string.Format("Saving system state ... ({0})", fileName));
            if (blocking)
            {
                // Clears any old entry for this path before adding a new one, so an earlier
                // timed-out save cannot satisfy this wait.
                CheckBlock(fileName, true);
                AddBlock(fileName);
                Core.CSumo_Command_Send(string.Format("savestates \"{0}\"", fileName));
                Stopwatch watch = new Stopwatch();
                watch.Start();
                // Polls every 10 ms for up to 10 seconds until message 530045 or 430030 removes
                // the entry. The entry can only go away if core messages are handled while this
                // thread sleeps.
                while (CheckBlock(fileName, false) && watch.ElapsedMilliseconds < 10 * 1000)
                {
                    Thread.Sleep(10);
                }
                // After a timeout the block is removed here, so queued messages flow again, and a
                // note about the timeout is sent to the core.
                if (CheckBlock(fileName, true))
                {
                    Core.CSumo_Command_Send(string.Format("message \"! savestates to {0} reached its timeout\"", fileName));
                    GSE.Logger.LogError("ENGINE", "Could not save systemstate for 10 seconds.");
                }
            }
            else
            {
                // A non-blocking save adds no block, so core messages keep flowing while the save
                // runs.
                Core.CSumo_Command_Send(string.Format("savestates \"{0}\"", fileName));
            }
            GSE.Logger.LogDebug("ENGINE", "Return from SaveSystemState");
        }
        /// <summary>
        /// Remembers the path for the 530041 confirmation. Both variants load partially and map to
        /// initial conditions; onlybetter also adds -if-better-by 10.
        /// </summary>
        public void LoadSystemState(string fileName, bool onlybetter)
        {
            GSE.Logger.LogDebug("ENGINE", string.Format("Loading system state ... ({0})", fileName));
            _systemstatexml = fileName;
            string ssloadmessage;
            if (onlybetter)
            {
                ssloadmessage = string.Format("loadstates \"{0}\" -if-better-by 10 -partial 1 -maptoic", fileName);
            }
            else
            {
                ssloadmessage = string.Format("loadstates \"{0}\" -partial 1 -maptoic", fileName);
            }
            Core.CSumo_Command_Send(ssloadmessage);
        }


        /// <summary>
        /// Any exception from LoadModel unloads the model and leaves b false, so the error is
        /// broadcast. GUIFriendlyException also logs its attached data.
        /// </summary>
        public void OnBuildFinished(object sender, BuildFinishedArgs e)
        {
            bool b=false;
            try
            {
                b = LoadModel(e.ModelFilePath,e.Plant);
            }
            catch (Utl.GUIFriendlyException ex)
            {
                GSE.Logger.LogException(ex);
                GSE.Logger.LogError("EXCEPTION", ex.DataToString());
                UnloadModel();
            }
            catch(Exception ex)
            {
                GSE.Logger.LogException(ex);
                UnloadModel();
            }
            if(b==false)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages,"Sumo can't load the built model file", "", BasicErrorTypes.Error));
            }
        }

        /// <summary>
        /// It contains the action that run whenever new data is established from Sumo_Core.
        /// </summary>
        private void coreDataComm(object sender, EventArgs e)
        {
            // When Enabled is false, incoming data is ignored. Otherwise CallbackStarted and
            // CallbackEnded are always paired through finally, and time stays -1 if reading the
            // time fails.
            if (Enabled)
            {
                CallbackStarted.Invoke(this, EventArgs.Empty);
                long time = -1L;
                try
                {
                    time = Core.CSumo_Var_Get_Time_Int();
                    _pool.NotifyVariables(this, time,false);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                }
                finally
                {
                    CallbackEnded.Invoke(this, new CallbackEndedEventArgs(time, _stopTime));
                }
            }
        }
        #region Variables
        /// <summary>
        /// Static, so all engine instances share it. It holds the last unrounded stop time passed
        /// to setStopTimeDataComm, and LoadModel resets it to 0.
        /// </summary>
        private static double _stopTime = -1;
        /// <summary>
        /// Returns 0 while disabled or when no model is loaded, rather than asking the core.
        /// </summary>
        public long GetCurrentSimTimeInMs()
        {
            if (Enabled && Core != null && IsModelLoaded)
            {
                return Convert.ToInt64(Core.CSumo_Var_Get_Time_Int());
            }
            return 0;
        }
        public long GetStopTimeInMs()
        {
            if (Enabled && Core != null && IsModelLoaded)
            {
                return Convert.ToInt64(Core.CSumo_Var_Get_Int_Pos(StopTimeIndex));
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 for a null, empty or unknown name and while disabled. Known names are read as
        /// text and converted through SumoConverter.
        /// </summary>
        public double GetCurrentValue(string variable)
        {
            if (Enabled && !string.IsNullOrEmpty(variable) && Core != null && Core.Variables != null && Core.Variables.ContainsKey(variable))
            {
                string value = Core.CSumo_Var_Get(variable);
                return SumoConverter.ToDouble(value);
            }
            return 0;
        }
        /// <summary>
        /// Returns null for an unknown name. Otherwise it splits the semicolon-separated text; the
        /// added ';' makes sure the last element is emitted. For example, "1;2.5;3" becomes [1,
        /// 2.5, 3].
        /// </summary>
        public List<double> GetCurrentArrayValue(string variable)
        {
            if (!Variables.ContainsKey(variable))
            {
                return null;
            }

            List <double> values = new List<double>();
            string s = Core.CSumo_Var_Get(variable) + ";";
            int start = 0;

            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == ';')
                {
                    double temp = SumoConverter.ToDouble(s.Substring(start, i - start));
                    start = i + 1;

                    values.Add(temp);
                }
            }

            return values;
        }
        /// <summary>
        /// A REAL with intType 0 is read by array position without text conversion. Other reals and
        /// other types go through AskString. A REALARRAY element with a negative index yields NaN.
        /// </summary>
        public double GetCurrentValue(ListenedVariable lv)
        {

            switch (lv.Host.Type)
            {
                case CType_e.REAL:
                    if (lv.Host.intType == 0)
                    {
                        return Core.CSumo_Var_Get_PVT_Pos(lv.Host.ArrayIndex);
                    }
                    else
                    {
                        return SumoConverter.ToDouble(Core.CSumo_Var_Get(lv.AskString));
                    }
                case CType_e.REALARRAY:
                    if (lv.ArrayIndex < 0)
                    {
                        return double.NaN;
                    }
                    return SumoConverter.ToDouble(Core.CSumo_Var_Get(lv.AskString));
                default:
                    return SumoConverter.ToDouble(Core.CSumo_Var_Get(lv.AskString));
            }
        }
        /// <summary>
        /// Follows the same cases as GetCurrentValue(ListenedVariable) but returns text, with "NaN"
        /// standing for the unset array element.
        /// </summary>
        public string GetCurrentStringValue(ListenedVariable lv)
        {

            switch (lv.Host.Type)
            {
                case CType_e.REAL:
                    if (lv.Host.intType == 0)
                    {
                        return SumoConverter.ToString(Core.CSumo_Var_Get_PVT_Pos(lv.Host.ArrayIndex));
                    }
                    else
                    {
                        return Core.CSumo_Var_Get(lv.AskString);
                    }
                case CType_e.REALARRAY:
                    if (lv.ArrayIndex < 0)
                    {
                        return "NaN";
                    }
                    return Core.CSumo_Var_Get(lv.AskString);
                default:
                    return Core.CSumo_Var_Get(lv.AskString);
            }
        }
        /// <summary>
        /// Pushes the current value of every listened variable into the pool as a system-state
        /// load, for example after a state has been restored.
        /// </summary>
        public void PollListenerValues()
        {
            foreach (ListenedVariable lv in _pool.ListenedVariables)
            {
                _pool.OnSystemStateLoad(lv, GetCurrentValue(lv));
            }
        }

        #endregion
        #region Actions
        /// <summary>
        /// Clears the error and warning flags; Continue does not.
        /// </summary>
        public void Start(double stopTime, double dataComm)
        {
            GSE.Logger.LogDebug("ENGINE", "Starting simulation");
            setStopTimeDataComm(stopTime, dataComm);
            ErrorousRun = false;
            WarningousRun = false;
            Core.CSumo_Command_Send("start");
        }
        public void Pause()
        {
            GSE.Logger.LogDebug("ENGINE", "Pausing simulation");
            Core.CSumo_Command_Send("pause");
        }
        public void Continue(double stopTime, double dataComm)
        {
            GSE.Logger.LogDebug("ENGINE", "Continuing simulation");
            setStopTimeDataComm(stopTime, dataComm);
            Core.CSumo_Command_Send("resume");
        }
        public void MapToIC()
        {
            GSE.Logger.LogDebug("ENGINE", "Mapping simulation to IC");
            Core.CSumo_Command_Send("maptoic");
        }
        /// <summary>
        /// Both values are rounded by Convert.ToInt64, which sends ties to the even number (2.5
        /// becomes 2). The data-exchange step is then raised to at least 1, so a dataComm of 0.4 is
        /// sent as 1. _stopTime keeps the unrounded stop time.
        /// </summary>
        private void setStopTimeDataComm(double stopTime, double dataComm)
        {
            _stopTime = stopTime;
            long st = Convert.ToInt64(dataComm);
            if (st < 1)
            {
                st = 1;
            }
            string sStopTimeMs = Convert.ToInt64(stopTime).ToString();
            string sDataCommMs = st.ToString();
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Setting stoptime to "+sStopTimeMs);
            Core.CSumo_Command_Send(string.Format("set Sumo__StopTime {0}", sStopTimeMs));
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Setting datacomm to "+sDataCommMs);
            Core.CSumo_Command_Send(string.Format("set Sumo__DataComm {0}", sDataCommMs));
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "STDC set");
        }
        #endregion

        public Dictionary<string, Variable> Variables
        {
            get { return Core.Variables; }
        }

        public void SendCommand(string command)
        {
            Core.CSumo_Command_Send(command);
        }
    }

    //this data simullar to simulate form data
    internal class SimRunMeta
    {
        /// <summary>
        /// Shared counter for run IDs, which rises by one with each construction.
        /// </summary>
        private static int _nextId = 0;

        public int ID { get; private set; }
        public int KeepPreviousDataCount { get; set; }
        public VariableItem HighlightedVariable { get; set; }
        public double HighlightedMin { get; set; }
        public double HighlightedMax { get; set; }
        public bool Finished { get; set; }
        public const int KeepLine = -999;
        public string HorizontalName { get; private set; }
        public string VerticalName { get; private set; }
        public string StatusText = "";
        /// <summary>
        /// HorizontalName joins the details with commas and VerticalName joins them with newlines;
        /// ["A","B"] gives "A, B" and "A\nB".
        /// </summary>
        public SimRunMeta(List<string> details, int keepdata, VariableItem highlightedVariable = null, double highlightedMin = 0, double highlightedMax = 0)
        {
            HorizontalName = "";
            VerticalName = "";
            KeepPreviousDataCount = keepdata;
            HighlightedVariable = highlightedVariable;
            Finished = false;
            HighlightedMin = highlightedMin;
            HighlightedMax = highlightedMax;
            HorizontalName = string.Join(", ", details);
            VerticalName = string.Join("\n", details);
            ID = _nextId;
            _nextId++;
        }
        /// <summary>
        /// Built by the same constructor, so it also takes an ID from the shared counter.
        /// </summary>
        public static SimRunMeta Empty { get; } = new SimRunMeta(new List<string>(), 0);
        public void ChangeToOld()
        {
            // Both names are replaced by the same translated label, so the details joined in the
            // constructor are lost.
            HorizontalName = VerticalName = LanguageSupport.Instance().Translate("@TR_SIMULATE_RUN_OLD");

        }
        /// <summary>
        /// Moves the counter past the given id so later runs do not reuse it. With the counter at
        /// 3, UpdateID(7) sets it to 8, while UpdateID(1) leaves it at 3.
        /// </summary>
        public void UpdateID(int id)
        {
            ID = id;
            if (_nextId <= ID)
            {
                _nextId = id + 1;
            }
        }
        public override string ToString()
        {
            // The highlighted variable and its range are shown only when a variable is set, for
            // example "Init (0)" without one.
            if (HighlightedVariable != null)
            {
                return string.Format("{0} ({1}) {2} ({3} - {4})", HorizontalName, KeepPreviousDataCount, HighlightedVariable.FullName, HighlightedMin, HighlightedMax);
            }
            else
            {
                return string.Format("{0} ({1})", HorizontalName, KeepPreviousDataCount);
            }
        }
    }
}
