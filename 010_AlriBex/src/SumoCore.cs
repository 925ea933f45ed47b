/*
 * Wraps a native simulation engine library that is loaded at run time. LoadCore resolves the
 * library's exports into delegate fields and creates a native core handle. InitModel then loads a
 * model, registers three static callbacks, starts the session and waits for a load message before
 * building the variable dictionary. The static callbacks receive only the native handle and find
 * the owning instance through a shared static map, which LoadCore and CSumo_Destroy keep up to
 * date. Strings travel as pinned UTF-8 NUL-terminated bytes in one direction and come back as
 * UTF-8 pointers, some of which are released through the engine's free function. The expected
 * order is LoadCore, then InitModel, then queries, then Stop, ForceQuit, FreeCore or Dispose.
 */
using AlriBex.Support;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace AlriBex {
    public class SumoCore : IDisposable {
        
        /// <summary>
        /// Shared by every instance: maps each native core handle to the wrapper that created it,
        /// so the static callbacks can route an event to the right object. LoadCore adds the handle
        /// after csumo_create and removes the previous one, and CSumo_Destroy removes it. A
        /// callback whose handle is not in the map is ignored.
        /// </summary>
        private static Dictionary<IntPtr, SumoCore> _cores = new Dictionary<IntPtr, SumoCore>();

       
        /// <summary>
        /// A single UTF-8 encoder serves both directions: command, file and variable names going to
        /// the engine, and every returned pointer decoded in PtrToString and PtrToStrList.
        /// </summary>
        private UTF8Encoding _encoding = new UTF8Encoding();
        /// <summary>
        /// Module handle from LoadLibrary. Zero means no library is loaded, and most wrappers check
        /// it before calling into native code.
        /// </summary>
        private IntPtr pDll = IntPtr.Zero;
        /// <summary>
        /// Native core handle returned by csumo_create. Every engine call except cguivalidation
        /// passes it, and it is the key under which this instance sits in _cores.
        /// </summary>
        private IntPtr _corehandle = IntPtr.Zero;
        /// <summary>
        /// Set by InitModel and cleared by ProcessMessages, which runs from the native message
        /// callback. It is volatile because the clearing write can come from another thread while
        /// InitModel spins on the flag.
        /// </summary>
        private volatile bool _pendingInit;

      
        /// <summary>
        /// Entry points into the engine, all null until LoadCore resolves them. Some wrappers check
        /// for null first. The others call straight through, so they need a successful LoadCore.
        /// </summary>
        private csumo_get_variables_f csumo_get_variables;
        private csumo_create_f csumo_create;
        private csumo_handled_f csumo_destroy;
        private csumo_handled_f csumo_kill;
        private csumo_handled_f csumo_force_quit;
        private csumo_handled_f csumo_wait_for_finished;
        private csumo_start_core_session_f csumo_start_core_session;
        private csumo_command_f csumo_command_send;
        private csumo_command_f csumo_command_send_blocking;
        private csumo_datacomm_register_f csumo_datacomm_register;
        private csumo_datacomm_register_f csumo_message_callback_register;
        private csumo_datacomm_register_f csumo_datacomm_simulation_finished_register;
        private csumo_get_variable_types_f csumo_get_variable_types;
        private csumo_get_variable_types_f csumo_get_variable_positions;
        private csumo_var_get_f csumo_var_get;
        private csumo_set_initial_mode_f csumo_set_initial_mode;
        private csumo_var_get_time_double_f csumo_var_get_time_double;
        private csumo_int_handled_f csumo_var_get_time_int;
        private csumo_var_get_pvtarray_size_f csumo_var_get_pvtarray_size;
        private csumo_var_get_pvtarray_size_pos_f csumo_var_get_pvtarray_size_pos;
        private csumo_messages_get_all_f csumo_messages_get_all;
        private csumo_var_get_pvt_pos_f csumo_var_get_pvt_pos;
        private csumo_var_get_int_pos_f csumo_var_get_int_pos;
        private csumo_model_load_f csumo_model_load;
        private csumo_model_unload_f csumo_model_unload;
        private csumo_model_get_variable_info_unit_f csumo_model_get_variable_info_unit;
        private csumo_license_is_valid_f csumo_license_is_valid;
        private csumo_license_info_f csumo_license_machine_identification_code;
        private csumo_license_info_f csumo_license_is_valid_details;
        private csumo_license_info_f csumo_license_get_licensetype;
        private csumo_license_info_f csumo_license_get_startdate;
        private csumo_license_info_f csumo_license_get_enddate;
        private csumo_int_handled_f csumo_license_get_errorcode;
        private csumo_license_update_dongle_f csumo_license_update_dongle;
        private csumo_int_handled_f csumo_license_is_active;
        private csumo_var_get_dimension_variables_f csumo_var_get_dimension_variables;
        private csumo_var_get_pvtarray_pos_f csumo_var_get_pvtarray_pos;
        private csumo_model_intact_f csumo_model_intact;
        private cguivalidation_f cguivalidation;
        private csumo_handled_f csumo_free_array;



        #region IDisposable Support
        /// <summary>
        /// Makes Dispose(bool) run only once, whether it is reached from Dispose() or from the
        /// finalizer.
        /// </summary>
        private bool disposedValue = false;
        #endregion

        /// <summary>
        /// Raised from the static data callback with this instance as sender and empty args.
        /// </summary>
        public Event DataComm = new Event(true);
        /// <summary>
        /// Raised from the simulation-finished callback, but only once ModelLoaded has reached
        /// Loaded. A finish signalled while InitModel is still running is dropped.
        /// </summary>
        public Event SimFinished = new Event(true);
        /// <summary>
        /// Receives the text drained by ProcessMessages after CoreMessagesPreview has received the
        /// same text.
        /// </summary>
        public Event<string> CoreMessages = new Event<string>(true);
        public Event<string> CoreMessagesPreview = new Event<string>(true);
        /// <summary>
        /// Raised with the command text before CSumo_Command_Send or CSumo_Command_Send_Blocking
        /// passes it to the engine.
        /// </summary>
        public Event<string> BeforeCommandSent = new Event<string>(true);

        
        /// <summary>
        /// These delegates are static, so the first InitModel creates them and every instance
        /// reuses them. Keeping them in static fields keeps them reachable for as long as native
        /// code may call through their function pointers.
        /// </summary>
        private static CallBackFunctionC _corecallback = null;
        private static CallBackFunctionC _coremessagecallback = null;
        private static CallBackFunctionC _coresimfinishedcallback = null;


        /// <summary>
        /// Supplied by the constructor. The class never checks it for null, and nearly every native
        /// step logs through it.
        /// </summary>
        SumoLogger _logger;

        /// <summary>
        /// Set by LoadCore when the library cannot be loaded and by FatalLoadingError. ResetError
        /// sets it to an empty string, and nothing else clears it.
        /// </summary>
        public string LastError { get; protected set; }
        public void ResetError() { LastError = ""; }

        /// <summary>
        /// Holds the path given to LoadCore, which is the engine library path, not the model passed
        /// to InitModel.
        /// </summary>
        public string ModelFile { get; protected set; }

        private string _nsdelimit = "__";
        /// <summary>
        /// Used when FillVariableDictionary splits full names into short names. Changing it later
        /// does not rename variables that are already stored.
        /// </summary>
        public string NameSpaceDelimiter {
            get {
                return _nsdelimit;
            }
            set {
                _nsdelimit = value;
            }
        }

        public SumoCore(SumoLogger logger) {
            _logger = logger;
        }

        /// <summary>
        /// Returns false, with LastError set, if the library will not load or any export lookup
        /// throws InvalidOperationException. Exports assigned before the failure stay assigned. On
        /// success it creates a fresh native handle, registers it in _cores and sets CoreLoaded.
        /// ModelLoaded stays NotLoaded until InitModel succeeds.
        /// </summary>
        public bool LoadCore(string path)
        {
            CoreLoaded = false;
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            // If a library is already loaded, the running core is first asked to exit and then
            // waited for.
            if (pDll != IntPtr.Zero) Stop();
            
            _logger.LogDebug("SUMOCORE", "Loading core: " + path);

            ModelFile = path;

            // Sets the process error mode before LoadLibrary so that loading uses the system's
            // default error handling.
            NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SYSTEM_DEFAULT);
            pDll = NativeMethods.LoadLibrary(ModelFile);

            if (pDll == IntPtr.Zero) {
                LastError = "Cannot load DLL";

                _logger.LogFatal("SUMOCORE", LastError);

                return false;
            }

            try {
                csumo_create = (csumo_create_f)NativeMethods.GetFunction(pDll, "csumo_create", typeof(csumo_create_f));
                csumo_start_core_session = (csumo_start_core_session_f)NativeMethods.GetFunction(pDll, "csumo_start_core_session", typeof(csumo_start_core_session_f));
                csumo_command_send = (csumo_command_f)NativeMethods.GetFunction(pDll, "csumo_command_send", typeof(csumo_command_f));
                csumo_command_send_blocking = (csumo_command_f)NativeMethods.GetFunction(pDll, "csumo_command_send_blocking", typeof(csumo_command_f));
                csumo_get_variables = (csumo_get_variables_f)NativeMethods.GetFunction(pDll, "csumo_get_variables", typeof(csumo_get_variables_f));
                csumo_get_variable_types = (csumo_get_variable_types_f)NativeMethods.GetFunction(pDll, "csumo_get_variables_types", typeof(csumo_get_variable_types_f));
                csumo_get_variable_positions = (csumo_get_variable_types_f)NativeMethods.GetFunction(pDll, "csumo_get_variables_positions", typeof(csumo_get_variable_types_f));
                csumo_datacomm_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_datacomm_callback_register", typeof(csumo_datacomm_register_f));
                csumo_message_callback_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_message_callback_register", typeof(csumo_datacomm_register_f));
                csumo_datacomm_simulation_finished_register = (csumo_datacomm_register_f)NativeMethods.GetFunction(pDll, "csumo_datacomm_simulation_finished_register", typeof(csumo_datacomm_register_f));
                csumo_var_get = (csumo_var_get_f)NativeMethods.GetFunction(pDll, "csumo_var_get", typeof(csumo_var_get_f));
                csumo_var_get_dimension_variables = (csumo_var_get_dimension_variables_f)NativeMethods.GetFunction(pDll, "csumo_var_get_dimension_variables", typeof(csumo_var_get_dimension_variables_f));
                csumo_var_get_pvtarray_pos = (csumo_var_get_pvtarray_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_pos", typeof(csumo_var_get_pvtarray_pos_f));
                csumo_destroy = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_destroy", typeof(csumo_handled_f));
                csumo_var_get_time_double = (csumo_var_get_time_double_f)NativeMethods.GetFunction(pDll, "csumo_var_get_time_double", typeof(csumo_var_get_time_double_f));
                csumo_var_get_time_int = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_var_get_time_int", typeof(csumo_int_handled_f));
                csumo_model_get_variable_info_unit = (csumo_model_get_variable_info_unit_f)NativeMethods.GetFunction(pDll, "csumo_model_get_variable_info_unit", typeof(csumo_model_get_variable_info_unit_f));
                csumo_wait_for_finished = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_wait_for_finished", typeof(csumo_handled_f));
                csumo_set_initial_mode = (csumo_set_initial_mode_f)NativeMethods.GetFunction(pDll, "csumo_set_initial_mode", typeof(csumo_set_initial_mode_f));
                csumo_var_get_pvtarray_size = (csumo_var_get_pvtarray_size_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size", typeof(csumo_var_get_pvtarray_size_f));
                csumo_var_get_pvtarray_size_pos = (csumo_var_get_pvtarray_size_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size_pos", typeof(csumo_var_get_pvtarray_size_pos_f));
                csumo_messages_get_all = (csumo_messages_get_all_f)NativeMethods.GetFunction(pDll, "csumo_messages_get_all", typeof(csumo_messages_get_all_f));
                csumo_var_get_pvt_pos = (csumo_var_get_pvt_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_pvt_pos", typeof(csumo_var_get_pvt_pos_f));
                csumo_var_get_int_pos = (csumo_var_get_int_pos_f)NativeMethods.GetFunction(pDll, "csumo_var_get_int_pos", typeof(csumo_var_get_int_pos_f));
                csumo_model_load = (csumo_model_load_f)NativeMethods.GetFunction(pDll, "csumo_model_load", typeof(csumo_model_load_f));
                csumo_model_unload = (csumo_model_unload_f)NativeMethods.GetFunction(pDll, "csumo_model_unload", typeof(csumo_model_unload_f));
                csumo_force_quit = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_force_quit", typeof(csumo_handled_f));
                csumo_model_intact = (csumo_model_intact_f)NativeMethods.GetFunction(pDll, "csumo_model_intact", typeof(csumo_model_intact_f));
                csumo_license_is_valid = (csumo_license_is_valid_f)NativeMethods.GetFunction(pDll, "csumo_license_is_valid", typeof(csumo_license_is_valid_f));
                csumo_license_is_valid_details = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_is_valid_details", typeof(csumo_license_info_f));
                csumo_license_machine_identification_code = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_machine_identification_code", typeof(csumo_license_info_f));
                csumo_license_get_licensetype = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_licensetype", typeof(csumo_license_info_f));
                csumo_license_get_startdate = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_startdate", typeof(csumo_license_info_f));
                csumo_license_get_enddate = (csumo_license_info_f)NativeMethods.GetFunction(pDll, "csumo_license_get_enddate", typeof(csumo_license_info_f));
                csumo_license_get_errorcode = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_license_get_errorcode", typeof(csumo_int_handled_f));
                csumo_license_update_dongle = (csumo_license_update_dongle_f)NativeMethods.GetFunction(pDll, "csumo_license_update_dongle", typeof(csumo_license_update_dongle_f));
                csumo_license_is_active = (csumo_int_handled_f)NativeMethods.GetFunction(pDll, "csumo_license_is_active", typeof(csumo_int_handled_f));
                csumo_free_array = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_free_array", typeof(csumo_handled_f));
                csumo_kill = (csumo_handled_f)NativeMethods.GetFunction(pDll, "csumo_kill", typeof(csumo_handled_f));
                cguivalidation = (cguivalidation_f)NativeMethods.GetFunction(pDll, "cguivalidation", typeof(cguivalidation_f));
            }
            catch (System.InvalidOperationException ex) {
                FatalLoadingError(ex.Message);
                return false;
            }

            // Removes the old handle's mapping before a new handle replaces it, so callbacks that
            // still carry the old handle no longer reach this instance.
            if (_corehandle != IntPtr.Zero) _cores.Remove(_corehandle);

            _logger.LogDebug("SUMOCORE", "Core loaded");
            _logger.LogDebug("SUMOCORE", "Creating core handle ...");

            _corehandle = csumo_create();

            _logger.LogDebug("SUMOCORE", "Core handle created");


            // Must happen before InitModel registers callbacks, because the static callbacks find
            // this instance only through this entry.
            _cores[_corehandle] = this;

            // Clears any variables from an earlier model. GetVariable needs InitModel to run
            // before it works again.
            Variables = null;

            CoreLoaded = true;

            return true;
        }
  
        /// <summary>
        /// Unloads the library and resets both status flags. It does not destroy the native handle
        /// or remove it from _cores, so call CSumo_Destroy first if the handle has to go.
        /// </summary>
        public void FreeCore() {
            CoreLoaded = false;
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            if (pDll != IntPtr.Zero) {
                _logger.LogDebug("SUMOCORE", "Freeing core from memory ...");

                NativeMethods.FreeLibrary(pDll);
                pDll = IntPtr.Zero;

                _logger.LogDebug("SUMOCORE", "Core free'ed");
            }
        }

        /// <summary>
        /// Ends the session gracefully by sending "exit" and then blocking in
        /// CSumo_WaitForFinished. Any exception from either call is swallowed. When
        /// csumo_command_send was never resolved, only CoreLoaded changes.
        /// </summary>
        public void Stop() {
            CoreLoaded = false;
            if (pDll != IntPtr.Zero) {
                try {
                    if (csumo_command_send != null) {
                        CSumo_Command_Send("exit");
                        CSumo_WaitForFinished();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Calls the engine's force-quit export without waiting for the core to finish. It does
        /// nothing beyond logging when no library is loaded or the export is missing.
        /// </summary>
        public void ForceQuit() {
            _logger.LogDebug("SUMOCORE", "ForceQuit SumoCore");

            CoreLoaded = false;
            if (pDll != IntPtr.Zero && csumo_force_quit != null) {
                csumo_force_quit(_corehandle);
            }
            else { _logger.LogDebug("SUMOCORE", "Core's force quit is called but not available"); }
        }



        /// <summary>
        /// Takes a model path and a flag for the separate thread, and returns the first failure it
        /// meets as an InitModelReturnVal. The steps run in this order: create the callbacks, check
        /// the file exists, load the model, register the callbacks, start the session, wait for the
        /// load message, check the model is intact, then build Variables. Only a full pass sets
        /// ModelLoaded to Loaded.
        /// </summary>
        public virtual InitModelReturnVal InitModel(string modeldll, bool separatethread) {
            if (String.IsNullOrEmpty(modeldll)) throw new ArgumentException("Model DLL argument is null or empty");
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            if (_corecallback == null) {
                _corecallback = CallBackFunction;
                // Mono does not keep a reference to the callback
                GC.KeepAlive(_corecallback);
            }
            if (_coremessagecallback == null) {
                _coremessagecallback = MessageCallBackFunction;
                // Mono does not keep a reference to the callback
                GC.KeepAlive(_coremessagecallback);
            }
            if (_coresimfinishedcallback == null) {
                _coresimfinishedcallback = SimFinishedCallBackFunction;
                GC.KeepAlive(_coresimfinishedcallback);
            }

            // A missing file returns before _pendingInit is set, so the wait loop below is never
            // entered.
            if (! SumoFileHandler.Exists(modeldll)) {
                return InitModelReturnVal.MODELNOTFOUND;
            }

            // Raised before the model load and the session start, because the success message may
            // arrive during either call. Setting it afterwards could overwrite a flag that was
            // already cleared and leave the loop below waiting forever.
            _pendingInit = true;

            // Any non-zero result from the native load counts as failure.
            if (CSumo_Model_Load(modeldll) != 0) {
                FatalLoadingError("Model could not be loaded.");
                return InitModelReturnVal.MODELLOADFAILED;
            }

            CSumo_Datacomm_Register(_corecallback);
            CSumo_Message_Register(_coremessagecallback);
            CSumo_SimulationFinished_Register(_coresimfinishedcallback); // Important that datacomm is registered before the call to the below function
            CSumo_Start_Core_Session(separatethread); // Must be called AFTER each all to CSumo_Datacomm_Register

            while (_pendingInit) System.Threading.Thread.Sleep(10);


            // A zero result from csumo_model_intact means the model is rejected.
            if (csumo_model_intact(_corehandle) == 0) {
                FatalLoadingError("Model not intact");
                return InitModelReturnVal.MODELCORRUPT;
            }

            // A failure here would most likely surface as an exception rather than null, because
            // FillVariableDictionary assigns a new dictionary before it reads the native arrays.
            FillVariableDictionary();

            if (Variables == null) {
                FatalLoadingError("Can't parse variables");
                return InitModelReturnVal.VARIABLEFAILURE;
            }

			ModelLoaded = ModelLoadedStatus.Loaded;
			return InitModelReturnVal.OK;
        }

        /// <summary>
        /// Passed to native code as a Cdecl function pointer. It ignores handles that are not in
        /// _cores and always returns 0.
        /// </summary>
        static int CallBackFunction(IntPtr handle) {
            if (_cores.ContainsKey(handle)) 
            { 
                _cores[handle].DataComm.Invoke(_cores[handle], EventArgs.Empty); 
            }
            return 0;
        }

        static int SimFinishedCallBackFunction(IntPtr handle) {
            // Checks that the handle is known, that the model is at least Loaded in
            // ModelLoadedStatus order, and that CoreMessages is non-null, and only then raises
            // SimFinished.
            if (_cores.ContainsKey(handle) && _cores[handle].ModelLoaded >= ModelLoadedStatus.Loaded && _cores[handle].CoreMessages != null) {
                _cores[handle].SimFinished.Invoke(_cores[handle], EventArgs.Empty);
            }
            return 0;
        }

        /// <summary>
        /// Only pulls the pending messages through ProcessMessages. The text itself is fetched from
        /// the engine, not passed in.
        /// </summary>
        static int MessageCallBackFunction(IntPtr handle) {
            if (_cores.ContainsKey(handle))
            {
                _cores[handle].ProcessMessages();
            }
            
            return 0;
        }

        /// <summary>
        /// Drains every queued engine message as a single string, joined by the '#' delimiter given
        /// to the native call. An empty result returns at once, so no event fires. While InitModel
        /// is waiting, this is where _pendingInit is cleared.
        /// </summary>
        public virtual void ProcessMessages() {
            string mesg = CSumo_Messages_Get_All();

            if (String.IsNullOrEmpty(mesg)) return;

            if (_pendingInit) {
                if (mesg.Contains("530049") || mesg.Contains("230075")) {
                    // Indicator of successful load
                    _pendingInit = false;
                }
            }

            _logger.LogDebug("SUMOCORE", "Messages:\n"+mesg);


            // The preview event fires first, then CoreMessages, both with the same text.
            CoreMessagesPreview.Invoke(this, mesg);
            CoreMessages.Invoke(this, mesg);
        }

        /// <summary>
        /// Asks the engine for the unit of the variable's full name. The returned buffer is
        /// released after decoding.
        /// </summary>
        public string GetUnit(Variable variable) { return CSumo_Model_Get_Variable_Info_Unit(variable.FullName); }

        /// <summary>
        /// Returns null for an unknown name. It throws if Variables is still null, which is the
        /// case after LoadCore and before a successful InitModel.
        /// </summary>
        public Variable GetVariable(string name) {
            if (Variables.ContainsKey(name)) return Variables[name];
            return null;
        }


        /// <summary>
        /// The finalizer also frees the library, without logging: the logger may already be
        /// finalized then. Only the first call has any effect.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // With disposing false, which is the finalizer path, the library is freed directly so
            // no logging happens. Neither path destroys the native handle.
            if (!disposedValue) {
                if (disposing) FreeCore();
                else if (pDll != IntPtr.Zero) NativeMethods.FreeLibrary(pDll);
                disposedValue = true;
            }
        }

        ~SumoCore() {
            Dispose(false);
        }

        /// <summary>
        /// Suppressing finalization stops the finalizer from calling FreeLibrary a second time
        /// after FreeCore has already run.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Public because csumo_datacomm_register_f takes it as a parameter. Every engine delegate
        /// here uses Cdecl to match the library's exports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallBackFunctionC(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint csumo_create_f();
        /// <summary>
        /// septhread is passed as a 16-bit integer, either 1 or 0, set by CSumo_Start_Core_Session.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void csumo_start_core_session_f(IntPtr handle, short septhread);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void csumo_command_f(IntPtr handle, IntPtr command);
        /// <summary>
        /// Returns one pointer to a delimiter-joined list of names, split later by PtrToStrList.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint csumo_get_variables_f(IntPtr handle, byte delimiter);
        /// <summary>
        /// Returns a native int array and writes a size through the pointer. FillVariableDictionary
        /// releases both arrays through csumo_free_array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate int* csumo_get_variable_types_f(IntPtr handle, int* size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void csumo_datacomm_register_f(IntPtr handle, SumoCore.CallBackFunctionC callback);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint csumo_var_get_f(IntPtr handle, IntPtr varname);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void csumo_handled_f(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void csumo_set_initial_mode_f(IntPtr handle, IntPtr mode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double csumo_var_get_time_double_f(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_int_handled_f(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_var_get_pvtarray_size_f(IntPtr handle, IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_var_get_pvtarray_size_pos_f(IntPtr handle, int pos);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint csumo_messages_get_all_f(IntPtr handle, char delimiter);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double csumo_var_get_pvt_pos_f(IntPtr handle, int pos);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate long csumo_var_get_int_pos_f(IntPtr handle, int pos);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_model_load_f(IntPtr handle, IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_model_unload_f(IntPtr handle);
        [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
        delegate nint csumo_model_get_variable_info_unit_f(IntPtr handle, IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Int16 csumo_license_is_valid_f(IntPtr handle, IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr csumo_license_info_f(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int csumo_license_update_dongle_f(IntPtr handle, IntPtr filename);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate nint csumo_var_get_dimension_variables_f(IntPtr handle, IntPtr name, char delimiter);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double csumo_var_get_pvtarray_pos_f(IntPtr handle, int pos, int elementPos);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Int16 csumo_model_intact_f(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void cguivalidation_f(int code);


        /// <summary>
        /// Returns null when no library is loaded or the export is missing, otherwise the split
        /// list of full variable names. The native buffer is not released because free defaults to
        /// false.
        /// </summary>
        public List<string> CSumo_Get_Variables() {
            if (pDll != IntPtr.Zero && csumo_get_variables != null) {
                nint temp = csumo_get_variables(_corehandle, 124);

                return PtrToStrList(temp, 124);
            }
            return null;
        }

        /// <summary>
        /// BeforeCommandSent fires before sending, even if the send later throws. The byte array is
        /// pinned only for the duration of the call, so the engine must not keep the pointer. The
        /// engine reads a NUL-terminated string, so every string passed to it ends with "\0".
        /// </summary>
        public void CSumo_Command_Send(string command) {
            BeforeCommandSent.Invoke(this, command);
            unsafe {
                
                fixed (byte* ptr = _encoding.GetBytes(command + "\0")) {
                    _logger.LogDebug("SUMOCORE", "Send command: " + command);
                    csumo_command_send(_corehandle, (IntPtr)ptr);
                }
            }
        }

        /// <summary>
        /// Same as CSumo_Command_Send but goes through the blocking export. BeforeCommandSent still
        /// fires first.
        /// </summary>
        public void CSumo_Command_Send_Blocking(string command) {
            BeforeCommandSent.Invoke(this, command);
            unsafe {
                fixed (byte* ptr = _encoding.GetBytes(command + "\0")) {
                    _logger.LogDebug("SUMOCORE", "Send command: " + command);
                    csumo_command_send_blocking(_corehandle, (IntPtr)ptr);
                }
            }
        }

        /// <summary>
        /// Maps true to 1 and false to 0 for the native call. Exceptions are logged and not
        /// rethrown, so InitModel goes on to its wait loop even if the start failed.
        /// </summary>
        void CSumo_Start_Core_Session(bool separatethread) {
            try {
                short singlethread = 0;
                if (separatethread) {
                    singlethread = 1;
                }

                _logger.LogDebug("SUMOCORE", "Starting core session"+(separatethread ? " (separate thread)" : ""));

                csumo_start_core_session(_corehandle, singlethread);

                _logger.LogDebug("SUMOCORE", "Start core session call returned");
            }
            catch (Exception ex) {
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// Silently skips registration when no library is loaded or the export is missing.
        /// </summary>
        void CSumo_Datacomm_Register(CallBackFunctionC callback) {
            if (pDll != IntPtr.Zero && csumo_datacomm_register != null) {
                _logger.LogDebug("SUMOCORE", "Data comm register");
                csumo_datacomm_register(_corehandle, callback);
            }
        }

        void CSumo_Message_Register(CallBackFunctionC callback) {
            if (pDll != IntPtr.Zero && csumo_datacomm_register != null)
            {
                _logger.LogDebug("SUMOCORE", "Message register");
                csumo_message_callback_register(_corehandle, callback);
            }
        }

        /// <summary>
        /// In InitModel this registration comes after the data and message callbacks and before the
        /// session start.
        /// </summary>
        void CSumo_SimulationFinished_Register(CallBackFunctionC callback) {
            if (pDll != IntPtr.Zero && csumo_datacomm_simulation_finished_register != null) {
                _logger.LogDebug("SUMOCORE", "Simulation Finished register");
                csumo_datacomm_simulation_finished_register(_corehandle, callback);
            }
        }

        /// <summary>
        /// Gets a variable's value as text by name. The engine's buffer is released after decoding
        /// unless the result is empty.
        /// </summary>
        public unsafe string CSumo_Var_Get(string var) {
            fixed (byte* ptr = _encoding.GetBytes(var + "\0")) {
                IntPtr temp = csumo_var_get(_corehandle, (IntPtr)ptr);
                return PtrToString(temp, true);
            }
        }

        [Obsolete("TODO: Stack Corruption")]
        public double CSumo_Var_Get_PVTArray_Pos(int pos, int elementpos) {
            return csumo_var_get_pvtarray_pos(_corehandle, pos, elementpos);
        }

        /// <summary>
        /// Looks up the value by numeric position instead of by name, so no string marshalling is
        /// needed.
        /// </summary>
        public double CSumo_Var_Get_PVT_Pos(int pos) {
            return csumo_var_get_pvt_pos(_corehandle, pos);
        }

        public Int64 CSumo_Var_Get_Int_Pos(int pos) {
            return csumo_var_get_int_pos(_corehandle, pos);
        }

        public unsafe string CSumo_Model_Get_Variable_Info_Unit(string variable) {
            fixed (byte* ptr = _encoding.GetBytes(variable + "\0")) {
                IntPtr temp = csumo_model_get_variable_info_unit(_corehandle, (IntPtr)ptr);
                return PtrToString(temp, true);
            }
        }

        /// <summary>
        /// Removes the map entry before destroying the handle, so a callback that arrives during or
        /// after destruction finds no instance and does nothing.
        /// </summary>
        public void CSumo_Destroy() {
            if (pDll != IntPtr.Zero && csumo_destroy != null) {
                _logger.LogDebug("SUMOCORE", "Destroying core handle ...");
                _cores.Remove(_corehandle);

                csumo_destroy(_corehandle);

                _logger.LogDebug("SUMOCORE", "Core handle destroyed");
            }
        }

        /// <summary>
        /// Blocks the calling thread until the native wait returns. Stop relies on this after
        /// sending "exit".
        /// </summary>
        public void CSumo_WaitForFinished() {
            if (pDll != IntPtr.Zero && csumo_wait_for_finished != null) {
                _logger.LogDebug("SUMOCORE", "Waiting for core to finish ...");
                csumo_wait_for_finished(_corehandle);
                _logger.LogDebug("SUMOCORE", "Core finished");
            }
        }

		/// <summary>
		/// Calls the kill export, guarded like the other teardown calls, and unlike Stop sends no
		/// "exit" command first.
		/// </summary>
		public void CSumo_Kill() {
			if (pDll != IntPtr.Zero && csumo_kill != null) {
				_logger.LogDebug("SUMOCORE", "Killing core ...");
				csumo_kill(_corehandle);
				_logger.LogDebug("SUMOCORE", "Core killed");
			}
		}

		/// <summary>
		/// Reads the current simulation time from the engine. This getter and the Int one below
		/// have no null or handle checks.
		/// </summary>
		public double CSumo_Var_Get_Time_Double() {
            return csumo_var_get_time_double(_corehandle);
        }
        public int CSumo_Var_Get_Time_Int() {
            return csumo_var_get_time_int(_corehandle);
        }

        public unsafe void CSumo_Set_Initial_Mode(string mode) {
            fixed (byte* ptr = _encoding.GetBytes(mode + "\0")) {
                _logger.LogDebug("SUMOCORE", "Setting core initial mode: "+mode+" ...");
                csumo_set_initial_mode(_corehandle, (IntPtr)ptr);
                _logger.LogDebug("SUMOCORE", "Core mode set");
            }
        }

        string CSumo_Messages_Get_All() {
            if (pDll != IntPtr.Zero && csumo_messages_get_all != null) {
                return PtrToString(csumo_messages_get_all(_corehandle, '#'), false);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the native status unchanged. InitModel treats 0 as success.
        /// </summary>
        unsafe int CSumo_Model_Load(string model) {
            fixed (byte* ptr = _encoding.GetBytes(model + "\0")) {
                _logger.LogDebug("SUMOCORE", "Loading model: "+model+" ...");
                int ret = csumo_model_load(_corehandle, (IntPtr)ptr);
                _logger.LogDebug("SUMOCORE", "Modelloading return value: "+ret);
                return ret;
            }
        }

        /// <summary>
        /// Resets ModelLoaded before the native call. It returns -999 without calling the engine
        /// when no core handle exists.
        /// </summary>
        public int CSumo_Model_Unload() {
            _logger.LogDebug("SUMOCORE", "Unloading model ...");
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            int ret =-999 ;
            if (_corehandle != IntPtr.Zero)
            {
                ret = csumo_model_unload(_corehandle);
            }
            _logger.LogDebug("SUMOCORE", $"Model unloaded: {ret}");
            return ret;
        }

        /// <summary>
        /// Only a native result of exactly 1 counts as valid. Any other value, negative ones
        /// included, returns false.
        /// </summary>
        public unsafe bool CSumo_License_Is_Valid(string fileName) {
            fixed (byte* ptr = _encoding.GetBytes(fileName + "\0")) {
                _logger.LogDebug("SUMOCORE", "Checking license file: " + fileName);
                bool ret = csumo_license_is_valid(_corehandle, (IntPtr)ptr) == 1 ? true : false;
                _logger.LogDebug("SUMOCORE", "License valid:" + (ret ? "Yes" : "No"));
                return ret;
            }
        }

        /// <summary>
        /// This and the other license text getters decode the returned pointer but never release it
        /// (free is false), and a null pointer yields "".
        /// </summary>
        public string CSumo_License_Is_Valid_Details() {
            return PtrToString(csumo_license_is_valid_details(_corehandle), false);
        }

        public string CSumo_License_Machine_Identification_Code() {
            return PtrToString(csumo_license_machine_identification_code(_corehandle), false);
        }

        public string CSumo_License_Get_StartDate() {
            return PtrToString(csumo_license_get_startdate(_corehandle), false);
        }

        public string CSumo_License_Get_EndDate() {
            return PtrToString(csumo_license_get_enddate(_corehandle), false);
        }

        public string CSumo_License_Get_LicenseType() {
            return PtrToString(csumo_license_get_licensetype(_corehandle), false);
        }

        public int CSumo_License_Get_ErrorCode() {
            return csumo_license_get_errorcode(_corehandle);
        }

        public int CSumo_License_Is_Active() {
            return csumo_license_is_active(_corehandle);
        }

        /// <summary>
        /// Passes the file name as UTF-8 and returns the engine's integer result unchanged.
        /// </summary>
        public unsafe int CSumo_License_Update_Dongle(string filename) {
            fixed (byte* ptr = _encoding.GetBytes(filename + "\0")) {
                return csumo_license_update_dongle(_corehandle, (IntPtr)ptr);
            }
        }

        /// <summary>
        /// The only engine call made without the core handle.
        /// </summary>
        public void CGUIValidation(int code) {
            cguivalidation(code);
        }

        void FatalLoadingError(string s) {
            LastError = s;
            _logger.LogFatal("SUMOCORE", "Loading core failed: " + LastError);
        }

        /// <summary>
        /// Copies bytes up to the first zero and decodes them as UTF-8, so a null pointer gives "".
        /// The native buffer is released only when free is true and the decoded text is non-empty.
        /// For example, bytes 'o','k',0 give "ok" and are then freed if asked.
        /// </summary>
        private unsafe string PtrToString(IntPtr pointer, bool free) {
            List<byte> buffer = new List<byte>();
            if (pointer == IntPtr.Zero) return "";
            
            byte* ptr = (byte*)pointer;
            for (int i = 0; ptr[i] != 0; i++) {
                buffer.Add(ptr[i]);
            }

            string retVal = _encoding.GetString(buffer.ToArray());

            if (free == true && retVal != "") csumo_free_array(pointer);

            return retVal;
        }

        /// <summary>
        /// Splits a NUL-terminated byte string on a single delimiter byte. With delimiter D,
        /// "aDbDDc" gives "a", "b", "", "c". A trailing D adds no empty entry, because only a
        /// non-empty leftover buffer is appended. A null pointer gives an empty list.
        /// </summary>
        private unsafe List<string> PtrToStrList(IntPtr pointer, byte delimiter, bool free = false) {
            List<byte> buffer = new List<byte>();
            List<string> retVal = new List<string>();
            byte* ptr = (byte*)pointer;
            if (ptr != null) {
                for (int i = 0; ptr[i] != 0; i++) {
                    if (ptr[i] == delimiter) {
                        retVal.Add(_encoding.GetString(buffer.ToArray()));
                        buffer.Clear();
                        continue;
                    }
                    buffer.Add(ptr[i]);
                }
            }
            if (buffer.Count > 0) retVal.Add(_encoding.GetString(buffer.ToArray()));

            // The native buffer is released only when free is requested and at least one entry was
            // produced.
            if (free == true && retVal.Count > 0) csumo_free_array(pointer);

            return retVal;
        }

        unsafe string CSumo_Var_Get_Dimension_Variables(string name) {
            fixed (byte* ptr = _encoding.GetBytes(name + "\0")) {
                PtrToStrList(csumo_var_get_dimension_variables(_corehandle, (IntPtr)ptr, '|'), 124);
                return "";
            }
        }

        /// <summary>
        /// Set to Loaded only at the end of a successful InitModel. LoadCore, FreeCore, the start
        /// of InitModel and CSumo_Model_Unload reset it to NotLoaded.
        /// </summary>
        public ModelLoadedStatus ModelLoaded { get; set; }
        /// <summary>
        /// True only after a successful LoadCore. Stop, ForceQuit and FreeCore set it back to
        /// false.
        /// </summary>
        public bool CoreLoaded { get; set; } = false;

        /// <summary>
        /// Keyed by the full engine name. If names repeat, the later entry replaces the earlier
        /// one.
        /// </summary>
        public Dictionary<string, Variable> Variables { get; private set; }
        
        /// <summary>
        /// Walks the name list alongside two native arrays, types and positions, using the same
        /// index. Entry nIndex of each array must therefore describe the same variable as
        /// names[nIndex]. The size written to outVal is not used to bound the loop.
        /// </summary>
        unsafe private void FillVariableDictionary() {
            List<string> names = this.CSumo_Get_Variables();
            this.Variables = new Dictionary<string, Variable>();
            fixed (int* outVal = new int[1]) {
                int* ptr = csumo_get_variable_types(_corehandle, outVal);
                int* pos = csumo_get_variable_positions(_corehandle, outVal);
                int nIndex = 0;
                foreach (string varname in names) {
                    Variable var = new Variable(this);
                    var.FullName = varname;;
                    var.IntType = ptr[nIndex];
                    var.Owner = this;

                    // Only type codes in the range 0 to NumOfTypes-1 become a CType_e. For
                    // example, with NumOfTypes 5, a code of 5 or -1 makes the variable Unknown
                    // with ArrayIndex -1.
                    if ((ptr[nIndex] < (int)CType_e.NumOfTypes) && (ptr[nIndex] >= 0)) {
                        var.Type = (CType_e)ptr[nIndex];
                        var.ArrayIndex = pos[nIndex];
                        // Real arrays also get their element count by name, and FixSize runs after
                        // a possible switch to REAL.
                        if (var.Type == CType_e.REALARRAY) {
                            fixed (byte* ptr1 = _encoding.GetBytes(var.FullName + "\0")) {
                                var.Size = csumo_var_get_pvtarray_size(_corehandle, (IntPtr)ptr1);
                            }
                            var.DimensionVariable = CSumo_Var_Get_Dimension_Variables(var.FullName);
                            if (!String.IsNullOrEmpty(var.DimensionVariable)) {
                                if (var.Size==1) var.Type = CType_e.REAL;
                            }
                            var.FixSize();
                        }
                    }
                    else {
                        var.Type = CType_e.Unknown;
                        var.ArrayIndex = -1;
                    }

                    // Keeps the text after the last delimiter. With "__", "plant__tank__level"
                    // becomes "level"; a name without the delimiter is kept whole.
                    int cut = varname.LastIndexOf(this.NameSpaceDelimiter);
                    var.FormattedName = var.Name = cut < 0 ? varname : varname.Substring(cut + this.NameSpaceDelimiter.Length);
                    // Records the position in the engine's name list, the same index used to read
                    // the type and position arrays.
                    var.NameIndex = nIndex;
                    Variables[varname] = var;

                    nIndex++;
                }
                // Both native arrays are released after the loop, once every entry has been read.
                csumo_free_array(new IntPtr(ptr));
                csumo_free_array(new IntPtr(pos));
            }
        }
    }
}
