/*
 * Gathers the application's paths and user settings in one object. One of two loaders must run
 * first. LoadFromRegistry reads the installation, build and licence paths from per-user or
 * machine-wide registry keys, and LoadFromCommonSense takes them from the application's own folder
 * and turns registry use off. Both then seed INI with built-in defaults, overlay the settings
 * files and rebuild ProcessCodes from the build path and the numbered ProcessCode keys. The
 * directory properties are recomputed on each access, so they follow later INI changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AlriBex.Support
{
    public class MixedSettingsMgr
    {
        /// <summary>
        /// The prefix under which the installation and build paths were found. It is the per-user
        /// key, or the machine-wide key when the per-user key has no installation path, and it is
        /// empty after LoadFromCommonSense.
        /// </summary>
        public string RegistryPrefix { get; private set; }
        /// <summary>
        /// Always the per-user prefix after LoadFromRegistry, even when the paths came from the
        /// machine-wide key. Empty after LoadFromCommonSense.
        /// </summary>
        public string RegistryPrefixHKCU { get; private set; }

        private string _installationPath;
        private string _buildPath;
        public string InstallPath { get { return _installationPath; } }
        public string BuildPath { get { return _buildPath; } }

        /// <summary>
        /// Read through GetString, so a missing key would be stored as empty and the derived
        /// directories below would become relative to the current directory.
        /// </summary>
        public string WorkingDirectory { get { return INI.GetString("WorkingDirectory", ""); } }
        public string LicensePath { get; set; }

        /// <summary>
        /// Remembers a newly applied licence file; with registry settings it is stored where
        /// LoadFromRegistry reads it back.
        /// </summary>
        public void SetLicensePath(string path)
        {
            LicensePath = path;
            // An empty prefix, as after LoadFromCommonSense or before any loader has run, keeps
            // the path in memory only.
            if (!string.IsNullOrEmpty(RegistryPrefixHKCU))
                Microsoft.Win32.Registry.SetValue(RegistryPrefixHKCU + "PATHS", "License", path);
        }
        public string LogDirectory { get { return Path.Combine(WorkingDirectory, "Logs"); } }
        public string TempDirectory { get { return Path.Combine(WorkingDirectory, ".tmp"); } }
        public string CacheDirectory { get { return Path.Combine(WorkingDirectory, ".cache"); } }
        public string InstallCacheDirectory { get { return Path.Combine(_installationPath, ".installed-cache"); } }

        private string _processCodePath;

        /// <summary>
        /// Starts true and LoadFromCommonSense leaves it true. LoadFromRegistry sets it false
        /// unless it has to fall back to the machine-wide key.
        /// </summary>
        public bool InstalledForAll = true;

        public void LoadFromRegistry(string regversion)
        {
            InstalledForAll = false;
            RegistryPrefixHKCU = RegistryPrefix = string.Format("HKEY_CURRENT_USER\\SOFTWARE\\Zenlania\\{0}\\", regversion);

            // Registry.GetValue returns null when the key is absent and the given default when
            // only the value name is absent, and IsNullOrEmpty covers both cases.
            _installationPath = (string)Microsoft.Win32.Registry.GetValue(RegistryPrefix + "PATHS", "INST", "");

            // A per-user installation wins. The machine-wide key is tried only when the per-user
            // key has no INST value, and the method throws when neither has one.
            if (string.IsNullOrEmpty(_installationPath))
            {
                InstalledForAll = true;
                RegistryPrefix = string.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zenlania\\{0}\\", regversion);
                _installationPath = (string)Microsoft.Win32.Registry.GetValue(RegistryPrefix + "PATHS", "INST", "");

                if (string.IsNullOrEmpty(_installationPath))
                    throw new Exception("Unable to load installation directory from registry.");
            }


            // Read from whichever prefix supplied the installation path, with no fallback to the
            // other key.
            _buildPath = (string)Microsoft.Win32.Registry.GetValue(RegistryPrefix + "Core", "buildPath", "");
            if (string.IsNullOrEmpty(_buildPath))
                throw new Exception("Unable to load build directory from registry.");

            // The per-user licence path takes precedence, so a path stored by SetLicensePath
            // overrides a machine-wide one. The chosen prefix is the fallback, and it is the same
            // key for a per-user installation.
            LicensePath = (string)Microsoft.Win32.Registry.GetValue(RegistryPrefixHKCU + "PATHS", "License", "");

            if (string.IsNullOrEmpty(LicensePath))
                LicensePath = (string)Microsoft.Win32.Registry.GetValue(RegistryPrefix + "PATHS", "License", "");

            // Settings are loaded only after the registry paths succeed, because RefreshINIValues
            // needs the build path.
            LoadINI(regversion);
        }

        public void LoadFromCommonSense(string regversion)
        {
            // The installation and build paths are the same directory, taken from
            // AppContext.BaseDirectory.
            _buildPath = _installationPath = Path.GetDirectoryName(AppContext.BaseDirectory);
            LoadINI(regversion);

            // Cleared after loading, so SetLicensePath writes nothing to the registry in this
            // mode.
            RegistryPrefixHKCU = RegistryPrefix = "";
        }

        private void LoadINI(string regversion)
        {
            // Defaults go in first, so each file read afterwards can only override them. Keys that
            // no file mentions keep their defaults.
            IniDefaults(regversion);
            if (string.IsNullOrEmpty(IniPathOverride))
            {
                // The machine-wide file is read before the per-user one, so a user's setting
                // overrides the machine's setting for the same key. Missing files are skipped. An
                // override path replaces both files instead of adding to them.
                INI.LoadINI(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Zenlania", regversion, "sumo.ini"));
                INI.LoadINI(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Zenlania", regversion, "sumo.ini"));
            }
            else
                INI.LoadINI(IniPathOverride);

            RefreshINIValues();
        }

        public void ReloadINI()
        {
            // Re-reads only the last file attempted, normally the per-user one or the override, on
            // top of the current values. Keys removed from that file keep their old values.
            INI.LoadINI(INI.LastLoadedFile);

            RefreshINIValues();
        }

        private void RefreshINIValues()
        {
            // The list is rebuilt from scratch, so ProcessCodeInfo objects from an earlier load
            // are no longer in it.
            ProcessCodes.Clear();

            _processCodePath = Path.Combine(_buildPath, "Process code");
            // The installed process code under the build path always comes first, with an empty
            // INI key and always active.
            ProcessCodes.Add(new ProcessCodeInfo("", _processCodePath, true,
                ProcessCodeSource.Install));

            int suffix = 1;
            string key = string.Format("ProcessCode{0}", suffix);
            // Numbered keys are read in sequence from ProcessCode1 until the first missing number.
            // If ProcessCode1, ProcessCode2 and ProcessCode4 are defined, ProcessCode4 is never
            // reached.
            while (INI.Values.ContainsKey(key))
            {
                // Each entry's active flag comes from the same key with '_Active' appended, such
                // as ProcessCode2_Active, and is true when that key is absent.
                var value = INI.GetString(key, "");

                // A folder containing the "addon" manifest is an installed add-on, any other custom code.
                ProcessCodes.Add(new ProcessCodeInfo(key, value,
                                    INI.GetBoolean(key + "_Active", true),
                                    SumoFileHandler.Exists(Path.Combine(value, "addon")) ? ProcessCodeSource.AddOn : ProcessCodeSource.Custom));

                suffix++;
                key = string.Format("ProcessCode{0}", suffix);
            }
        }

        /// <summary>
        /// Shared by every loader. Its contents build up across loads, because INIManager never
        /// clears its dictionaries.
        /// </summary>
        public INIManager INI { get; private set; } = new INIManager();

        public string CreateNewTempDirectory()
        {
            bool again = false;
            string result = "";
            // Loops until it finds a random name that does not yet exist under TempDirectory.
            // CreateDirectory also creates TempDirectory itself if needed.
            while (!again)
            {
                result = Path.Combine(TempDirectory, Path.GetRandomFileName());
                again = !Directory.Exists(result);
            }

            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// The capacity of 3 matches the installed entry plus the two default ProcessCode keys.
        /// </summary>
        public List<ProcessCodeInfo> ProcessCodes { get; private set; } = new List<ProcessCodeInfo>(3);

        /// <summary>
        /// When setting this to anything, you also need to reload the INI file - ReloadINI()
        /// </summary>
        public string IniPathOverride { get; set; } = "";

        public void IniDefaults(string regversion)
        {
            // The per-user local application data folder for this regversion. The autosave,
            // plugin, process-code and working-directory defaults below sit under it.
            string local = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Zenlania", regversion);

            // Each call overwrites the current value, so IniDefaults has to run before any file is
            // read, as LoadINI does.
            INI.AddCommentedValue("Default_Model", "", "Model selected by default (default: empty, to use systemcode)");
            INI.AddCommentedValue("Default_Language", "Automatic", "Startup language");
            INI.AddCommentedValue("Default_ShowUnitNames", "true", "Indicates if the name of process units shown by default or not");
            INI.AddCommentedValue("Default_ShowPipeNames", "false", "Indicates if the name of pipes shown by default or not");
            INI.AddCommentedValue("Default_ShowConnectorCircles", "false", "Indicates if the sensitive circle for process unit connectors are shown by default or not");
            INI.AddCommentedValue("Default_VSplitter", "0.5", "Vertical layout design for the panels (default: 0.5)");
            INI.AddCommentedValue("Default_HSplitter", "0.2", "Horizontal layout design for the panels (default: 0.2)");
            INI.AddCommentedValue("Default_PipeDragPointRadius", "0.8", "Size of the draggable point on pipes (default 0.8)");
            INI.AddCommentedValue("Default_UnitSystem", "SI", "Default unit system");
            INI.AddCommentedValue("Default_Advanced_ShowCoreNames", "false", "false");
            INI.AddCommentedValue("OpenProjectInNewWindow", "true", "New projects open in a new window, or keep the old one");
            INI.AddCommentedValue("ChartRefreshTimeMs", "200", "Minimum delay between chart refreshes during simulation in ms.");
            INI.AddCommentedValue("LogTrace", "true", "Log Trace-Level information (requires Debug build)");
            INI.AddCommentedValue("LogDebug", "true", "Log Debug-Level information");
            INI.AddCommentedValue("LogInfo", "true", "Log Info-Level information");
            INI.AddCommentedValue("LogError", "true", "Log Error-Level information");
            INI.AddCommentedValue("LogFatal", "true", "Log Fatal-Level information");
            INI.AddCommentedValue("ZoomStyle", "Mouse", "Determinates what kind of zoom is used by default. Possible values: TopLeft, Mouse");
            INI.AddCommentedValue("ScaleText", "True", "If true, the texts on the drawingboard scales with zooming. Otherwise the texts always remain the same size");
            INI.AddCommentedValue("SnapDistance", "10", "The distance where moving units are snapped to each other");
            INI.AddCommentedValue("DrawingBoardMoveSpeed", "30", "How fast the drawing board should move, when the cursor is out of bounds");
            INI.AddCommentedValue("DrawingBoardMoveMargin", "20", "How big should be the margin where the drawingboard starts to move");
            INI.AddCommentedValue("VariableIdentifier", "Name", "Should be either 'Name' or 'Symbol'");
            // Because of these two defaults, RefreshINIValues always finds ProcessCode1 and
            // ProcessCode2. A file can change their folders but cannot remove the keys.
            INI.AddCommentedValue("ProcessCode1", Path.Combine(local, "Custom Process Code"), "The directory of the custom process code");
            INI.AddCommentedValue("ProcessCode2", Path.Combine(local, "My Process Code"), "The directory of the custom process code");
            INI.AddCommentedValue("Report_ChartWidth", "1500", "Width of exported charts");
            INI.AddCommentedValue("Report_ChartHeight", "1000", "Height of exported charts");
            INI.AddCommentedValue("Report_HeavyLoadLimit", "10e6", "This is a limit for memory encumbrance on report. Modify it on your own risk, you might crash with a system out of memory exception.");
            INI.AddCommentedValue("AutoSave_Interval", "300000", "Time between auto-saves in ms");
            INI.AddCommentedValue("AutoSave_Count", "3", "The number of autosaved projects");
            INI.AddCommentedValue("AutoSave_Type", "email", "The save type of autosaved projects. Possible values: normal/email/debug");
            INI.AddCommentedValue("AutoSave_On", "true", "True, to enable autosave, false to disable");
            INI.AddCommentedValue("AutoSave_Directory", Path.Combine(local, "AutoSave"), "The directory for autosaves");
            INI.AddCommentedValue("RecentProjects_Max", "20", "The number of projects we remember as last saved");
            INI.AddCommentedValue("RecentProjects_Data", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", regversion, "recentprojects.txt"), "The file of recent projects");
            INI.AddCommentedValue("ValueFormatter_ExponentialLowLimit", "1E-04", "Values smaller than this will be shown in normal format");
            INI.AddCommentedValue("ValueFormatter_ExponentialHighLimit", "1E+06", "Values bigger than this will be shown in normal format");
            INI.AddCommentedValue("MainTabControl_ScrollingSpeed", "700", "measured in 0.1%/second");
            INI.AddCommentedValue("TranslationOptions", "csa", "'s' - sorted, 'a' - aliased, 'c' - block counters, 'l' - block loggers, '-' - don't compile");
            INI.AddCommentedValue("SLCompiler_LineSplit", "2000", "Length of source files created by the SLCompiler");
            INI.AddCommentedValue("SLCompiler_CompilerFlags", "-O0", "Flags sent down to the compiler");
            INI.AddCommentedValue("Plugin_Directory", Path.Combine(local, "Plugins"), "The directory of plugins");
            INI.AddCommentedValue("Configure_Visible", "true", "Indicates the visibility of the Configure tab");
            INI.AddCommentedValue("ModelSetup_Visible", "true", "Indicates the visibility of the Model Setup tab");
            INI.AddCommentedValue("Plantwide_Visible", "true", "Indicates the visibility of the Plantwide Setup tab");
            INI.AddCommentedValue("InputSetup_Visible", "true", "Indicates the visibility of the Input Setup tab");
            INI.AddCommentedValue("OutputSetup_Visible", "true", "Indicates the visibility of the Output Setup tab");
            INI.AddCommentedValue("ModelDll_MaxSize", "600000000", "Maximum size of model dlls that can be loaded in bytes");
            INI.AddCommentedValue("CustomDLL_Folder", "", "The directory of custom dlls");
            // Path.Combine with a single argument returns it unchanged, so the working directory
            // defaults to the local folder itself, which then holds Logs, .tmp and .cache.
            INI.AddCommentedValue("WorkingDirectory", Path.Combine(local), "Directory for logs and temporary files");
            INI.AddCommentedValue("Sankey_MaxPipeWidth", "20", "Maximum width of pipes in Sankey charts");
            INI.AddCommentedValue("Configure_ShowManualOptions", "False", "Show/Hide the Manual tab on the bottom left panel of Configure.");
            INI.AddCommentedValue("PipeColor_DefaultColor", "FF4682B4", "Colour of pipes with no value of the pipe colour variable (AARRGGBB)");
            INI.AddCommentedValue("PipeColor_MinColor", "FF87CEFA", "Pipe colour at and below PipeColor_MinValue (AARRGGBB)");
            INI.AddCommentedValue("PipeColor_MaxColor", "FF8B4513", "Pipe colour at and above PipeColor_MaxValue (AARRGGBB)");
            INI.AddCommentedValue("PipeColor_MinValue", "1", "Value of the pipe colour variable that gets PipeColor_MinColor");
            INI.AddCommentedValue("PipeColor_MaxValue", "10000", "Value of the pipe colour variable that gets PipeColor_MaxColor");
            INI.AddCommentedValue("PipeColor_Scale", "Lin", "Scale of the pipe colour ramp: Lin or Log");
            INI.AddCommentedValue("PipeColor_Variable", "XTSS", "Pipe variable whose value colours the pipes");

        }

        public string GetDefaultLanguage()
        {
            var result = INI.GetString("Default_Language", "");
            
            // Only the exact value 'Automatic' triggers detection. Any other value, including an
            // empty one, is returned as the language name.
            if (result == "Automatic")
            {
                string CurrentLanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                foreach (var lang in Language.GetLanguages())
                {
                    // The current culture's two-letter code, such as 'de', is compared with each
                    // language's CULTUREINFO entry. The first match is returned, and 'English' is
                    // returned when nothing matches.
                    if (Language.EntryInLanguage(lang, "CULTUREINFO", new string[0]) == CurrentLanguage)
                        return lang;
                }

                return "English";
            }

            return result;
        }

        public string GetDefaultModel()
        {
            return INI.GetString("Default_Model", "");
        }

        public string GetBuildFolderPath()
        {
            // The same value as BuildPath, and null before either loader has run.
            return _buildPath;
        }
    }
}
