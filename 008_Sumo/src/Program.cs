using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.Plugins;
using Sumo.Support.Initialization;
using Sumo.Translation;
using Versioning = Sumo.Support.DataManipulation.Constants.Versioning;

namespace Sumo
{
    /// <summary>
    /// The start: switches, settings, logger, licence state, plugins, core, engine, builder and
    /// main window, in this order. The rest (splash, system code, licence check) runs from the
    /// main window's events.
    /// </summary>
    static class Program
    {
        [STAThread]
        internal static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            LoadSettings(args);
            LoadPlugins();
            MainForm form = CreateMainForm();

            Application.ThreadException += (s, e) => Crash(form, e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash(form, (Exception)e.ExceptionObject);
            Run(form);
        }

        static void Crash(MainForm form, Exception ex)
        {
            GSE.Logger.LogException(ex);
            form.ForceSaveAndCrash(ex);
        }

        /// <summary>
        /// Shown runs the splash, the system code and the licence check inside the splash's modal
        /// loop; a refused licence closes the window there. A message loop started before that
        /// would not see the close, so the loop starts only for a window still open.
        /// </summary>
        internal static void Run(MainForm form)
        {
            form.Show();
            if (!form.IsDisposed)
                Application.Run(form);
        }

        /// <summary>
        /// Switches, settings (registry, or -noinstall LICENCE INI), logger, settings check, the
        /// temp and old log files cleaned, and the (empty) licence state.
        /// </summary>
        internal static void LoadSettings(string[] args)
        {
            // "New project" relaunches with a bare -new, which is no project to open.
            GSE.CommandLineArguments.ParseArguments(args.Where(a => a != "-new").ToArray());

            var arguments = GSE.CommandLineArguments;
            GSE.Settings = new MixedSettingsMgr();
            if (arguments.NoRegistry)
            {
                GSE.Settings.IniPathOverride = arguments.IniOverride;
                GSE.Settings.LoadFromCommonSense(Versioning.RegistryVersion);
                GSE.Settings.LicensePath = arguments.LicenseOverride;
            }
            else
                GSE.Settings.LoadFromRegistry(Versioning.RegistryVersion);

            string log = arguments.LogOverride;
            if (string.IsNullOrEmpty(log))
            {
                Directory.CreateDirectory(GSE.Settings.LogDirectory);
                log = Path.Combine(GSE.Settings.LogDirectory, "sumo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
            }
            GSE.Logger = new SumoLogger(log);
            GSE.Logger.PrintWelcome(Versioning.RegistryVersion, Versioning.VersionNumber);

            new BasicSettingsValidator().Validate(GSE.Settings);
            Support.Logging.TmpCleaner.Execute();
            GSE.License = new License();
        }

        /// <summary>
        /// Registers the plugins; each adds its INI defaults, then the INI is read again so the
        /// user's values win.
        /// </summary>
        internal static void LoadPlugins()
        {
            PluginList.LoadPlugins();
            foreach (var plugin in PluginList.Plugins)
                plugin.SetDefaultINI(GSE.Settings);
            GSE.Settings.ReloadINI();
        }

        /// <summary>
        /// The core of the install folder, the engine over it, the model builder and the main
        /// window, which goes on from its Shown event.
        /// </summary>
        internal static MainForm CreateMainForm()
        {
            var core = new SumoCore();
            core.LoadCore(Path.Combine(GSE.Settings.InstallPath, "sumocore.dll"));
            GSE.Engine = new ProtoEngine(GSE.Settings, core);
            var builder = new BackgroundModelBuilder(GSE.Settings, new TranslatorWrapper(), new SLCompilerExeWrapper(), GSE.Engine);
            return new MainForm(builder, GSE.Engine);
        }
    }
}
