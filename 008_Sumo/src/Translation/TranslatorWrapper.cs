/*
 * Runs one translation of a working table into an XML model file. Translate first checks every
 * unit and gives up early if any is broken. Otherwise it builds a plant root unit for the
 * Translator with its models, parameters, structure and internal connections, then serializes it
 * to the output path. While it runs, handlers on the event aggregator receive expansion events,
 * which are written to per-unit OVL files and may rewrite unit properties, and progress events,
 * which are broadcast as status. The output and plant-wide paths must be set before Translate.
 * _root and _table are set by Translate and read by the expansion handler.
 */
using System;
using Utl;
using System.Linq;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using System.IO;
using System.Collections.Generic;
using Sumo.Support.Conversion;
using ProcessCodeTranslator;
using ProcessCodeReader;
using ProcessCodeTranslator.Events;
using SumoModelTranslator;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Logic.Plants;
using Sumo.Plugins;
using Sumo.Logic.Projects;
using Microsoft.VisualBasic;
using Microsoft.SqlServer.Server;
using System.Security.Policy;

namespace Sumo.Translation
{

    class TranslatorWrapper
    {
        /// <summary>
        /// Replaced with a new Translator at the start of every Translate call, so a reference kept
        /// from an earlier run points at the old instance.
        /// </summary>
        public Translator Translator { get; private set; }
        private string _outputFilePath;
        private string _plantwide;
        /// <summary>
        /// Plant root created by Translate; ExpansionHandler ignores every event while this or
        /// _table is still null.
        /// </summary>
        private ProcessUnit _root;
        private WorkingTable _table;

        /// <summary>
        /// Last value passed to SendProgress, reset to 0 at the start of each Translate; the bands
        /// written during a run stay within 0 to 40.
        /// </summary>
        public int Progress { get { return _progress; } }

        private int _progress;

        /// <summary>
        /// Translate runs its whole body through Protect on this lock.
        /// </summary>
        private AlriBex.Support.Lock _lock = new AlriBex.Support.Lock();

