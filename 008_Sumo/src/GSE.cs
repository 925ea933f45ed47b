using System;
using System.IO;
using System.Linq;
using AlriBex.Support;
using ProcessCodeReader;
using SumoGUITools.Support;
using Sumo.Engine;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.Simulation;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Initialization;
using Sumo.Translation;

namespace Sumo
{
    /// <summary>
    /// The objects the whole program shares. The start sets settings, logger, licence, engine and
    /// arguments; the main form sets the panels, forms, working table, expander and system code.
    /// </summary>
    static class GSE
    {
        public static MixedSettingsMgr Settings { get; set; }
        public static SumoLogger Logger { get; set; }
        public static License License { get; set; }
        public static ProtoEngine Engine { get; set; }
        public static CommandLineArguments CommandLineArguments { get; set; } = new CommandLineArguments();

        private static ProcessCode _processCode;
        /// <summary>
        /// Made from the settings at first use unless the start has set one; it holds the system
        /// code of the active process-code folders.
        /// </summary>
        public static ProcessCode ProcessCode
        {
            get
            {
                if (_processCode == null)
                {
                    _processCode = new ProcessCode(Logger, false, Settings.CacheDirectory, Settings.InstallCacheDirectory);
                    _processCode.MergeCode(Settings.ProcessCodes.Where(p => p.Active).Select(p => Path.Combine(p.Path, "systemcode.xlsx")).Where(File.Exists).ToList());
                }
                return _processCode;
            }
            set { _processCode = value; }
        }

        public static BasicProject Project { get; private set; }
        public static void SetProject(BasicProject project) { Project = project; }

        public static WorkingTable WorkingTable { get; set; }
        public static UnitExpander UnitExpander { get; set; }
        public static SystemCode SystemCode { get; set; }
        public static string DefaultModel_SystemCode { get; set; }

        public static DrawingBoard PlantSetup { get; set; }
        public static ModelSetup ModelSetup { get; set; }
        public static PlantWideCode PlantWide { get; set; }
        public static InputConstantsSetup InputConstants { get; set; }
        public static InputDynamicSetup InputSetup { get; set; }
        public static Monitor OutputSetup { get; set; }
        public static Simulate Simulate { get; set; }

        public static MainForm MainForm { get; set; }
        public static NoteForm NoteForm { get; set; }
        public static NoteForm ScriptForm { get; set; }
        public static DPIHandler DPIHandler { get; set; }
        public static BasicDrawingBoard DrawingBoard { get; set; }

        public static bool ClosingProject { get; set; }
        public static int OutputTabIndex { get; set; } = -1;

        /// <summary>
        /// Throws when the start or the main form left one of the shared objects unset.
        /// </summary>
        public static void SanityCheck()
        {
            var set = new (string name, object value)[] {
                ("Settings", Settings), ("Logger", Logger), ("License", License), ("Engine", Engine),
                ("WorkingTable", WorkingTable), ("UnitExpander", UnitExpander), ("SystemCode", SystemCode),
                ("PlantSetup", PlantSetup), ("ModelSetup", ModelSetup), ("PlantWide", PlantWide),
                ("InputConstants", InputConstants), ("InputSetup", InputSetup), ("OutputSetup", OutputSetup),
                ("Simulate", Simulate), ("MainForm", MainForm), ("NoteForm", NoteForm), ("ScriptForm", ScriptForm),
                ("DPIHandler", DPIHandler), ("DrawingBoard", DrawingBoard) };
            foreach (var entry in set)
            {
                if (entry.value == null)
                    throw new InvalidOperationException("GSE." + entry.name + " is not set");
            }
        }

        /// <summary>
        /// The model library loads through the build folder, so it leads the search path.
        /// </summary>
        public static void ForceEnvironmentChanges()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.StartsWith(Settings.BuildPath + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", Settings.BuildPath + Path.PathSeparator + path);
        }

        /// <summary>
        /// The plant-wide workbook a new project starts with.
        /// </summary>
        public static string GetClassTemplateFilePath()
        {
            return Path.Combine(Settings.InstallPath, "Templates", "plantwide.xlsx");
        }

        /// <summary>
        /// The notes a new project starts with: an empty rich text document.
        /// </summary>
        public static string GetNoteTemplate()
        {
            return @"{\rtf1\ansi\deff0 }";
        }
    }
}
