/*
 * Holds the startup options and reads them from the command-line array in a single pass. Switches
 * that take values read the following arguments by moving the loop index forward, and any argument
 * that is not recognized becomes the project to open, the last one winning. Defaults set on the
 * properties remain when a switch is absent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Initialization
{
    class CommandLineArguments
    {
        public string OpenProject { get; set; }
        public bool StartOnConfigure { get; set; }
        public bool NoModelOptions { get; set; }
        public bool DebugMode { get; set; }
        public bool TriggerTest { get; set; }
        public string SingleTest { get; set; }

        public bool HitNRun { get; set; }
        public string OutputFile { get; set; } = "";
        public string NoChange { get; set; }

        public string LicenseOverride { get; set; }
        public string IniOverride { get; set; }
        public Rectangle MainRect { get; set; } = new Rectangle(0, 0, 0, 0);
        public System.Windows.Forms.FormWindowState MainWindowState { get; set; }

        public bool NoRegistry { get; set; }

        /// <summary>
        /// The -noinstall switch as given, so that a relaunch finds the same installation.
        /// </summary>
        public string NoInstallArguments => NoRegistry ? string.Format(" -noinstall \"{0}\" \"{1}\"", LicenseOverride, IniOverride) : "";

        public string DMQQueue { get; set; } = "";

        public bool TestHasSteady { get; set; }
        public bool SaveMSumo { get; set; }

        public bool IgnoreCustomAttachments { get; set; }

        public string ExtraImage { get; set; }
        public int ExtraImageSize { get; set; } = 1024;

        public string LogOverride { get; set; } = "";

        /// <summary>
        /// A switch given without enough following values makes args[i] run past the end of the
        /// array and throw.
        /// </summary>
        public void ParseArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (String.IsNullOrEmpty(a))
                    continue;

                if (a == "-nomodeloptions")
                    NoModelOptions = true;
                else if (a == "-debug")
                    DebugMode = true;
                else if (DebugMode && a == "-triggertest")
                {
                    TriggerTest = true;
                    SingleTest = null;
                }
                else if (DebugMode && a == "-singletest")
                {
                    TriggerTest = true;
                    i++;
                    SingleTest = args[i];
                }
                else if (a == "-testwsteady")
                {
                    TestHasSteady = true;
                }
                else if (DebugMode && a == "-savemsumo")
                {
                    SaveMSumo = true;
                }
                else if (a == "-compile")
                {
                    HitNRun = true;
                    i++;
                    OutputFile = args[i];
                    // Besides reading the output path, -compile also changes a global GUI setting.
                    SumoSettings.GUISettings.PullExamples = true;
                }
                else if (DebugMode && a == "-nochange")
                {
                    i++;
                    NoChange = args[i];
                }
                else if (a == "-noinstall")
                {
                    // Reads two values in order: the license override first, then the ini
                    // override.
                    NoRegistry = true;
                    i++;
                    LicenseOverride = args[i];
                    i++;
                    IniOverride = args[i];
                }
                else if (a == "-size")
                {
                    // Reads five integers: x, y, width, height and a window state, so -size 10 20
                    // 800 600 2 gives Rectangle(10,20,800,600) and FormWindowState.Maximized; text
                    // that is not a number throws from Convert.ToInt32.
                    MainRect = new Rectangle(System.Convert.ToInt32(args[i + 1]), System.Convert.ToInt32(args[i + 2]), System.Convert.ToInt32(args[i + 3]), System.Convert.ToInt32(args[i + 4]));
                    MainWindowState = (FormWindowState)System.Convert.ToInt32(args[i + 5]);
                    // Together with the loop's own increment, this steps past all five values.
                    i += 5;
                }
                else if (a == "-dmq")
                {
                    ++i;
                    DMQQueue = args[i];
                }
                else if (a == "-ignorecustomattachments")
                {
                    IgnoreCustomAttachments = true;
                }
                else if (a == "-extraimage")
                {
                    // Reads two values: the image argument first, then its size, which replaces
                    // the default of 1024.
                    i++;
                    ExtraImage = args[i];
                    i++;
                    ExtraImageSize = args[i].ToInt();
                }
                else if (a == "-log")
                {
                    i++;
                    LogOverride = args[i];
                }
                else
                    OpenProject = a;
            }
        }
    }
}