        /// <summary>
        /// Runs after validation and before any expansion, because nested expansions append to
        /// Unit*.ovl files and would otherwise pile onto the output of earlier runs. Plant.ovl is
        /// not matched and is overwritten instead. A failed delete is logged and the loop goes on
        /// to the next file.
        /// </summary>
        void ClearOVLs()
        {
            string dataDir = Path.Combine(_table.Project.ProjectDataPath);
            foreach (string file in Directory.EnumerateFiles(dataDir, "Unit*.ovl"))
            {
                try
                {
                    AlriBex.Support.SumoFileHandler.Delete(file);
                }
                catch (System.Exception e)
                {
                    GSE.Logger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Maps a top-level unit to its OVL file. The root gives Plant.ovl with pu set to null. Any
        /// other unit gives Unit{key}.ovl for the first table entry with the same Name; for
        /// example, key 7 gives Unit7.ovl. With no match it returns "" and pu null, and the caller
        /// then skips the event.
        /// </summary>
        string GetOVLFileName(ProcessUnit smtpu, out ProcUnit pu)
        {
            if(_root == smtpu)
            {
                pu = null;
                return Path.Combine(_table.Project.ProjectDataPath, "Plant.ovl");    
            }
            foreach(var i in _table.Units)
            {
                if (i.Value.Name == smtpu.Name)
                {
                    pu = i.Value;
                    return Path.Combine(_table.Project.ProjectDataPath, $"Unit{i.Key}.ovl");
                }
            }
            pu = null;
            return "";
        }

        /// <summary>
        /// Substitutes the unit's own MV and CV units for the "MVunit" and "CVunit" placeholders
        /// and writes the simplified result back as the "Unit" property. The CV step works on the
        /// output of the MV step, so a string holding both gets both replaced. For example,
        /// "MVunit/h" with MVUnit "m3" becomes "m3/h" before simplification. An empty MVUnit or
        /// CVUnit leaves its placeholder in place.
        /// </summary>
        void FixUnit(ProcUnit pu, SumoCode sc, string unit)
        {
            if (pu.MVUnit != "")
            {
                unit = UnitCalc.SimplifyUnit(unit.Replace("MVunit", pu.MVUnit));
                sc.SetProperty("Unit", unit);
            }
            if (pu.CVUnit != "")
            {
                unit = UnitCalc.SimplifyUnit(unit.Replace("CVunit", pu.CVUnit));
                sc.SetProperty("Unit", unit);
            }
        }

        /// <summary>
        /// Item1 is the top-level unit whose OVL file receives the lines; Item2 is the prefix put
        /// in front of each symbol. A null unit, the root or a direct child of the root comes back
        /// unchanged with an empty prefix.
        /// </summary>
        private (ProcessUnit root, string subPath) GetMainUnit(ProcessUnit pu)
        {
            if(pu == null || pu == _root || pu.Parent == _root)
            { 
                return (pu, ""); 
            }
            // Walks up to the unit whose parent is the root and builds a path of nested names,
            // each followed by "..". A unit two levels below a top-level unit A, named C under B,
            // gives (A, "B..C..").
            var res = GetMainUnit(pu.Parent);
            return (res.Item1, $"{res.Item2}{pu.Name}..");
        }

        void ExpansionHandler(ExpansionEvent e)
        {
            if (_root == null || _table == null) { return; }
            // Only expansions of the Code and Parameters sheets are recorded; all other sheets are
            // ignored.
            if(e.SheetName != "Code" && e.SheetName != "Parameters") { return; }
            var res = GetMainUnit(e.Expandable);
            var rootPU = res.Item1;
            var path = res.Item2;
            if (rootPU == null) { return; }
            var ovlFile = GetOVLFileName(rootPU, out var pu);
            if (string.IsNullOrEmpty(ovlFile)) { return; }
            try
            {
                // The file is overwritten when the expanded unit is the top-level unit itself and
                // appended to when it is nested. Lines from a nested unit written before its
                // top-level unit's own expansion are therefore lost.
                using (var writer = new StreamWriter(ovlFile, (e.Expandable!= rootPU)))
                {
                    foreach (var i in e.Expansion)
                    {
                        // Falls back to "Outputs" when an entry has no "Symbol" property.
                        string symbol = i.GetProperty("Symbol") ?? i.GetProperty("Outputs");                            
                        string name = i.GetProperty("$name");
                        string externalName = i.GetProperty("Name");
                        string rule = DConv.ToSafeString(i.GetProperty("Rule"), "");
                        string originalName = DConv.ToSafeString(i.GetProperty("$originalName"), "");
                        string unit = i.GetProperty("Unit");
                        // Only entries with an external Name produce a line, tab-separated:
                        // prefixed symbol, external name, $name, Rule and $originalName. The last
                        // two become empty strings when missing.
                        if (!string.IsNullOrEmpty(externalName))
                        {
                            writer.WriteLine(path + symbol + "\t" + externalName + "\t" + name + "\t" + rule + "\t" + originalName);
                        }
                        // Skipped for the plant root, whose pu is null. The lowercase "unit" test
                        // matches both the "MVunit" and "CVunit" placeholders.
                        if (pu != null && !string.IsNullOrEmpty(unit) && unit.Contains("unit")) 
                        {
                            FixUnit(pu, i, unit);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Accepts the path only when its directory exists; the file itself need not exist. On
        /// false, the previous value is kept.
        /// </summary>
        public bool SetOutputFilePath(string path)
        {
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                return false;
            _outputFilePath = path;
            return true;
        }

        /// <summary>
        /// The plant-wide code file must already exist; otherwise false is returned and the stored
        /// path is left as it was.
        /// </summary>
        public bool SetPlantWideCodeFilePath(string path)
        {
            if (!AlriBex.Support.SumoFileHandler.Exists(path))
                return false;
            _plantwide = path;
            return true;
        }
        /// <summary>
        /// Only the first character changes, using invariant casing; "gas" becomes "Gas". Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string ToUpperFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            char[] a = s.ToCharArray();
            a[0] = char.ToUpperInvariant(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Returns false without touching any file when a unit fails validation. Every unit is
        /// still checked first, so a message is broadcast for each problem before returning.
        /// Otherwise it builds the plant and writes the XML to the path from SetOutputFilePath,
        /// returning true. Exceptions from the build, such as a bad unit order file, propagate to
        /// the caller.
        /// </summary>
        public bool Translate(WorkingTable table, PlantwideInfo pinfo)
        {
            return _lock.Protect(() =>
            {
                Translator = new Translator();
                _progress = 0;
                _table = table;

                bool complete = true;
                
                foreach (var i in _table.Units)
                {
                    bool microComplete = true;
                    if (!i.Value.IsValidForModel)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, $"[{i.Value.VisibleName}] - unit not valid for current model options", "-", BasicErrorTypes.Error));
                        microComplete = false; 
                    }
                    if (i.Value.CALLEMEXError)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                            $"[{i.Value.VisibleName}] - the parameter sheet of this unit is corrupt", "-",
                            BasicErrorTypes.Error));
                        microComplete = false;
                    }

                    if (i.Value.ControlData.Conflicted)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, $"[{i.Value.VisibleName}] - parameter controlling conflicts: {i.Value.ControlData.GetErrorText()}", "-", BasicErrorTypes.Error));
                        microComplete = false;
                    }
                    // The generic message is only raised when none of the specific checks above
                    // flagged the unit, so one unit never reports both.
                    if (microComplete && !i.Value.IsWorking())
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, $"[{i.Value.VisibleName}] - this unit has an issue that Sumo can't identify", "Please email to support@zenlania.example", BasicErrorTypes.Error));
                        microComplete = false;
                    }

                    complete &= microComplete;
                }

