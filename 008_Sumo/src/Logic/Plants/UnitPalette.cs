/*
 * Builds one shared catalog of process units and unit groups from the unit definition files found
 * under the active process-code directories. LoadPalette scans each directory's four category
 * folders. It registers proxy units, which only record their file path, and groups them into
 * multi-process units. Port images and pipe styles found in "ports" folders go into global caches.
 * After the scan, each proxy is parsed through EnsureLoad, LoadUnit and LoadUnitCore, which turn
 * the file's "Unit" rows into connectors, attributes, images, tools and model lists. Groups whose
 * setup fails are then dropped, and progress is reported as a fraction of units plus groups.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Logic.Projects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;
using static Sumo.GSE;

using Conv = Sumo.Support.Conversion.DConv;
using SumoGUITools.Support;
using SumoOpc;

using ProcessCodeReader;
using Sumo.Support.Logging;
using AlriBex.Support;
using Support = AlriBex.Support;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Only one palette exists: the constructor is private and every caller gets the static
    /// _instance through Instance().
    /// </summary>
    internal class UnitPalette
    {
        public const string ExternalPortsCategory = "EXTERNALPORTS";
        public const string ControllersCategory = "Controllers";
        public const string CalculationsCategory = "Statistics";

        /// <summary>
        /// Units keyed case-insensitively by component name, which is the file name without its
        /// extension. A second file with the same name is accepted only if its MD5 matches the
        /// first.
        /// </summary>
        private CaselessDictionary<ProcUnit> _units = new CaselessDictionary<ProcUnit>();
        /// <summary>
        /// Groups keyed by group folder name, or by a leading space plus the unit name for
        /// standalone units. LoadPalette replaces this dictionary with the groups whose setup
        /// succeeded.
        /// </summary>
        private CaselessDictionary<MultiProcessUnit> _multipus = new CaselessDictionary<MultiProcessUnit>();
        private CaselessDictionary<Image> _loadedImages = new CaselessDictionary<Image>();
        /// <summary>
        /// Each image-condition pattern maps to a factory that builds the logic object from the
        /// regex match. ParseImageCondition tries them in the dictionary's enumeration order and
        /// uses the first match.
        /// </summary>
        private Dictionary<Regex, Func<Match, ILogicMethod>> _conditionTypes = new Dictionary<Regex, Func<Match, ILogicMethod>>();
        /// <summary>
        /// Private constructor, so the table below is filled once, for the single instance.
        /// </summary>
        private UnitPalette()
        {
            // This could be static, but currently it isn't
            _conditionTypes[Constants.ImageConditions.Simulating] = m => new PUImageEntryConditionLoadedState(true);
            _conditionTypes[Constants.ImageConditions.Modelling] = m => new PUImageEntryConditionLoadedState(false);
            // Capture group 1 holds the argument text. The parameter and variable checks below
            // read the same group.
            _conditionTypes[Constants.ImageConditions.RunningInMode] = m => new PUImageEntryConditionRunningMode(m.Groups[1].Value);
            _conditionTypes[Constants.ImageConditions.ParameterCheck] = m => new PUImageEntryConditionParameterCheck(m.Groups[1].Value);
            _conditionTypes[Constants.ImageConditions.VariableCheck] = m => new PUImageEntryConditionVariableCheck(m.Groups[1].Value);
            // The value-check pattern yields three groups: left operand, operator text and right
            // operand. The operands are trimmed, and the operator is converted through
            // BinaryOperatorExpander.
            _conditionTypes[Constants.ImageConditions.ValueCheck] = m => new PUImageEntryCondition(m.Groups[1].Value.Trim(), BinaryOperatorExpander.FromString(m.Groups[2].Value), m.Groups[3].Value.Trim());
        }

        /// <summary>
        /// Created eagerly, so the condition table is ready before any unit file is parsed.
        /// </summary>
        private static UnitPalette _instance = new UnitPalette();
        /// <summary>
        /// Returns the live dictionary. LoadPalette clears it and refills it on each call.
        /// </summary>
        public CaselessDictionary<ProcUnit> Units
        {
            get { return _units; }
        }

        /// <summary>
        /// Returns whichever dictionary is current. LoadPalette swaps in a new one at the end, so a
        /// reference taken before that still holds the unfiltered set.
        /// </summary>
        public CaselessDictionary<MultiProcessUnit> MultiPUs
        {
            get { return _multipus; }
        }

        /// <summary>
        /// Returns the group registered under compname and creates it on the first request. Paths
        /// are walked from last to first, so a later active entry takes precedence, and the first
        /// active path that yields a group wins. If no path works, the method returns null and
        /// registers nothing.
        /// </summary>
        private MultiProcessUnit CreateMultiPU(List<ProcessCodeInfo> paths, string mainDir, string category, string compname, ProcUnitType put)
        {
            MultiProcessUnit res = null;
            if (!MultiPUs.ContainsKey(compname))
            {
                for (int i = paths.Count - 1; i >=0 ; i--)
                {
                    if (paths[i].Active)
                    {
                        string dirPath = Path.Combine(paths[i].Path, mainDir);
                        string pathLower = paths[i].Path.ToLowerInvariant();
                        res = new MultiProcessUnit();
                        res.ProcUnitType = put;

                        // When the path is itself a unit file, the group is registered without
                        // reading any group definition. LoadProxyUnit passes such paths for
                        // standalone units. Directory is then the file path joined with mainDir.
                        if (pathLower.EndsWith(".xlsx") || pathLower.EndsWith(".epc"))
                        {
                            res.CompName = compname;
                            res.Directory = dirPath;
                            MultiPUs[compname] = res;
                            return res;
                        }
                                              

                        // Otherwise the group definition is loaded from this path. If that fails,
                        // the loop moves on to the next earlier active path.
                        if (res.LoadMultiProcessUnit(paths[i], dirPath, category, compname))
                        {
                            MultiPUs[compname] = res;
                            return res;
                        }
                    }
                }
                return null;
            }
            else
            {
                // An existing group is reused, not recreated. If the caller's category differs
                // from the one the group was first made with, a warning names both categories, and
                // the first one stays.
                if ( category != MultiPUs[compname].Category)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate ("@ERROR_DRAWINGBOARD_UNITPALETTE_MULTIPUMERGED", compname, MultiPUs[compname].Category, category),
                        LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_MULTIPUMERGED_SUGGESTION"), BasicErrorTypes.Warning));
                }
                return MultiPUs[compname];
            }
        }
        /// <summary>
        /// Turns an Appearance rule into a logic tree. Empty or whitespace text gives LogicTrue.
        /// Otherwise every "&amp;"-separated part must match a registered pattern, and the parts
        /// are combined with AND, so "A &amp; B" becomes a LogicAnd with two arguments. An
        /// unmatched part throws, which LoadUnitCore's general catch turns into a failed load.
        /// </summary>
        private ILogicMethod ParseImageCondition(string rule)
        {
            if (string.IsNullOrWhiteSpace(rule))
                return new LogicTrue();

            LogicAnd res = new LogicAnd();
            foreach (string txtPart in rule.Split("&".ToCharArray()))
            {
                string txt = txtPart.Trim();
                bool okForRes = false;

                foreach (var kvp in _conditionTypes)
                {
                    Match m = kvp.Key.Match(txt);
                    if (m != null && m.Success)
                    {
                        res.Arguments.Add(kvp.Value(m));
                        okForRes = true;
                        break;
                    }
                }
                if (!okForRes)
                {
                    throw new Exception("Unknown condition: " + txt);
                }
            }
            return res;
        }
        public static UnitPalette Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Rebuilds the palette from the given directories. Units is cleared first, but groups are
        /// not, so groups from an earlier call are found again by CreateMultiPU. progress is called
        /// once per unit and once per group, with values rising to 1.0.
        /// </summary>
        public void LoadPalette(List<ProcessCodeInfo> directories, Action<double> progress)
        {
            // Top-level folder names paired with the unit type given to units found beneath them.
            // The folder name is also passed on as mainDir.
            var types = new[]
            {
                new KeyValuePair<string, ProcUnitType>("Process units", ProcUnitType.Regular),
                new KeyValuePair<string, ProcUnitType>("Hidden units", ProcUnitType.Hidden),
                new KeyValuePair<string, ProcUnitType>("Energy units", ProcUnitType.Energy),
                new KeyValuePair<string, ProcUnitType>("Plantwide units", ProcUnitType.Plantwide)
            };

            Units.Clear();
            // Entries are scanned in list order. When two active entries define a unit with the
            // same name, the later one goes through the duplicate check in LoadProxyUnit.
            foreach (ProcessCodeInfo pci in directories)
            {
                if (pci.Active)
                {
                    string dir = pci.Path;
                    foreach (var kvp in types)
                    {
                        string pud = Path.Combine(dir, kvp.Key);
                        if (Directory.Exists(pud))
                        {
                            try
                            {
                                DirectoryInfo di = new DirectoryInfo(pud);
                                // Files directly in a category folder are standalone units with an
                                // empty category and no group.
                                foreach (FileInfo fi in di.GetFiles("*.xlsx"))
                                {
                                    if (!SumoFileHandler.IgnoreFile(fi))
                                    {
                                        LoadProxyUnit(fi.FullName, kvp.Key, "", null, kvp.Value, pci);
                                    }
                                }

                                // Length used to cut relative category names. With di at
                                // "C:\pc\Process units" and fdi at "C:\pc\Process units\Mixing",
                                // Substring(baselen + 1) gives "Mixing".
                                int baselen = di.FullName.Length;
                                MultiProcessUnit group;
                                // Layout: first-level folders are categories. Their subfolders are
                                // groups, or a "ports" folder, and loose files in a category
                                // folder are ungrouped units of that category.
                                foreach (DirectoryInfo fdi in di.GetDirectories())
                                {
                                    foreach (DirectoryInfo sdi in fdi.GetDirectories())
                                    {
                                        // The folder-name test ignores case, but the extension
                                        // tests below are case-sensitive, so a ".PNG" file is not
                                        // registered.
                                        if (sdi.Name.ToLowerInvariant() == "ports")
                                        {
                                            foreach (FileInfo fi in sdi.GetFiles())
                                            {
                                                if (fi.Extension == ".emf" || fi.Extension == ".png")
                                                {
                                                    // Keyed by file name without extension, so a later
                                                    // directory overwrites an earlier image with the
                                                    // same name.
                                                    ImageCache.PortImages[Path.GetFileNameWithoutExtension(fi.Name)] = new ImageWithSource(pci, fi.FullName);
                                                }
                                                else if (fi.Extension == ".ini")
                                                {
                                                    string key = Path.GetFileNameWithoutExtension(fi.Name);
                                                    // Styles are registered during this scan, before any
                                                    // unit is parsed. LoadUnitCore later rejects any
                                                    // port phase other than "L" that has no style under
                                                    // that key.
                                                    FilePipeStyle.RegisteredStyles[key] = new FilePipeStyle(pci, key, fi.FullName);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // The whole directory list is passed, not just pci, so
                                            // the group may be resolved from another active entry
                                            // that defines it.
                                            group = CreateMultiPU(directories, kvp.Key, fdi.Name, sdi.Name, kvp.Value);
                                            if (group != null)
                                            {
                                                foreach (FileInfo fi in sdi.GetFiles())
                                                {
                                                    if (fi.Extension == ".xlsx" || fi.Extension == ".xlsm" || fi.Extension == ".epc")
                                                    {
                                                        // Lowercased so the skip test is case-insensitive.
                                                        // For group folder "Pump", the files "MultiPU.xlsx"
                                                        // and "Pump Group Info.xlsm" are not loaded as
                                                        // units.
                                                        string pt = Path.GetFileNameWithoutExtension(fi.Name).ToLowerInvariant();

                                                        if ((pt != "multipu") && (pt != sdi.Name.ToLowerInvariant() + " group info")) //don't load group info and multipu xml - these are handled differently
                                                        {
                                                            if (!SumoFileHandler.IgnoreFile(fi))
                                                            {
                                                                // Grouped units receive the relative category and
                                                                // the group as parent, and SetCommon then applies
                                                                // the group-wide settings to them.
                                                                LoadProxyUnit(fi.FullName, kvp.Key, fdi.FullName.Substring(baselen + 1), group, kvp.Value, pci);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Deeper folders are scanned for child units even when
                                            // the group could not be created.
                                            LoadChildUnits_Rec(sdi, pci, kvp);
                                        }
                                    }

                                    // Loose files in a category folder become units of that
                                    // category, each in its own standalone group.
                                    foreach (FileInfo fi in fdi.GetFiles())
                                    {
                                        if (!SumoFileHandler.IgnoreFile(fi))
                                        {
                                            if (fi.Extension == ".xlsx" || fi.Extension == ".epc")
                                            {
                                                LoadProxyUnit(fi.FullName, kvp.Key, fdi.FullName.Substring(baselen + 1), null, kvp.Value, pci);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                GSE.Logger.LogException(ex);
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION", ex.Message), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                            }
                        }
                    }
                }
            }

            // Every unit and every group adds one step, so the last call reports 1.0. With no
            // units and no groups, progress is never called.
            int sum = Units.Count + MultiPUs.Count;
            double cnt = 0;
            foreach (ProcUnit pu in Units.Values)
            {
                // The result is ignored here: a unit that fails stays in Units with its proxy
                // marker set to "_FAILED_".
                EnsureLoad(pu);
                cnt += 1.0;
                progress(cnt / sum);
            }
            // Only groups whose SetupMultiPU returns true go into the new dictionary.
            CaselessDictionary<MultiProcessUnit> newDic = new CaselessDictionary<MultiProcessUnit>();
            foreach (var kvp in MultiPUs)
            {
                if (kvp.Value.SetupMultiPU())
                {
                    newDic[kvp.Key] = kvp.Value;
                }
                cnt += 1.0;
                progress(cnt / sum);
            }
            _multipus = newDic;
        }

        /// <summary>
        /// Depth-first: deeper folders are handled before the files of the current subfolder, and
        /// files directly in mdir are not loaded here. Every unit found gets type Child, an empty
        /// category and no parent, so LoadProxyUnit still gives each one a standalone group.
        /// </summary>
        public void LoadChildUnits_Rec(DirectoryInfo mdir, ProcessCodeInfo pc, KeyValuePair<string, ProcUnitType> dt)
        {
            foreach (DirectoryInfo cdir in mdir.GetDirectories())
            {
                LoadChildUnits_Rec(cdir, pc, dt);
                foreach (FileInfo fi in cdir.GetFiles())
                {
                    if (!SumoFileHandler.IgnoreFile(fi))
                    {
                        if (fi.Extension == ".xlsx" || fi.Extension == ".epc")
                        {
                            LoadProxyUnit(fi.FullName, dt.Key, "", null, ProcUnitType.Child, pc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the default prototype of the group named "pipe" plus the phase, matched
        /// case-insensitively; for phase "L" that is "pipeL". Unknown phases fall back to the
        /// "pipefake" group.
        /// </summary>
        public ProcUnit GetPipeUnit(string phase)
        {
            string pumulti = "pipe" + phase;
            if (_multipus.ContainsKey(pumulti))
            {
                return _multipus[pumulti].DefaultPrototype;
            }
            return _multipus["pipefake"].DefaultPrototype;
        }

        public bool IsPipeUnit(ProcUnit pu)
        {
            // A pipe unit is a hidden-type unit whose group name starts with "pipe" in any case.
            // pu.Shared.MultiPU must be set.
            return (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Hidden) && (pu.Shared.MultiPU.CompName.ToLowerInvariant().StartsWith("pipe"));
        }

        /// <summary>
        /// ProxyForFile holds the load state. Null or empty means the unit is already parsed,
        /// "_FAILED_" means an earlier parse failed and is not retried, and any other value is the
        /// file still to be parsed.
        /// </summary>
        public bool EnsureLoad(ProcUnit pu)
        {
            if (string.IsNullOrEmpty(pu.Shared.ProxyForFile))
            {
                return true;
            }
            if (pu.Shared.ProxyForFile == "_FAILED_")
            {
                return false;
            }
            return LoadUnit(pu, pu.Shared.ProxyForFile, pu.Shared.Category);
        }

        /// <summary>
        /// Registers a unit that only knows its file. Its definition is parsed later through
        /// EnsureLoad. Returns null when a different file with the same name is already registered.
        /// </summary>
        public ProcUnit LoadProxyUnit(string path, string mainDir, string category, MultiProcessUnit parent, ProcUnitType put, ProcessCodeInfo pci)
        {

            ProcUnit unit = new ProcUnit(new SharedPUData(pci));
            unit.Shared.ProxyForFile = path;
            unit.Shared.Category = category;

            // The component name is the last path segment up to its final dot: ".../Pumps/Pump
            // A.v2.xlsx" gives "Pump A.v2". Both separator styles are handled.
            string[] ptl = path.Replace("\\", "/").Split(new char[] { '/' });
            int dotpos = ptl[ptl.Length - 1].LastIndexOf('.');
            unit.Shared.CompName = ptl[ptl.Length - 1].Substring(0, dotpos);
            unit.Shared.ExcelFile = path;

            // Without a parent, the unit gets its own group whose only path is the unit file
            // itself. CreateMultiPU therefore takes its file branch and registers the group
            // without reading a group definition.
            if (parent == null)
            {
                List<ProcessCodeInfo> cpth = new List<ProcessCodeInfo>();
                cpth.Add(new ProcessCodeInfo("", unit.Shared.ExcelFile, true, 0));
                MultiProcessUnit gr = CreateMultiPU(cpth, mainDir, category, " " + unit.Shared.CompName, put); //space in compname to prevent already existing warning
                // If a group under the same spaced key already existed, CreateMultiPU returns it.
                // This unit then becomes its prototype and default, and is appended to its unit
                // list.
                if (gr != null)
                {
                    gr.Category = category;
                    gr.DefaultPrototype = unit;
                    gr.DefaultUnit = unit.Shared.CompName;
                    unit.Shared.MultiPU = gr;
                    gr.ProcessUnits.Add(unit);
                }
            }

            // A name seen before: files with equal MD5 let this unit replace the earlier entry
            // silently. Otherwise the first unit is kept, this one is reported and rejected, and
            // the group made above stays registered.
            if (_units.ContainsKey(unit.Shared.CompName))
            {
                if (DConv.MD5ofFile(_units[unit.Shared.CompName].Shared.ExcelFile) == DConv.MD5ofFile(unit.Shared.ExcelFile))
                {
                    _units.Remove(unit.Shared.CompName);
                }
                else
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNITDUPLICATE",
                        unit.Shared.CompName,
                        _units[unit.Shared.CompName].Shared.ExcelFile,
                        unit.Shared.ExcelFile),
                        LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNITDUPLICATE_SUGGESTION"), BasicErrorTypes.Error));
                    return null;
                }
            }
            _units.Add(unit.Shared.CompName, unit);

            if (parent != null)
            {
                parent.SetCommon(unit); //so it can update everything generic - size, ports, things it knows better than an individual unit
            }
            return unit;
        }

        /// <summary>
        /// Parses a unit file into pu. It reads every "Unit" row and dispatches on $type, then
        /// resolves connector positions, checks attribute-group defaults and the locations of
        /// display and popup tables, and collects structure components. A rule violation broadcasts
        /// a message and returns false at once, leaving pu partly filled. Exceptions are caught and
        /// also yield false.
        /// </summary>
        private bool LoadUnitCore(ProcUnit pu, string path, string category)
        {
            string[] ptl = path.Replace("\\", "/").Split(new char[] { '/' });

            int dotpos = ptl[ptl.Length - 1].LastIndexOf('.');
            pu.Shared.CompName = ptl[ptl.Length - 1].Substring(0, dotpos);

            string folder = Path.GetDirectoryName(path);

            pu.Shared.Category = category;

            pu.Shared.ExcelFile = path;
            try
            {
                // The file hash is stored before parsing, so it is set even when the load later
                // fails.
                pu.Shared.MD5Check = DConv.MD5ofFile(path);
                SourceCode sc = GSE.ProcessCode.GetSourceCode(path);

                var tags = sc.GetTaggedCode("Unit");

                // A file with no "Unit" rows is not treated as a unit and fails without a message.
                if (tags.Count == 0)
                {
                    return false;
                }

                foreach (SumoCode sml in tags)
                {
                    string catKey = sml.GetProperty("$type");
                    switch (catKey)
                    {
                        case "Port":
                            {

                                string dir = sml.GetProperty("Direction");
                                // Direction must be exactly "in" or "out", matched
                                // case-sensitively. Anything else fails the load.
                                ConIO cio = ConIO.Inp;
                                switch (dir)
                                {
                                    case "in":
                                        cio = ConIO.Inp;
                                        break;
                                    case "out":
                                        cio = ConIO.Outp;
                                        break;
                                    default:
                                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_DIRECTION", pu.Shared.CompName, dir), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_DIRECTION_SUGGESTION"), BasicErrorTypes.Error));
                                        return false;
                                }

                                // "L" is always accepted. Any other phase needs a pipe style
                                // registered from a ports folder during LoadPalette.
                                string ph = Conv.ToSafeString(sml.GetProperty("Phase"), "");
                                if (ph != "L" && !FilePipeStyle.RegisteredStyles.ContainsKey(ph))
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_PHASE", pu.Shared.CompName, ph), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_PHASE_SUGGESTION"), BasicErrorTypes.Error));
                                    return false;
                                }
                                Connector ccon = new Connector(
                                    pu,
                                    sml.GetProperty("Symbol"),
                                    ph,
                                    cio,
                                    Conv.ToSafeString(sml.GetProperty("Image"), ""),
                                    SumoConverter.ToInt(Conv.ToSafeString(sml.GetProperty("Size"), "0"))
                                    );
                                // The raw position text is resolved only after all rows are read,
                                // because pixel offsets depend on the final Width and Height,
                                // which later Appearance rows may set.
                                ccon.PositionString = sml.GetProperty("Position");
                                pu.Connectors.Add(ccon);


                                // Rule flags are substring tests, so one rule such as
                                // "DisplayPort,Energy" sets several flags.
                                string kr = Conv.ToSafeString(sml.GetProperty("Rule"),"");
                                if (kr.Contains("DisplayPort"))
                                {
                                    pu.DisplayPort = ccon;
                                }

                                // The first port becomes the Sankey port by default. A later port
                                // whose rule contains "SankeyPort" replaces it.
                                if ((kr.Contains("SankeyPort"))|| (pu.SankeyPort == null))
                                {
                                    pu.SankeyPort = ccon;
                                }
                                if (kr.Contains("Energy"))
                                {
                                    ccon.Rule_EnergyMode = true;
                                }
                            }
                            break;
                        case "Attribute":
                            {
                                Attribute<bool> attr = new Attribute<bool>();
                                // Convert.ToBoolean accepts only "true" or "false" in any case.
                                // Other text throws, and the general catch fails the load.
                                attr.Value = Convert.ToBoolean(sml.GetProperty("Default"));
                                string ru = Conv.ToSafeString(sml.GetProperty("Rule"), "");
                                // For these bool attributes "Hidden" also makes them constant. The
                                // string handling attributes below check only "Constant" and
                                // "Fixed".
                                attr.Rule_Constant = ru.Contains("Constant") || ru.Contains("Fixed") || ru.Contains("Hidden");
                                attr.Rule_IfExists = ru.Contains("IfExists");
                                attr.Rule_Required = ru.Contains("Required");
                                attr.Symbol = sml.GetProperty("Symbol");
                                attr.Name = sml.GetProperty("Name");
                                attr.Rule_Inherit = ru.Contains("Inherit");
                                // Keyed by symbol, so a later row with the same symbol overwrites
                                // an earlier one.
                                pu.Attributes.PULevelAttributes[attr.Symbol] = attr;

                            }
                            break;
                        // Rows of one group share $name, and only the first row's $info is read,
                        // split on ";". "GUI(Group)" sets the GUI flag, "Non-X" sets rule X to
                        // false, and any other entry X sets it to true. For example, "GUI(Group);
                        // Non-Liquid; Gas" gives GUI on, Liquid false and Gas true.
                        case "AttributeGroup":
                            {
                                AttributeGroup gr;
                                string grname = sml.GetProperty("$name");
                                if (pu.Attributes.AttributeGroups.ContainsKey(grname))
                                {
                                    gr = pu.Attributes.AttributeGroups[grname];
                                }
                                else
                                {
                                    gr = new AttributeGroup(grname);
                                    string info = sml.GetProperty("$info");

                                    if (!string.IsNullOrEmpty(info))
                                    {
                                        string[] atts = info.Split(";".ToCharArray());
                                        for (int i = 0; i < atts.Length; i++)
                                        {
                                            string att = atts[i].Trim();
                                            if (att == "GUI(Group)")
                                            {
                                                gr.Rule_GUIGroup = true;
                                            }
                                            else if (att.StartsWith("Non-"))
                                            {
                                                gr.Rule_Attributes[att.Substring(4)] = false;
                                            }
                                            else
                                            {
                                                gr.Rule_Attributes[att] = true;
                                            }
                                        }
                                    }
                                    pu.Attributes.AttributeGroups.Add(grname, gr);
                                }

                                AttributeGroupEntry grent = new AttributeGroupEntry(sml.GetProperty("Symbol"), Conv.ToSafeString(sml.GetProperty("Name"), ""), Conv.ToSafeString(sml.GetProperty("Rule"), ""));

                                // A row with a true Default becomes the selection, and if several
                                // are true the last one wins. A group with none fails the load in
                                // the check after the connectors.
                                if (SumoConverter.ToBool(sml.GetProperty("Default")))
                                {
                                    gr.Selected = grent;
                                }
                                gr.Values[grent.Symbol] = grent;
                            }
                            // Any AttributeGroup row marks the unit as auto-chosen.
                            pu.AutoChosenPU = true;
                            break;
                        case "Handling":
                            {
                                string sct = Conv.ToSafeString(sml.GetProperty("$info"), "");
                                // Only model-scoped handling is accepted. Any other scope fails
                                // the load.
                                if (sct == "Scope(MODEL)")
                                {

                                    Attribute<string> attr = new Attribute<string>();
                                    attr.Value = sml.GetProperty("Default");
                                    string ru = Conv.ToSafeString(sml.GetProperty("Rule"), "");
                                    attr.Rule_Constant = ru.Contains("Constant") || ru.Contains("Fixed");
                                    attr.Rule_IfExists = ru.Contains("IfExists");
                                    attr.Rule_Required = ru.Contains("Required");
                                    attr.Symbol = sml.GetProperty("Symbol");
                                    attr.Name = sml.GetProperty("Name");
                                    pu.Attributes.CustomSVHandling[attr.Symbol] = attr;
                                }
                                else
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_HANDLING_SCOPE", pu.Shared.CompName, sct), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_HANDLING_SCOPE_SUGGESTION"), BasicErrorTypes.Error));
                                    return false;
                                }
                            }
                            break;
                        case "Model":
                            {
                                // A Model row must have Symbol "MODEL". Any other symbol fails the
                                // load.
                                if (sml.GetProperty("Symbol") != "MODEL")
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_MODEL_EXACTLYONE", pu.Shared.CompName), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_MODEL_EXACTLYONE_SUGGESTION"), BasicErrorTypes.Error));
                                    return false;
                                }
                                string vld = Conv.SafeTrim(sml.GetProperty("Valid"));
                                if (!string.IsNullOrEmpty(vld))
                                {
                                    // Entries are ";"-separated and trimmed: "A; B" adds "A" and
                                    // "B", and "A;;B" also adds an empty entry.
                                    string[] vals = vld.Split(';');
                                    for (int i = 0; i < vals.Length; i++)
                                    {
                                        string name = vals[i];
                                        pu.Shared.ValidModels.Add(name.Trim());
                                    }
                                }

                                vld = Conv.SafeTrim(sml.GetProperty("Invalid"));
                                if (!string.IsNullOrEmpty(vld))
                                {
                                    string[] vals = vld.Split(';');
                                    for (int i = 0; i < vals.Length; i++)
                                    {
                                        string name = vals[i];
                                        pu.Shared.InvalidModels.Add(name.Trim());
                                    }
                                }
                                // The product is nonzero only when both lists have entries. That
                                // case is reported, but loading continues.
                                if (pu.Shared.ValidModels.Count * pu.Shared.InvalidModels.Count != 0)
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MODEL_VALIDINVALID", pu.Shared.CompName), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MODEL_VALIDINVALID_SUGGESTION"), BasicErrorTypes.Error));
                                }
                            }
                            break;
                        case "Appearance":
                            {
                                string ru = Conv.ToSafeString(sml.GetProperty("Rule"), "");
                                string key = Conv.ToSafeString(sml.GetProperty("Symbol"), "");
                                if (key == "CustomSize")
                                {
                                    // Splits on both ";" and "x", so "120x80" and "120;80" both
                                    // give width 120 and height 80.
                                    string[] vals = sml.GetProperty("Value").Split(";x".ToCharArray());
                                    pu.Width = SumoConverter.ToInt(vals[0]);
                                    pu.Height = SumoConverter.ToInt(vals[1]);
                                }
                                else if (key == "SankeyRole")
                                {
                                    // Any value other than "hidden", in any case, turns the Sankey
                                    // role on.
                                    pu.Rule_SankeyRole = (Conv.ToSafeString(sml.GetProperty("Value"), "").ToLowerInvariant() != "hidden");
                                }
                                else
                                {
                                    // Other symbols are image entries. The value is a path
                                    // relative to the unit file's folder, and the rule becomes the
                                    // entry's display condition.
                                    string val = Path.Combine(folder, Conv.SafeTrim(sml.GetProperty("Value")));
                                    ILogicMethod rule = ParseImageCondition(ru);
                                    string name = Conv.ToSafeString(sml.GetProperty("Name"), "");
                                    PUImageEntry pi = new PUImageEntry(key, name, val, rule);
                                    pu.Shared.Images.Add(pi);
                                    if (pi.Image != null)
                                    {
                                        // The unit size follows the image at a scale of 0.2, so a
                                        // 500x300 image gives 100x60. Rows apply in order, so
                                        // whichever of CustomSize or an image row comes last sets
                                        // the size.
                                        pu.Width = pi.Image.Width * 0.2f; ;
                                        pu.Height = pi.Image.Height * 0.2f; ;
                                    }
                                    else
                                    {
                                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MISSING_IMAGE", pu.Shared.CompName, val), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MISSING_IMAGE_SUGGESTION"), BasicErrorTypes.Warning));
                                    }
                                }
                            }
                            break;
                        case "Tool":
                            {
                                PUTool tool = new PUTool(sml.GetProperty("Symbol"),
                                                            sml.GetProperty("Name"),
                                                            sml.GetProperty("Value"),
                                                            sml.GetProperty("Rule"));
                                // A tool whose Init fails is left out with a warning, and the unit
                                // still loads.
                                if (tool.Init())
                                {
                                    pu.Shared.Tools.Add(tool);
                                }
                                else
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, (pu.Shared.CompName + " Tool " + tool.Symbol + " -  " + tool.FileName + " doesn't exist"), "-", BasicErrorTypes.Warning));
                                }

                            }
                            break;
                        default:
                            // Any unknown $type fails the whole load.
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNKNOWN_TABLE", pu.Shared.CompName, catKey), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNKNOWN_TABLE_SUGGESTION"), BasicErrorTypes.Error));
                            return false;

                    }
                }

                // Port positions are stored as percentages of the unit size. Two fields mean "x;y"
                // from the top-left. Four fields mean "corner;side;x;y": corner letters "r" and
                // "b" add 100 to x and y, and the side letter (l, r, t/u, d/b) sets the outward
                // direction. Values in "px" are converted to percent. On a 100x60 unit,
                // "br;r;-10px;-30px" gives x = -10 + 100 = 90 and y = -50 + 100 = 50, pointing
                // right.
                foreach (Connector ccon in pu.Connectors)
                {
                    string[] pos = ccon.PositionString.Split(new char[] { ';' });
                    int pp = 0;
                    // An unrecognised side letter leaves the direction as Vector2D.Null.
                    Vector2D dir = Vector2D.Null;
                    string cst = "tl";
                    if (pos.Length == 4)
                    {
                        cst = pos[pp].ToLowerInvariant();
                        pp++;
                        switch (pos[pp].ToLowerInvariant())
                        {
                            case "l":
                                dir = -1.0f * Vector2D.UnitX;
                                break;
                            case "r":
                                dir = Vector2D.UnitX;
                                break;
                            case "t":
                            case "u":
                                dir = -1.0f * Vector2D.UnitY;
                                break;
                            case "d":
                            case "b":
                                dir = Vector2D.UnitY;
                                break;
                        }
                        pp++;
                    }
                    else if (pos.Length != 2)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_PORT_DEFINITION", pu.Shared.CompName, ccon.PositionString), "-", BasicErrorTypes.Error));
                        GSE.Logger.Log(LogLevel.ERROR, "SETUP", "Port position definition must have 2 or 4 elements: " + ccon.PositionString);
                        return false;
                    }

                    double pnx;
                    string uh;
                    SumoConverter.ToDoubleWithUnits(pos[pp], 50.00, out pnx, out uh);
                    if (uh == "px")
                    {
                        pnx *= 100.0 / pu.Width;
                    }
                    if (cst.Contains("r"))
                    {
                        pnx += 100.0;
                    }

                    pp++;

                    double pny;
                    string gh;
                    SumoConverter.ToDoubleWithUnits(pos[pp], 50.00, out pny, out gh);
                    if (gh == "px")
                    {
                        pny *= 100.0 / pu.Height;
                    }
                    if (cst.Contains("b"))
                    {
                        pny += 100.0;
                    }

                    pp++;
                    ccon.SetGUIPos((float)pnx, (float)pny, dir);
                }
                // The marker is cleared before the remaining checks. If one of them fails,
                // LoadUnit overwrites it with "_FAILED_".
                pu.Shared.ProxyForFile = "";
                // The radius scales with the geometric mean of the size: a 100x64 unit gives
                // sqrt(6400) / 7 ≈ 11.4.
                pu.Shared.ConnectorRadius = (float)(Math.Sqrt(pu.Width * pu.Height) / 7.0);
                pu.Parameters = new ParameterCollection(pu, pu.Shared.CompName + " Parameters");
                GSE.Logger.LogInfo("SETUP", string.Format("{0} size: {1} {2}", pu.Shared.CompName, pu.Width, pu.Height));

                foreach (var kvp in pu.Attributes.AttributeGroups)
                {
                    if (kvp.Value.Selected == null)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_ATTRIBUTEGROUP_NODEFAULT", pu.Shared.CompName, kvp.Value.Name), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_ATTRIBUTEGROUP_NODEFAULT_SUGGESTION"), BasicErrorTypes.Error));
                        return false;
                    }
                }

                // Display tables must sit on the unit or on an existing port, written as
                // "Location(<port name>)". An unknown location only warns, and posstr collects all
                // valid choices for the message.
                foreach (SumoTable cscr in sc.GetTablesOf("Display"))
                {
                    string inf = cscr.Header.GetProperty("$info");
                    string ndis = cscr.Header.GetProperty("$name");
                    bool exs = false;
                    string posstr = "";
                    if (inf != "Location(Unit)")
                    {
                        foreach (Connector cn in pu.Connectors)
                        {
                            string opt = string.Format("Location({0})", cn.OriginalName);
                            posstr = posstr + string.Format(", '{0}'", opt);
                            if (inf == opt)
                            {
                                exs = true;
                                break;
                            }
                        }

                        if (!exs)
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_POPUP_INVALID", pu.Shared.CompName, ndis, inf, posstr), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_POPUP_INVALID_SUGGESTION"), BasicErrorTypes.Warning));
                        }
                    }
                }

                // Structure tables without a $type header list the components of a complex unit,
                // one "Unit component" value per line.
                foreach (SumoTable cscr in sc.GetTablesOf("Structure"))
                {
                    if (cscr.Header.GetProperty("$type") == null)
                    {
                        foreach (var pt in cscr.GetLightCodeLines())
                        {
                            pu.Shared.ComplexUnitsComponents.Add(pt.GetProperty("Unit component"));
                        }
                    }
                }
                // Popup tables follow the same location rule as display tables, and a bad location
                // again only warns.
                foreach (SumoTable cscr in sc.GetTablesOf("Popup"))
                {
                    string inf = cscr.Header.GetProperty("$info");
                    string popt = cscr.Header.GetProperty("$name");
                    bool exs = false;
                    string posstr = "";
                    if (inf != "Location(Unit)")
                    {
                        foreach (Connector cn in pu.Connectors)
                        {
                            string opt = string.Format("Location({0})", cn.OriginalName);
                            posstr = posstr + string.Format(", '{0}'", opt);
                            if (inf == opt)
                            {
                                exs = true;
                                break;
                            }
                        }

                        if (!exs)
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_DISPLAY_INVALID", pu.Shared.CompName, popt, inf, posstr), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_DISPLAY_INVALID_SUGGESTION"), BasicErrorTypes.Warning));
                        }
                    }
                }

                // Units with the Volumeless attribute set are flagged as looping.
                if (pu.Attributes.GetAttributeValue ("Volumeless") == AttributePresent.True)
                {
                    pu.Shared.Looping = true;
                }

                return true;
            }
            catch (GUIFriendlyException ex)
            {
                ex.Data[ExDataKey.FilePath] = pu.Shared.CompName;
                GSE.Logger.LogException(ex);
                GSE.Logger.LogError("EXCEPTION", ex.DataToString());
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams()), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                return false;
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION", pu.Shared.CompName), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                return false;
            }
        }

        /// <summary>
        /// Records a failed parse in the proxy marker, so later EnsureLoad calls return false
        /// without parsing the file again.
        /// </summary>
        public bool LoadUnit(ProcUnit unit, string path, string category)
        {
            ProcUnit pu = unit;
            bool res = LoadUnitCore(pu, path, category);
            if (!res)
            {
                unit.Shared.ProxyForFile = "_FAILED_";
            }
            return res;
        }
    }
}
