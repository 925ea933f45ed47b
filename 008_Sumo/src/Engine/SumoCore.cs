/*
 * Wraps a native simulation core that is loaded from a DLL at run time and driven through a core
 * handle. LoadCore loads the library, binds each exported function to a Cdecl delegate field,
 * creates a core handle and records it in a static map from handle to instance. InitModel then
 * loads a model, registers three static callbacks, starts the core session and polls until
 * ProcessMessages finds a summary code in the message text; only then does it check the model and
 * build the Variables dictionary from three parallel native lists. The native callbacks use the
 * static map to find their instance and raise the DataComm, SimFinished or message events on it.
 * Strings go to the core as null-terminated UTF-8 bytes, and returned buffers are read byte by
 * byte up to the first zero byte and in some cases released with csumo_free_array.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Sumo.Support.Undomanager;
using System.Text;

namespace Sumo.Engine
{
    using System;

    /// <summary>
    /// Besides the interop wrappers, the class serves as the IUnitProvider for Variable objects,
    /// answering unit queries by asking the core for the unit text of a variable's full name.
    /// </summary>
    internal class SumoCore : Sumo.Engine.Interfaces.IUnitProvider
    {
        // During #ModelLoaded by the SumoCore, we are waiting for #SummaryMessageSent 
        // If true, do not parse messages until summary msg is sent
        private volatile Boolean _pendingInit = false;

        /// <summary>
        /// Signature of the three callbacks handed to the core; the core passes its own handle
        /// back, and the managed implementations below always return 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallBackFunctionC(IntPtr handle);

        #region unmanaged variables
        /// <summary>
        /// One encoder is used in both directions: it turns every outgoing string into UTF-8 bytes
        /// and decodes every byte buffer the core returns. GetBytes writes no byte-order mark, so
        /// the core receives only the text and the appended terminator.
        /// </summary>
        private UTF8Encoding _encoding = new System.Text.UTF8Encoding();

        // csumo_get_variables =  [return]  void*                    [params]  char delimiter
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_get_variables_f(IntPtr handle, byte delimiter);
        /// <summary>
        /// Returns one native buffer holding all variable names joined by the given delimiter byte;
        /// PtrToStrList splits it into a list.
        /// </summary>
        private csumo_get_variables_f csumo_get_variables;
        
        // [return]  void*                    [params]  #
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_create_f();
        /// <summary>
        /// Takes no arguments and returns the core handle that every other call receives as its
        /// first argument.
        /// </summary>
        private csumo_create_f csumo_create;

        // [return]  void                    [params]  #
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_handled_f(IntPtr handle);
        /// <summary>
        /// Shared signature for calls that take only the handle; csumo_free_array also uses it, but
        /// receives a buffer pointer in place of the handle.
        /// </summary>
        private csumo_handled_f csumo_destroy;
        private csumo_handled_f csumo_kill;
        private csumo_handled_f csumo_force_quit;
        private csumo_handled_f csumo_wait_for_finished;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_start_core_session_f(IntPtr handle, Int16 septhread);
        /// <summary>
        /// The second argument is passed as 0 or 1, as chosen in CSumo_Start_Core_Session.
        /// </summary>
        private csumo_start_core_session_f csumo_start_core_session;

        // [return]  void    [params]  string
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_command_f(IntPtr handle, IntPtr command);
        /// <summary>
        /// Both send functions take a pointer to a null-terminated UTF-8 command string; the
        /// blocking one is used when the caller must wait for the core's response.
        /// </summary>
        private csumo_command_f csumo_command_send;
        private csumo_command_f csumo_command_send_blocking;

        //[return]  void      [params]  int function pointer (#)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_datacomm_register_f(IntPtr handle, CallBackFunctionC callback);
        /// <summary>
        /// The three registration calls share one signature and hand the core a CallBackFunctionC
        /// pointer; InitModel registers the static callbacks through them.
        /// </summary>
        private csumo_datacomm_register_f csumo_datacomm_register;
        private csumo_datacomm_register_f csumo_message_callback_register;
        private csumo_datacomm_register_f csumo_datacomm_simulation_finished_register;

        // csumo_get_variable_types =  [return]  int*                    [params]  int* size 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe private delegate int* csumo_get_variable_types_f(IntPtr handle, int *size);
        /// <summary>
        /// Both functions return a native int array and write its length to the size argument;
        /// FillVariableDictionary reads them in parallel with the name list and frees them
        /// afterwards.
        /// </summary>
        private csumo_get_variable_types_f csumo_get_variable_types;
        private csumo_get_variable_types_f csumo_get_variable_positions;

        // csumo_var_get =  [return]  char*                    [params]  char* varname 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_var_get_f(IntPtr handle, IntPtr varname);
        /// <summary>
        /// Returns a native string buffer for the named variable; CSumo_Var_Get reads it and
        /// releases it unless it is empty.
        /// </summary>
        private csumo_var_get_f csumo_var_get;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_time_double_f(IntPtr handle);
        private csumo_var_get_time_double_f csumo_var_get_time_double;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int64 csumo_long_handled_f(IntPtr handle);
        private csumo_long_handled_f csumo_var_get_time_int;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_var_get_pvtarray_size_f(IntPtr handle, IntPtr name);
        private csumo_var_get_pvtarray_size_f csumo_var_get_pvtarray_size;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_var_get_pvtarray_size_pos_f(IntPtr handle, int pos);
        private csumo_var_get_pvtarray_size_pos_f csumo_var_get_pvtarray_size_pos;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_messages_get_all_f(IntPtr handle, char delimiter);
        private csumo_messages_get_all_f csumo_messages_get_all;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_pvt_pos_f(IntPtr handle, int pos);
        private csumo_var_get_pvt_pos_f csumo_var_get_pvt_pos;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int64 csumo_var_get_int_pos_f(IntPtr handle, int pos);
        private csumo_var_get_int_pos_f csumo_var_get_int_pos;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_model_load_f(IntPtr handle, IntPtr name);
        /// <summary>
        /// Returns a status code; InitModel treats any value other than 0 as a failed load.
        /// </summary>
        private csumo_model_load_f csumo_model_load;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_model_unload_f(IntPtr handle);
        private csumo_model_unload_f csumo_model_unload;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_model_get_variable_info_unit_f(IntPtr handle, IntPtr name);
        private csumo_model_get_variable_info_unit_f csumo_model_get_variable_info_unit;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int16 csumo_license_is_valid_f(IntPtr handle, IntPtr name);
        /// <summary>
        /// Returns a 16-bit result; CSumo_License_Is_Valid counts only the value 1 as valid.
        /// </summary>
        private csumo_license_is_valid_f csumo_license_is_valid;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_license_info_f(IntPtr handle);
        /// <summary>
        /// The license info calls return string buffers that are read with free set to false, so
        /// they are never passed to csumo_free_array.
        /// </summary>
        private csumo_license_info_f csumo_license_machine_identification_code;
        private csumo_license_info_f csumo_license_is_valid_details;

        private csumo_license_info_f csumo_license_get_licensetype;
        private csumo_license_info_f csumo_license_get_startdate;
        private csumo_license_info_f csumo_license_get_enddate;
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_license_update_dongle_f(IntPtr handle, IntPtr filename);
        private csumo_license_update_dongle_f csumo_license_update_dongle;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int csumo_int_handled_f(IntPtr handle);
        private csumo_int_handled_f csumo_license_get_errorcode;
        private csumo_int_handled_f csumo_license_is_active;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr csumo_var_get_dimension_variables_f(IntPtr handle, IntPtr name, Char delimiter);
        private csumo_var_get_dimension_variables_f csumo_var_get_dimension_variables;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double csumo_var_get_pvtarray_pos_f(IntPtr handle, int pos, int elementPos);
        private csumo_var_get_pvtarray_pos_f csumo_var_get_pvtarray_pos;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int16 csumo_model_intact_f(IntPtr handle);
        /// <summary>
        /// InitModel treats a return of 0 as a corrupt model and any other value as intact.
        /// </summary>
        private csumo_model_intact_f csumo_model_intact;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void cguivalidation_f(int code);
        /// <summary>
        /// The only bound function that takes no core handle.
        /// </summary>
        private cguivalidation_f cguivalidation;
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void csumo_set_initial_mode_f(IntPtr handle, IntPtr mode);
        private csumo_set_initial_mode_f csumo_set_initial_mode;

        /// <summary>
        /// Releases buffers allocated by the core; used by PtrToString, PtrToStrList and
        /// FillVariableDictionary.
        /// </summary>
        private csumo_handled_f csumo_free_array;

        #endregion

        /// <summary>
        /// Set by LoadCore and FatalLoadingError whenever loading fails; ResetError clears it to an
        /// empty string.
        /// </summary>
        public string LastError { get; protected set; }
        public void ResetError() => LastError = "";

        #region members

        /// <summary>
        /// Holds the path passed to LoadCore, that is the core library, not the model passed to
        /// InitModel.
        /// </summary>
        public string ModelFile { get; protected set; }

        /// <summary>
        /// Name Mangle Delimiter.
        /// 
        /// When Backend Compiles your variable like ctx.my.submodel.myvariable,
        /// it converts it into a nasty long C-pointer variable name, 
        /// like my__submodel__myvariable
        /// 
        /// This is the string between your variables.
        /// Normally "__", may also be changed using command line
        /// </summary>
        public string NameSpaceDelimiter { get { return _nsdelimit; } set { _nsdelimit = value; } }

        /// <summary>
        /// _nsdelimit is default, unless overriden
        /// via commandline
        /// </summary>
        private string _nsdelimit = "__";

        /// <summary>
        /// The Content of the #pDll, 
        /// contains all interface variables
        /// except commands
        /// </summary>
        public Dictionary<string, Variable> Variables { get; private set; }

        /// <summary>
        /// Module handle returned by LoadLibrary; most wrappers check it against zero and skip the
        /// native call when no library is loaded.
        /// </summary>
        private IntPtr pDll = IntPtr.Zero;
        /// <summary>
        /// Handle returned by csumo_create; it is passed to every native call and is the key of
        /// this instance in _cores.
        /// </summary>
        private IntPtr _corehandle = IntPtr.Zero;

        /// <summary>
        /// Event handler, informs the GUI about DataComm available
        /// </summary>
        public AlriBex.Support.Event DataComm = new AlriBex.Support.Event(true);


        /// <summary>
        /// Raised by SimFinishedCallBackFunction, which fires it only once ModelLoaded has reached
        /// Loaded.
        /// </summary>
        public AlriBex.Support.Event SimFinished = new AlriBex.Support.Event(true);

        /// <summary>
        /// Event handler, informs the GUI about Messages in messagebox
        /// </summary>
        public AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs> CoreMessages = new AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs>(true);

        /// <summary>
        /// Event handler, messages got processed (so ModelInfo can generate code), 
        /// before they get sent to the LogWindow
        /// </summary>
        public AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs> CoreMessagesPreview = new AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs>(true);

        /// <summary>
        /// Event handler, informs about command about to be sent to the core
        /// </summary>
        public AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs> BeforeCommandSent = new AlriBex.Support.Event<Sumo.Support.EventArguments.StringEventArgs>(true);



        /// <summary>
        /// SimFinishedCallBackFunction compares this with Loaded using &gt;=, so the order of the
        /// enum values matters.
        /// </summary>
        public ModelLoadedStatus ModelLoaded { get; set; }
        public bool CoreLoaded { get; set; } = false;

        #endregion

        /// <summary>
        /// Sends a valid Backend-Command like "volume set 3"
        /// </summary>
        /// <param name="command">A valid Backend Command</param>
        public unsafe void CSumo_Command_Send(string command)
        {
            // Subscribers are told about the command before it is logged and handed to the core.
            BeforeCommandSent.Invoke(this, new Sumo.Support.EventArguments.StringEventArgs(command));

            // fixed pins the byte array only for the duration of the block, so the pointer is
            // valid only until the native call returns; the appended "\0" gives the core a C
            // string terminator.
            fixed (byte* c = _encoding.GetBytes(command + "\0"))
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Send command: " + command);
                this.csumo_command_send(_corehandle, new IntPtr(c));
            }
        }

        /// <summary>
        /// Sends a valid Backend-Command like "volume set 3" and wait for response from UCSL
        /// </summary>
        /// <param name="command">A valid Backend Command</param>
        public unsafe void CSumo_Command_Send_Blocking(string command)
        {
            BeforeCommandSent.Invoke(this, new Sumo.Support.EventArguments.StringEventArgs(command));

            fixed (byte* c = _encoding.GetBytes(command + "\0"))
            {

                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Send command: " + command);
                // Same marshalling as CSumo_Command_Send; the difference lies only in which native
                // function is called.
                this.csumo_command_send_blocking(_corehandle, new IntPtr(c));
            }
        }

        /// <summary>
        /// Starts running the core
        /// </summary>
        private void CSumo_Start_Core_Session(bool separatethread)
        {
            try
            {
                // The managed bool becomes the 16-bit flag the native signature expects: 1 for a
                // separate thread, 0 otherwise.
                Int16 multithread = 0;
                if (separatethread)
                {
                    multithread = 1;
                }
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Starting core session" + (separatethread ? " (separate thread)" : ""));
                // An exception from this call is logged by the catch below and not rethrown, so
                // InitModel continues to its wait loop in either case.
                this.csumo_start_core_session(_corehandle, multithread);
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Start core session call returned");
            }
            catch (Exception x)
            {
                GSE.Logger.LogException(x);
            }
        }

        /// <summary>
        /// Datacomm is available from core, 
        /// so the DataComm event is triggered
        /// </summary>
        private void CSumo_Datacomm_Register(CallBackFunctionC callback)
        {
            // When no library is loaded or the export was not bound, registration is skipped
            // without any error.
            if (pDll != IntPtr.Zero && this.csumo_datacomm_register != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Data comm register");
                this.csumo_datacomm_register(_corehandle, callback);
            }
        }

        private void CSumo_Message_Register(CallBackFunctionC callback)
        {
            if (pDll != IntPtr.Zero && this.csumo_datacomm_register != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Message register");
                this.csumo_message_callback_register(_corehandle, callback);
            }
        }

        private void CSumo_SimulationFinished_Register(CallBackFunctionC callback)
        {
            // Same guard pattern as the data comm registration, here checking the
            // simulation-finished export.
            if (pDll != IntPtr.Zero && this.csumo_datacomm_simulation_finished_register != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Simulation Finished register");
                this.csumo_datacomm_simulation_finished_register(_corehandle, callback);
            }
        }

        /// <summary>
        /// Static map from native core handle to instance, letting the static callbacks route each
        /// call to the right object. LoadCore adds the entry, and both CSumo_Destroy and a repeated
        /// LoadCore remove the old one.
        /// </summary>
        private static Dictionary<IntPtr, SumoCore> _cores = new Dictionary<IntPtr, SumoCore>();
        /// <summary>
        /// These static fields hold the callback delegates for as long as the process runs, so the
        /// garbage collector cannot reclaim a delegate whose function pointer the core still keeps.
        /// They are created once, on the first InitModel, and shared by all instances.
        /// </summary>
        private static CallBackFunctionC _corecallback = null;
        private static CallBackFunctionC _coremessagecallback = null;
        private static CallBackFunctionC _coresimfinishedcallback = null;
        /// <summary>
        /// Raises DataComm on the instance owning the handle; a handle that is not in the map is
        /// ignored and 0 is still returned.
        /// </summary>
        private static int CallBackFunction(IntPtr handle)
        {
            if (_cores.ContainsKey(handle))
            {
                _cores[handle].DataComm.Invoke(_cores[handle], EventArgs.Empty);
            }

            return 0;
        }
        /// <summary>
        /// Fires SimFinished only when the handle is known and its model status is at least Loaded,
        /// so a finish reported during or before model initialisation produces no event.
        /// </summary>
        private static int SimFinishedCallBackFunction(IntPtr handle)
        {

            if (_cores.ContainsKey(handle)
            && _cores[handle].ModelLoaded >= ModelLoadedStatus.Loaded
            && _cores[handle].CoreMessages != null)
            {
                _cores[handle].SimFinished.Invoke(_cores[handle], EventArgs.Empty);
            }

            return 0;
        }
        /// <summary>
        /// Pulls and dispatches the pending messages on the owning instance; this runs on whatever
        /// thread the core uses for the callback, and it is what ends InitModel's wait loop.
        /// </summary>
        private static int MessageCallBackFunction(IntPtr handle)
        {
            if (_cores.ContainsKey(handle))
            {
                _cores[handle].ProcessMessages();
            }

            return 0;
        }

        /// <summary>
        /// Returns null when no library is loaded or the export is missing, otherwise the split
        /// name list; for example a buffer "a|b|c" yields the entries "a", "b" and "c".
        /// </summary>
        public List<string> CSumo_Get_Variables()
        {
            if (pDll != IntPtr.Zero && this.csumo_get_variables != null)
            {
                IntPtr toFree = this.csumo_get_variables(_corehandle, (byte)'|');
                // PtrToStrList is called with its default free value of false.
                return PtrToStrList(toFree, (byte)'|');
            }

            return null;
        }

        public string CSumo_Var_Get(string var)
        {
            unsafe
            {
                fixed (byte* c = _encoding.GetBytes(var + "\0"))
                {
                    // PtrToString is called with free set to true, so a non-empty result buffer is
                    // handed to csumo_free_array after it is decoded.
                    return PtrToString(this.csumo_var_get(_corehandle, new IntPtr(c)), true);
                }
            }
        }

        [Obsolete("TODO: Stack Corruption")]
        public Double CSumo_Var_Get_PVTArray_Pos(int pos, int elementpos)
        {
            return this.csumo_var_get_pvtarray_pos(_corehandle, pos, elementpos);
        }



        public Double CSumo_Var_Get_PVT_Pos(int pos)
        {
            return this.csumo_var_get_pvt_pos(_corehandle, pos);
        }

        public Int64 CSumo_Var_Get_Int_Pos(int pos)
        {
            return this.csumo_var_get_int_pos(_corehandle, pos);
        }

        public string CSumo_Model_Get_Variable_Info_Unit(string variable)
        {
            unsafe
            {
                fixed (byte* c = this._encoding.GetBytes(variable + "\0"))
                {
                    // Same pattern as CSumo_Var_Get: the name is pinned as UTF-8 and a non-empty
                    // result buffer is freed after it is read.
                    return PtrToString(this.csumo_model_get_variable_info_unit(_corehandle, new IntPtr(c)), true);
                }
            }
        }

        /// <summary>
        /// The handle is taken out of _cores before the native destroy, so a callback that arrives
        /// for that handle afterwards finds no instance and does nothing.
        /// </summary>
        public void CSumo_Destroy()
        {
            if (pDll != IntPtr.Zero && this.csumo_destroy != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Destroying core handle ...");
                _cores.Remove(_corehandle);
                this.csumo_destroy(_corehandle);
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core handle destroyed");
            }
        }

        /// <summary>
        /// Blocks until the core reports that it has finished; Stop calls it right after sending
        /// the "exit" command.
        /// </summary>
        public void CSumo_WaitForFinished()
        {
            if (pDll != IntPtr.Zero && this.csumo_wait_for_finished != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Waiting for core to finish ...");
                this.csumo_wait_for_finished(_corehandle);
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core finished");
            }
        }

        /// <summary>
        /// Unlike CSumo_Destroy, this leaves the _cores entry in place.
        /// </summary>
        public void CSumo_Kill()
        {
            if (pDll != IntPtr.Zero && this.csumo_kill != null)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Killing core ...");
                this.csumo_kill(_corehandle);
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core killed");
            }
        }

        public Double CSumo_Var_Get_Time_Double()
        {
            return this.csumo_var_get_time_double(_corehandle);
        }

        public Int64 CSumo_Var_Get_Time_Int()
        {
            return this.csumo_var_get_time_int(_corehandle);
        }

        /// <summary>
        /// The mode string is pinned as UTF-8 for the duration of the native call, like every other
        /// string argument in this class.
        /// </summary>
        public void CSumo_Set_Initial_Mode(string mode)
        {
            unsafe
            {
                fixed (byte* c = this._encoding.GetBytes(mode + "\0"))
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Setting core initial mode: " + mode + " ...");
                    this.csumo_set_initial_mode(_corehandle, new IntPtr(c));
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core mode set");
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no library is loaded or the export is missing; messages are
        /// fetched with '#' as the delimiter and the buffer is read without being freed.
        /// </summary>
        private string CSumo_Messages_Get_All()
        {
            if (pDll != IntPtr.Zero && this.csumo_messages_get_all != null)
            {
                return PtrToString(this.csumo_messages_get_all(_corehandle, '#'), false);
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the native status unchanged; InitModel checks it against 0.
        /// </summary>
        private int CSumo_Model_Load(string model)
        {
            unsafe
            {
                fixed (byte* c = this._encoding.GetBytes(model + "\0"))
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Loading model: " + model + " ...");
                    int retval = this.csumo_model_load(_corehandle, new IntPtr(c));
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Modelloading return value: " + retval);
                    return retval;
                }
            }
        }

        /// <summary>
        /// Logs the native return code nowhere; it is only passed back to the caller.
        /// </summary>
        private int CSumo_Model_Unload()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Unloading model ...");
            int retcode = this.csumo_model_unload(_corehandle);
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Model unloaded");
            return retcode;
        }

        /// <summary>
        /// SumoCore License file functions
        /// </summary>
        public bool CSumo_License_Is_Valid(string fileName)
        {
            unsafe
            {

                fixed (byte* c = this._encoding.GetBytes(fileName + "\0"))
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Checking license file: " + fileName);
                    // Only a native result of exactly 1 becomes true; 0 and any other value give
                    // false.
                    bool retval = (this.csumo_license_is_valid(_corehandle, new IntPtr(c)) == 1);
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "License valid:" + (retval ? "Yes" : "No"));
                    return retval;
                }
            }
        }

        public string CSumo_License_Is_Valid_Details()
        {
            return PtrToString(this.csumo_license_is_valid_details(_corehandle), false);
        }

        public string CSumo_License_Machine_Identification_Code()
        {
            return PtrToString(this.csumo_license_machine_identification_code(_corehandle), false);
        }

        public string CSumo_License_Get_StartDate()
        {
            return PtrToString(this.csumo_license_get_startdate(_corehandle), false);
        }

        public string CSumo_License_Get_EndDate()
        {
            return PtrToString(this.csumo_license_get_enddate(_corehandle), false);
        }

        public string CSumo_License_Get_LicenseType()
        {
            return PtrToString(this.csumo_license_get_licensetype(_corehandle), false);
        }

        public int CSumo_License_Get_ErrorCode()
        {
            return this.csumo_license_get_errorcode(_corehandle);
        }

        public int CSumo_License_Is_Active()
        {
            return this.csumo_license_is_active(_corehandle);
        }

        /// <summary>
        /// Returns the native result code unchanged after passing the file name as a pinned UTF-8
        /// string.
        /// </summary>
        public int CSumo_License_Update_Dongle(string filename)
        {
            unsafe
            {

                fixed (byte* c = this._encoding.GetBytes(filename + "\0"))
                {
                    return this.csumo_license_update_dongle(_corehandle, new IntPtr(c));
                }
            }
        }

        public void CGUIValidation(int code)
        {
            this.cguivalidation(code);
        }

        /// <summary>
        /// Records the message in LastError and logs it as fatal; the callers then return their own
        /// failure value.
        /// </summary>
        private void FatalLoadingError(String s)
        {
            this.LastError = s;
            GSE.Logger.LogFatal("CORE_COMMUNICATION", "Loading core failed: " + this.LastError);
        }

        /// <summary>
        /// Converts a native null-terminated UTF-8 buffer to a string by copying bytes up to the
        /// first zero byte. A zero pointer gives "" without reading. With free set, the buffer is
        /// released only when the decoded text is not empty, so an empty buffer is never passed to
        /// csumo_free_array. Example: bytes 'a','b',0 give "ab".
        /// </summary>
        private unsafe string PtrToString(IntPtr pointer, bool free)
        {
            List<byte> bytelist = new List<byte>();

            if (pointer == IntPtr.Zero)
            {
                return "";
            }

            byte* charPtr = (byte*)pointer;
            for (int i = 0; charPtr[i] != (byte)'\0'; i++)
            {
                bytelist.Add(charPtr[i]);
            }

            string retval = _encoding.GetString(bytelist.ToArray());
            if (free && retval != "")
            {
                this.csumo_free_array(pointer);
            }
            return retval;

        }

        /// <summary>
        /// Splits a native null-terminated buffer at each delimiter byte. Consecutive delimiters
        /// yield an empty entry, while a trailing delimiter adds no empty last entry; for example
        /// "a||b|" gives "a", "" and "b". A null pointer gives an empty list.
        /// </summary>
        private unsafe List<string> PtrToStrList(IntPtr pointer, byte delimiter, bool free = false)
        {
            List<byte> valuelist = new List<byte>();
            List<string> valuestrlist = new List<string>();

            byte* arrayptr = (byte*)pointer;
            if (arrayptr != null)
            {
                for (int i = 0; arrayptr[i] != (byte)'\0'; i++)
                {
                    if (arrayptr[i] == delimiter)
                    {
                        valuestrlist.Add(_encoding.GetString(valuelist.ToArray()));
                        valuelist.Clear();
                    }
                    else
                    {
                        valuelist.Add(arrayptr[i]);
                    }
                }
            }
            // Adds the final segment, which has no delimiter after it.
            if (valuelist.Count > 0)
            {
                valuestrlist.Add(_encoding.GetString(valuelist.ToArray()));
            }

            // The buffer is released only when free was requested and at least one entry was
            // produced.
            if (free && valuestrlist.Count > 0)
            {
                this.csumo_free_array(pointer);
            }
            return valuestrlist;
        }

        /// <summary>
        /// Returns the names the core reports as dimensions of the given variable;
        /// FillVariableDictionary uses only the first one.
        /// </summary>
        private unsafe List<string> CSumo_Var_Get_Dimension_Variables(string name)
        {
            fixed (byte* c = this._encoding.GetBytes(name + "\0"))
            {
                IntPtr toFree = this.csumo_var_get_dimension_variables(_corehandle, new IntPtr(c), '|');
                return PtrToStrList(toFree, (byte)'|');
            }
        }

        /// <summary>
        /// Builds Variables from three native lists: the names, a type code per name and a position
        /// per name. The i-th name is paired with the i-th entry of both arrays, so the core must
        /// return all three in the same order and the arrays must be at least as long as the name
        /// list.
        /// </summary>
        private unsafe void FillVariableDictionary()
        {
            List<string> vars = CSumo_Get_Variables();

            Variables = new Dictionary<string, Variable>();

            int size = 0;
            // Both calls write the same size variable; the loop is bounded by the name list, not
            // by this size.
            int* typelist = this.csumo_get_variable_types(_corehandle, &size);
            int* positionlist = this.csumo_get_variable_positions(_corehandle, &size);

            Int32 i = 0;

            foreach (var item in vars)
            {
                Variable var = new Variable(this);

                var.FullName = item;
                var.intType = typelist[i];
                // Codes 0 to 4 are cast to CType_e and keep their native position; any other code
                // becomes Unknown with ArrayIndex -1, though intType still records the raw code.
                if (typelist[i] >= 0 && typelist[i] < 5)
                {
                    var.Type = (CType_e)typelist[i];
                    var.ArrayIndex = positionlist[i];
                    if (var.Type == CType_e.REALARRAY)
                    {
                        List<string> names = this.CSumo_Var_Get_Dimension_Variables(var.FullName);
                        // A REALARRAY with no dimension variables is treated as a plain REAL;
                        // otherwise the first dimension name is stored.
                        if (names.Count == 0)
                        {
                            var.Type = CType_e.REAL;
                        }
                        else
                        {
                            var.DimensionVariable = names[0];
                        }
                    }
                }
                else
                {
                    var.Type = CType_e.Unknown;
                    var.ArrayIndex = -1;
                }
                // The short name is the part after the last namespace delimiter. Example: with
                // "__", "my__submodel__myvariable" becomes "myvariable"; a name without the delimiter is kept whole.
                int cut = item.LastIndexOf(this.NameSpaceDelimiter);
                var.FormattedName = var.Name = cut < 0 ? item : item.Substring(cut + this.NameSpaceDelimiter.Length);
                // Remembers the variable's index in the core's name list, which is also its index
                // in the type and position arrays.
                var.NameIndex = i;

                // Indexed assignment means a repeated full name replaces the earlier entry instead
                // of throwing.
                Variables[item] = var;
                i++;
            }
            // Both arrays are released only after the loop, since every iteration reads from them.
            this.csumo_free_array(new IntPtr(typelist));
            this.csumo_free_array(new IntPtr(positionlist));
        }

        /// <summary>
        /// Loads a core library and binds its exports, returning false with LastError set if the
        /// DLL cannot be loaded or binding fails. On success it creates a fresh core handle, maps
        /// it to this instance and clears Variables, so InitModel must run before any variable
        /// lookup.
        /// </summary>
        public bool LoadCore(string path)
        {
            CoreLoaded = false;
            ModelLoaded = ModelLoadedStatus.NotLoaded;

            //if already loaded, free it first
            if (pDll != IntPtr.Zero)
            {
                // Stop sends "exit" and waits, but it does not free the old module; the new
                // LoadLibrary result simply replaces pDll.
                this.Stop();
            }
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Loading core: " + path);
            ModelFile = path;
            // SetErrorMode(0) restores the default Windows error mode before LoadLibrary is
            // called.
            AlriBex.Support.NativeMethods.SetErrorMode(0);
            pDll = AlriBex.Support.NativeMethods.LoadLibrary(ModelFile);

            if (pDll == IntPtr.Zero)
            {
                this.LastError = "Cannot load DLL";
                GSE.Logger.LogFatal("CORE_COMMUNICATION", this.LastError);
                return false;
            }
            // Only InvalidOperationException from the binding helper is turned into a false
            // return; any other exception propagates to the caller.
            try
            {
                csumo_create = (csumo_create_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_create", typeof(csumo_create_f));
                csumo_start_core_session = (csumo_start_core_session_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_start_core_session", typeof(csumo_start_core_session_f));

                csumo_command_send = (csumo_command_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_command_send", typeof(csumo_command_f));
                csumo_command_send_blocking = (csumo_command_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_command_send_blocking", typeof(csumo_command_f));

                csumo_get_variables = (csumo_get_variables_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_get_variables", typeof(csumo_get_variables_f));
                // The exported names here are "csumo_get_variables_types" and
                // "csumo_get_variables_positions", which differ from the field names, so a rename
                // must match the DLL exports and not the fields.
                csumo_get_variable_types = (csumo_get_variable_types_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_get_variables_types", typeof(csumo_get_variable_types_f));
                csumo_get_variable_positions = (csumo_get_variable_types_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_get_variables_positions", typeof(csumo_get_variable_types_f));

                csumo_datacomm_register = (csumo_datacomm_register_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_datacomm_callback_register", typeof(csumo_datacomm_register_f));
                csumo_message_callback_register = (csumo_datacomm_register_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_message_callback_register", typeof(csumo_datacomm_register_f));
                csumo_datacomm_simulation_finished_register = (csumo_datacomm_register_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_datacomm_simulation_finished_register", typeof(csumo_datacomm_register_f));

                csumo_var_get = (csumo_var_get_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get", typeof(csumo_var_get_f));
                csumo_var_get_dimension_variables = (csumo_var_get_dimension_variables_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_dimension_variables", typeof(csumo_var_get_dimension_variables_f));
                csumo_var_get_pvtarray_pos = (csumo_var_get_pvtarray_pos_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_pos", typeof(csumo_var_get_pvtarray_pos_f));

                csumo_destroy = (csumo_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_destroy", typeof(csumo_handled_f));

                csumo_var_get_time_double = (csumo_var_get_time_double_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_time_double", typeof(csumo_var_get_time_double_f));
                csumo_var_get_time_int = (csumo_long_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_time_int", typeof(csumo_long_handled_f));

                csumo_model_get_variable_info_unit = (csumo_model_get_variable_info_unit_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_model_get_variable_info_unit", typeof(csumo_model_get_variable_info_unit_f));

                csumo_wait_for_finished = (csumo_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_wait_for_finished", typeof(csumo_handled_f));

                csumo_set_initial_mode = (csumo_set_initial_mode_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_set_initial_mode", typeof(csumo_set_initial_mode_f));

                csumo_var_get_pvtarray_size = (csumo_var_get_pvtarray_size_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size", typeof(csumo_var_get_pvtarray_size_f));
                csumo_var_get_pvtarray_size_pos = (csumo_var_get_pvtarray_size_pos_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_pvtarray_size_pos", typeof(csumo_var_get_pvtarray_size_pos_f));

                csumo_messages_get_all = (csumo_messages_get_all_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_messages_get_all", typeof(csumo_messages_get_all_f));

                csumo_var_get_pvt_pos = (csumo_var_get_pvt_pos_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_pvt_pos", typeof(csumo_var_get_pvt_pos_f));
                csumo_var_get_int_pos = (csumo_var_get_int_pos_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_var_get_int_pos", typeof(csumo_var_get_int_pos_f));
                // Model

                csumo_model_load = (csumo_model_load_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_model_load", typeof(csumo_model_load_f));
                csumo_model_unload = (csumo_model_unload_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_model_unload", typeof(csumo_model_unload_f));
                csumo_force_quit = (csumo_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_force_quit", typeof(csumo_handled_f));
                csumo_kill = (csumo_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_kill", typeof(csumo_handled_f));
                csumo_model_intact = (csumo_model_intact_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_model_intact", typeof(csumo_model_intact_f));

                // GUI Helper Commands
                csumo_license_is_valid = (csumo_license_is_valid_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_is_valid", typeof(csumo_license_is_valid_f));
                csumo_license_is_valid_details = (csumo_license_info_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_is_valid_details", typeof(csumo_license_info_f));
                csumo_license_machine_identification_code = (csumo_license_info_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_machine_identification_code", typeof(csumo_license_info_f));

                csumo_license_get_licensetype = (csumo_license_info_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_get_licensetype", typeof(csumo_license_info_f));
                csumo_license_get_startdate = (csumo_license_info_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_get_startdate", typeof(csumo_license_info_f));
                csumo_license_get_enddate = (csumo_license_info_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_get_enddate", typeof(csumo_license_info_f));
                csumo_license_get_errorcode = (csumo_int_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_get_errorcode", typeof(csumo_int_handled_f));

                csumo_license_update_dongle = (csumo_license_update_dongle_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_update_dongle", typeof(csumo_license_update_dongle_f));
                csumo_license_is_active = (csumo_int_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_license_is_active", typeof(csumo_int_handled_f));

                csumo_free_array = (csumo_handled_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "csumo_free_array", typeof(csumo_handled_f));

                cguivalidation = (cguivalidation_f)AlriBex.Support.NativeMethods.GetFunction(pDll, "cguivalidation", typeof(cguivalidation_f));
            }
            catch (InvalidOperationException x)
            {
                FatalLoadingError(x.Message);
                return false;
            }

            // The map entry for the previous handle is dropped before a new handle replaces it, so
            // callbacks carrying the old handle are ignored.
            if (_corehandle != IntPtr.Zero)
            {
                _cores.Remove(_corehandle);
            }
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core loaded");
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Creating core handle ...");
            _corehandle = this.csumo_create();
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core handle created");
            _cores[_corehandle] = this;
            // The undo manager is pointed at this instance each time a core is loaded.
            UndoManager.Instance.Core = this;
            Variables = null;
            CoreLoaded = true;

            return true;
        }

        /// <summary>
        /// Clears both status flags and unloads the module; it neither destroys the core handle nor
        /// touches _cores, so those steps are left to CSumo_Destroy.
        /// </summary>
        public void FreeCore()
        {
            CoreLoaded = false;
            ModelLoaded = ModelLoadedStatus.NotLoaded;
            if (pDll != IntPtr.Zero)
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Freeing core from memory ...");
                AlriBex.Support.NativeMethods.FreeLibrary(pDll);
                pDll = IntPtr.Zero;
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core free'ed");
            }
        }

        /// <summary>
        /// Asks the core to exit and blocks until it finishes; any exception from either step is
        /// swallowed, so Stop never throws.
        /// </summary>
        public void Stop()
        {
            CoreLoaded = false;
            if (pDll != IntPtr.Zero)
            {
                try
                {
                    if (csumo_command_send != null)
                    {
                        CSumo_Command_Send("exit");
                        // Wait for stop
                        CSumo_WaitForFinished();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Clears CoreLoaded even when the force-quit export is not available, in which case it
        /// only logs.
        /// </summary>
        public void ForceQuit()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "ForceQuit SumoCore");
            CoreLoaded = false;
            if (pDll != IntPtr.Zero && this.csumo_force_quit != null)
            {
                this.csumo_force_quit(_corehandle);
            }
            else
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Core's force quit is called but not available");
            }
        }

        /// <summary>
        /// Loads a model into the already created core and brings it to ModelLoadedStatus.Loaded.
        /// The order of steps is fixed: load, register callbacks, start the session, wait for the
        /// summary message, check integrity, then build Variables. Each failure returns a distinct
        /// InitModelReturnVal, and an empty model path throws ArgumentException.
        /// </summary>
        public virtual InitModelReturnVal InitModel(string modeldll, bool separatethread)
        {
            if (String.IsNullOrEmpty(modeldll))
            {
                throw new ArgumentException("Model DLL argument is null or empty");
            }
            this.ModelLoaded = ModelLoadedStatus.NotLoaded;

            // Each static callback delegate is created only on the first call, so every later
            // InitModel, from any instance, registers the same delegates.
            if (_corecallback == null)
            {
                _corecallback = new CallBackFunctionC(SumoCore.CallBackFunction);
                GC.KeepAlive(_corecallback);
            }
            if (_coremessagecallback == null)
            {
                _coremessagecallback = new CallBackFunctionC(SumoCore.MessageCallBackFunction);
                GC.KeepAlive(_coremessagecallback);
            }
            if (_coresimfinishedcallback == null)
            {
                _coresimfinishedcallback = new CallBackFunctionC(SumoCore.SimFinishedCallBackFunction);
                GC.KeepAlive(_coresimfinishedcallback);
            }

            // A missing model file returns MODELNOTFOUND before the core is touched.
            if (!AlriBex.Support.SumoFileHandler.Exists(modeldll))
            {
                return InitModelReturnVal.MODELNOTFOUND;
            }

            // The flag is raised before the model is loaded, so any message processed from here on
            // is checked for the summary codes until one of them is seen.
            _pendingInit = true;
            if (CSumo_Model_Load(modeldll) != 0)
            {
                this.FatalLoadingError("Model could not be loaded." );
                return InitModelReturnVal.MODELLOADFAILED;
            }

            // Callbacks are registered after a successful load and before the session starts, so
            // the messages that end the wait below can reach ProcessMessages.
            this.CSumo_Datacomm_Register(SumoCore._corecallback);
            this.CSumo_Message_Register(SumoCore._coremessagecallback);
            this.CSumo_SimulationFinished_Register(SumoCore._coresimfinishedcallback);

            this.CSumo_Start_Core_Session(separatethread);
            // Wait for ProcessMessages to set pendinginit to false
            while (_pendingInit)
            {
                System.Threading.Thread.Sleep(10);
            }

            // Integrity is checked only after the wait, once the core has sent its summary.
            if (this.csumo_model_intact(_corehandle) == 0)
            {
                this.FatalLoadingError("Model not intact");
                return InitModelReturnVal.MODELCORRUPT;
            }

            // FillVariableDictionary always assigns a new dictionary before its loop, so the null
            // check below only fails if that assignment is never reached.
            this.FillVariableDictionary();
            if (this.Variables == null)
            {
                this.FatalLoadingError("Can't parse variables");
                return InitModelReturnVal.VARIABLEFAILURE;
            }

            this.ModelLoaded = ModelLoadedStatus.Loaded;
            return InitModelReturnVal.OK;
        }

        /// <summary>
        /// Marks the model as not loaded before unloading, so the sim-finished callback stops
        /// firing; it always returns 0, whatever the native unload reports.
        /// </summary>
        public virtual int UnloadModel()
        {
            this.ModelLoaded = ModelLoadedStatus.NotLoaded;


            if (_corehandle != IntPtr.Zero)
            {
                this.CSumo_Model_Unload();
            }

            return 0;
        }


        /// <summary>
        /// Fetches all pending core messages and, when there are any, raises CoreMessagesPreview
        /// first and CoreMessages second, so handlers that process messages see them before the log
        /// window does. Nothing is raised for empty text.
        /// </summary>
        public virtual void ProcessMessages()
        {
            string text = CSumo_Messages_Get_All();

            if (string.IsNullOrEmpty(text))
                return;

            // Parsing values is NOT ok during the blocking call 
            // to csumo_start_core_session (until the summary message is sent)
            if (_pendingInit)
            {
                // The wait in InitModel ends as soon as the message text contains either of these
                // two codes anywhere in it.
                bool isSummaryMsgSent = text.Contains("230075") || text.Contains("530049");
        
                if (isSummaryMsgSent)
                {
                    _pendingInit = false;
                }
            }

            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Messages:\n" + text);

            CoreMessagesPreview.Invoke(this, new Sumo.Support.EventArguments.StringEventArgs(text));

            CoreMessages.Invoke(this, new Sumo.Support.EventArguments.StringEventArgs(text));
        }

        /**
         * IUnitProvider
         */
        public string GetUnit(Variable variable)
        {
            // The unit is looked up by the variable's full name, not its short name.
            return CSumo_Model_Get_Variable_Info_Unit(variable.FullName);
        }

        public Variable GetVariable(String name)
        {
            // Variables is null after LoadCore until InitModel has filled it, so lookups in that
            // window give null instead of throwing.
            if (Variables == null)
                return null;

            return Variables.ContainsKey(name) ? Variables[name] : null;
        }
    }

}