                if (!complete)
                    return false;

                ClearOVLs();

                var expansionHandler = new Action<ExpansionEvent>((e) => { ExpansionHandler(e); });
                // Progress is split into fixed bands: translation 0 to 20, model code 20 to 30,
                // aliasing 30 to 35, XML 35 to 40. Integer division truncates; for example, 5 of
                // 10 translation steps gives 5*20/10 = 10.
                var progressHandler = new Action<ProgressEvent>((e) => { SendProgress(e.Progress * 20 / e.TotalCount); });
                // Three of four model-code steps gives 20 + 3*10/4 = 20 + 7 = 27.
                var modelProgressHandler = new Action<ModelCodeProgressEvent>((e) => { SendProgress(20+e.Progress*10/e.TotalCount); });
                var aliasProgressHandler = new Action<AliasingProgressEvent>((e) => { SendProgress(30 + e.Progress * 5 / e.TotalCount); });
                var xmlProgressHandler = new Action<XmlProgressEvent>((e) => { SendProgress(35 + e.Progress * 5 / e.TotalCount); });

                bool ret;
                // The finally block removes all five handlers even when the run throws, including
                // the missing global model check below. Otherwise stale handlers would fire during
                // later runs.
                try
                {
                    EventAggregator.Instance.Subscribe(expansionHandler);
                    EventAggregator.Instance.Subscribe(modelProgressHandler);
                    EventAggregator.Instance.Subscribe(aliasProgressHandler);
                    EventAggregator.Instance.Subscribe(xmlProgressHandler);
                    EventAggregator.Instance.Subscribe(progressHandler);

                    if (table.GlobalModel == null)
                    {
                        throw new ArgumentException("Please specify a global model before running the translator");
                    }

                    // Search paths are every active process-code path plus the project data
                    // directory; the set drops duplicates.
                    HashSet<string> ps = new HashSet<string>();
                    foreach (var p in GSE.Settings.ProcessCodes)
                    {
                        if (p.Active) { ps.Add(p.Path); }
                    }
                    ps.Add(table.Project.ProjectDataPath);

                    Translator.Init(ps, GSE.Logger, false, GSE.Settings.CacheDirectory, GSE.Settings.InstallCacheDirectory);

                    // The global model is registered under the symbol "MODEL". The root's model
                    // list and each structure entry's "Models" property refer to that same symbol.
                    Translator.AddModel("MODEL", table.GlobalModel.Name);

                    List<SumoCode> globals = new List<SumoCode>();
                    bool hasEnergyBalance = false;
                    // Each global attribute becomes a Symbol/Default pair. The attribute whose
                    // Symbol is "Energy" also sets hasEnergyBalance, which decides below whether
                    // pipes get their own connection pair.
                    foreach (var i in _table.GlobalAttributes)
                    {
                        SumoCode sc = new SumoCode() { { "Symbol", i.Key }, { "Default", i.Value.Value.ToString() } };
                        globals.Add(sc);
                        if (i.Value.Symbol == "Energy")
                            hasEnergyBalance = i.Value.Value;
                    }
                    Translator.SetGlobalAttributes(globals);

                    // A single handling, G.SV, is scoped to MODEL; its default is the table's gas
                    // phase with the first letter capitalized.
                    var handlings = new GroupedList<SumoCode>();
                    const string INFO = "$info";
                    const string TYPE = "$type";
                    const string GUIID = "$guiId";
                    var sc1 = new SumoCode();
                    sc1.SetProperty("Symbol", "G.SV");
                    sc1.SetProperty("Default", ToUpperFirst(table.GasPhase));
                    sc1.SetProperty(TYPE, "Handling");
                    sc1.SetProperty(INFO, "Scope(MODEL)");
                    handlings.Add("Scope(MODEL)", sc1);
                    Translator.SetGlobalHandlings(handlings);

                    // The root is named "Plant". Its callback gives it exactly one model entry,
                    // MODEL of type Model.
                    _root = Translator.CreateRoot("Plant", "", (pu) =>
                    {
                        var sc = new SumoCode() { { "Symbol", "MODEL" }, { "$type", "Model" } };

                        var sclist = new List<SumoCode> { sc };
                        pu.SetModels(sclist);
                    });

                    var parameters = new List<SumoCode>();
                    var structure = new List<SumoCode>();
                    var iconnections = new List<SumoCode>();

                    _root.SetCode(pinfo.PlantwideCode);

                    // The PAR row is always first in the parameter list. Plant-wide parameters are
                    // appended after it, just before the list is handed to the root.
                    var par = new SumoCode();
                    par.SetProperty("Symbol", "PAR");
                    par.SetProperty("Name", "MODEL.PAR.Name");
                    par.SetProperty("Default", "MODEL.PAR.Default");
                    par.SetProperty("Low limit", "\"MODEL.PAR.Low limit\"");
                    par.SetProperty("High limit", "\"MODEL.PAR.High limit\"");
                    par.SetProperty("Unit", "MODEL.PAR.Unit");
                    par.SetProperty("$row", "SUMO");
                    parameters.Add(par);

                    // handling empty connections
                    var cons = new List<Connector>();

                    List<ProcUnit> puOrder;

                    // When an order file exists in attachments, each non-blank trimmed line must
                    // be a unit's in-code name, listed at most once; an unknown or repeated name
                    // throws. Without the file, the table's own unit order is used.
                    var puOrderPath = Path.Combine(table.Project.ProjectDataPath, "attachments/puorder.txt");
                    if (AlriBex.Support.SumoFileHandler.Exists(puOrderPath))
                    {
                        puOrder = new List<ProcUnit>();

                        using (var reader = new StreamReader(puOrderPath))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    line = line.Trim();
                                    var unit = table.GetUnitByIncodeName(line);
                                    if (unit == null)
                                        throw new Exception($"PUOrder: '{line}' is unknown.");
                                    if(puOrder.Contains(unit))
                                        throw new Exception($"PUOrder: '{line}' appears twice.");
                                    puOrder.Add(unit);
                                }
                            }
                        }

                        // Active units left out of the file are appended at the end when their
                        // Identifier is negative. Any other active unit left out throws as
                        // missing.
                        foreach (var i in table.Units.Values)
                        {
                            if ((_table.IsUnitActive(i) && !puOrder.Contains(i)))
                                if(i.Identifier<0)
                                    puOrder.Add(i);
                                else
                                    throw new Exception($"PUOrder: '{i.Name}' is missing.");
                        }
                    } else { 
                        puOrder = table.Units.Values.ToList();
                    }

                    // Writes the order actually used, active non-plant-wide unit names only, to
                    // puorder.txt directly in the project data directory, beside the attachments
                    // folder rather than inside it.
                    using (var writer = new StreamWriter(Path.Combine(table.Project.ProjectDataPath,"puorder.txt")))
                    {
                        foreach (var i in puOrder)
                        {
                            // Inactive and plant-wide units get no structure entry, and their
                            // connectors are never checked for empty ports.
                            if (!_table.IsUnitActive(i))
                                continue;
                            if (_table.IsPlantwide(i))
                                continue;

                            writer.WriteLine(i.Name);

                            // Model attributes are refreshed first because the loops below read
                            // PULevelAttributes and AttributeGroups from them.
                            i.RefreshModelAttributes();
                            SumoCode st = new SumoCode();
                            st.SetProperty("Unit component",i.Shared.CompName);
                            st.SetProperty("Unit name", i.Name);
                            st.SetProperty("Models", "MODEL");
                            st.SetProperty(GUIID, Convert.ToString(i.Identifier));
                            // Constant and required attributes are left out; every other
                            // unit-level attribute is passed as its value's string.
                            foreach (var a in i.Attributes.PULevelAttributes)
                            {
                                if (!a.Value.Rule_Constant && !a.Value.Rule_Required)
                                    st.SetProperty(a.Key, a.Value.Value.ToString());
                            }
                            // Every value of every group becomes a "True"/"False" property that is
                            // true only for the selected value. For auto-chosen units, GUI groups
                            // take their selection from the model-based GUI groups instead of the
                            // group itself.
                            foreach (var ga in i.Attributes.AttributeGroups)
                            {
                                foreach (var gav in ga.Value.Values)
                                {
                                    var g = ga.Value;
                                    if (i.AutoChosenPU && g.Rule_GUIGroup)
                                        st.SetProperty(gav.Key, (i.ModelBased.GUIGroups[ga.Key].Selected == i.ModelBased.GUIGroups[ga.Key].Values[gav.Key]).ToString());
                                    else
                                        st.SetProperty(gav.Key, (g.Selected == gav.Value).ToString());
                                }
                            }
                            // Pipe units are skipped here. For every other unit, each connector
                            // without a pipe is collected and wired to an empty unit further down.
                            if (!UnitPalette.Instance().IsPipeUnit(i))
                            {
                                foreach (var j in i.Connectors)
                                {
                                    if (j.Pipes.Count == 0)
                                    {
                                        cons.Add(j);
                                    }
                                }
                            }
                            structure.Add(st);
                        }
                    }

                    // handle hidden pipes
                    foreach(var pipe in table.Pipes.Values)
                    {
                        var from = $"{pipe.Output.Owner.Name}..{pipe.Output.OriginalName}";
                        var to = pipe.Name;
                        SumoCode ic;

                        // For a suggested recycle breaker, a HiddenLoopBreaker unit named
                        // pipe_breaker is added to the structure, the source is wired into its
                        // inp, and the chain continues from its outp.
                        if (PluginList.RecycleChecker.SuggestedBreakers.Contains(pipe))
                        {
                            ic = new SumoCode();
                            ic.SetProperty("Symbol", pipe.Name + "_breakerpipe");
                            ic.SetProperty("To", $"{pipe.Name}_breaker..{"inp"}");
                            ic.SetProperty("From", from);
                            ic.SetProperty("$type", "Internal connection");
                            iconnections.Add(ic);
                            ic = new SumoCode();
                            ic.SetProperty("Unit component", "HiddenLoopBreaker");
                            ic.SetProperty("Unit name", $"{pipe.Name}_breaker");
                            ic.SetProperty("Models", "MODEL");
                            structure.Add(ic);
                            from = $"{pipe.Name}_breaker..{"outp"}";
                        }

                        // With an energy balance, a real pipe unit (not PipeFake) is routed
                        // through its own inp and outp. The final connection is then named
                        // pipe.Name + "outp" instead of the pipe's name.
                        if (hasEnergyBalance && table.Units[pipe.Identifier].Shared.MultiPU.CompName != "PipeFake")
                        {
                            ic = new SumoCode();
                            ic.SetProperty("Symbol", pipe.Name + "inp");
                            ic.SetProperty("To", $"{pipe.Name}..{"inp"}");
                            ic.SetProperty("From", from);
                            ic.SetProperty("$type", "Internal connection");
                            iconnections.Add(ic);
                            from = $"{pipe.Name}..{"outp"}";
                            to = pipe.Name + "outp";
                        }

                        ic = new SumoCode();
                        ic.SetProperty("Symbol", to);
                        ic.SetProperty("To", $"{pipe.Input.Owner.Name}..{pipe.Input.OriginalName}");
                        ic.SetProperty("From", from);
                        ic.SetProperty("$type", "Internal connection");
                        iconnections.Add(ic);
                    }

                    // handle unconnected ports
                    foreach (var i in cons)
                    {
                        var st = new SumoCode();
                        // The empty unit's component name is built from the port direction and
                        // phase; an input port of phase X gives "EmptyInputX".
                        var empty = (i.CType == ConIO.Inp ? "EmptyInput" : "EmptyOutput") + i.Phase;
                        // When the palette has no such component, the port is left unconnected and
                        // no entries are added.
                        if (!_table.UnitPalette.Units.ContainsKey(empty))
                        {
                            continue;
                        }
                        st.SetProperty("Unit component", empty);
                        // The instance name joins the component, the owner's calculated name and
                        // the port name with underscores, so each empty port gets its own unit.
                        st.SetProperty("Unit name", string.Format("{0}_{1}_{2}", new object[]
                        {
                            empty,
                            i.Owner.CalculatedSumoName,
                            i.OriginalName
                        }));
                        st.SetProperty("Models", "MODEL");
                        structure.Add(st);
                        st = new SumoCode();
                        st.SetProperty("Symbol", i.Owner.CalculatedSumoName + i.OriginalName);
                        // An input port is fed from the empty unit's "empty" port; an output port
                        // feeds into it.
                        if (i.CType == ConIO.Inp)
                        {
                            st.SetProperty("To", string.Format("{0}..{1}", i.Owner.CalculatedSumoName, i.OriginalName));
                            st.SetProperty("From", string.Format("{0}_{1}_{2}..{3}", new object[]
                            {
                                empty,
                                i.Owner.CalculatedSumoName,
                                i.OriginalName,
                                "empty"
                            }));
                        }
                        else
                        {
                            st.SetProperty("From", string.Format("{0}..{1}", i.Owner.CalculatedSumoName, i.OriginalName));
                            st.SetProperty("To", string.Format("{0}_{1}_{2}..{3}", new object[]
                            {
                                empty,
                                i.Owner.CalculatedSumoName,
                                i.OriginalName,
                                "empty"
                            }));
                        }
                        st.SetProperty("$type", "Internal connection");
                        iconnections.Add(st);
                    }

                    parameters.AddRange(pinfo.PlantwideParam);

                    _root.SetParameters(parameters);
                    _root.SetInternalConnections(iconnections);
                    _root.SetStructure(structure);

                    // Uses the path stored by SetPlantWideCodeFilePath.
                    Translator.SetPlantwideCode(this._plantwide);

                    // Loaded only after its code, parameters, connections and structure are all
                    // set.
                    Translator.LoadProcessUnit(_root);
                    // Option letters can appear in any order, such as "sw": s, a, c and l each
                    // turn on one serializer flag. w pauses with a message box after the XML is
                    // written and before the method returns.
                    string opts = GSE.Settings.INI.GetString("TranslationOptions", "");
                    var serOpts = ProcessCodeTranslator.SerializeOptions.None;
                    if (opts.Contains('s')) { serOpts |= ProcessCodeTranslator.SerializeOptions.WriteSymbols; }
                    if (opts.Contains('a')) { serOpts |= ProcessCodeTranslator.SerializeOptions.WriteAttributes; }
                    if (opts.Contains('c')) { serOpts |= ProcessCodeTranslator.SerializeOptions.WriteControlVariables; }
                    if (opts.Contains('l')) { serOpts |= ProcessCodeTranslator.SerializeOptions.WriteLegacyPure; }
                    Translator.SerializeToXml(_outputFilePath, serOpts, pinfo.ControlVars);

                    if (opts.Contains('w'))
                    {
                        SumoMessageBox.Show("XML ready, click OK to continue with compilation.");
                    }
                    ret = true;
                    
                }
                finally
                {
                    EventAggregator.Instance.Unsubscribe(expansionHandler);
                    EventAggregator.Instance.Unsubscribe(progressHandler);
                    EventAggregator.Instance.Unsubscribe(aliasProgressHandler);
                    EventAggregator.Instance.Unsubscribe(modelProgressHandler);
                    EventAggregator.Instance.Unsubscribe(xmlProgressHandler);
                }

                return ret;
            });
        }

        /// <summary>
        /// Stores the value for Progress and broadcasts it as a localized status text.
        /// </summary>
        private void SendProgress(int progress)
        {
            _progress = progress;

            TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SLCOMPILERPROGRESS",progress.ToString()));
        }
    }
}
