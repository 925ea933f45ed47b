using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AlriBex.Support;
using ProcessCodeLexer;
using ProcessCodeLexer.RuleHandling;
using ProcessCodeReader;
using ProcessCodeTranslator.CALLEMEX;
using ProcessCodeTranslator.Constants;
using ProcessCodeTranslator.Events;
using SumoModelTranslator;
using Utl;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// Translates a plant into model XML. CreateRoot and LoadProcessUnit read the process code of
    /// the plant and of the units its structure holds, expand it against the models and give each
    /// unit its namespace; SerializeToXml converts the code into model code, sorts it and writes
    /// it with the variables it declares. A workbook is found by its name in the search paths.
    /// </summary>
    public partial class Translator : ITranslateProcessCode
    {
        private static readonly string[] UnitExtensions = { ProcessCode.ProcessUnitExt, ProcessCode.EncryptedExt };
        private static readonly string[] ModelExtensions = { ProcessCode.ModelExt, ProcessCode.EncryptedExt };

        /// <summary>
        /// Columns that hold expressions, besides "Expression..." and "Default...".
        /// </summary>
        private static readonly string[] ExpressionColumns = { "Condition", "Value", "Target", "Minimum", "Maximum" };

        /// <summary>
        /// An expandable, "MODEL.G.SV" or "MODEL.PAR.Name", in quotes when it holds a space.
        /// </summary>
        private static readonly Regex RegexExpandable = new Regex("\"(?<x>[A-Za-z_]\\w*\\.[^\"]+)\"|(?<![\\w.])(?<x>[A-Za-z_]\\w*(?:\\.[A-Za-z_]\\w*)+)", RegexOptions.Compiled);

        /// <summary>
        /// A name an expression reads: "V", a port's "in.Q" or a unit's "R1..X"; not a function.
        /// </summary>
        private static readonly Regex RegexName = new Regex(@"(?<![\w.])[A-Za-z_]\w*(?:\.{1,2}[A-Za-z_]\w*)*(?![\w(])", RegexOptions.Compiled);

        private static readonly Regex RegexArrayRule = new Regex(@"\[([A-Za-z][.\w]*)\]", RegexOptions.Compiled);

        private ProcessCode reader;
        private ISet<string> searchPaths;
        private SumoLogger logger;
        private IPreProcess preProcessor = new DefaultPreProcessor();
        private readonly ExpansionSource models = new ExpansionSource();
        private readonly Dictionary<string, string> modelNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private List<SumoCode> globalAttributes = new List<SumoCode>();
        private GroupedList<SumoCode> globalHandlings;
        private string plantwideFile;
        private readonly IntegratedModel plant = new IntegratedModel();
        private readonly List<ProcessUnit> units = new List<ProcessUnit>();
        private readonly GroupedList<SumoCode> unitCode = new GroupedList<SumoCode>();

        /// <summary>
        /// C++ names read through a port ("in.Q") or in another unit ("R1..X").
        /// </summary>
        private readonly HashSet<string> portInputs = new HashSet<string>();
        private int loaded;
        private int toLoad;

        /// <summary>
        /// Keeps the code of each section in the order it is written.
        /// </summary>
        public bool NoSort { get; set; }

        public bool IsXmlGenerationCanceled
        {
            get => plant.IsXmlGenerationCanceled;
            set => plant.IsXmlGenerationCanceled = value;
        }

        /// <summary>
        /// Reads the process code of the search paths; a "systemcode.xlsx" in them is the system
        /// code.
        /// </summary>
        public void Init(ISet<string> paths, SumoLogger sumoLogger, bool includeBalancing, string cacheDir, string installCacheDir)
        {
            searchPaths = paths;
            logger = sumoLogger;
            reader = new ProcessCode(sumoLogger, includeBalancing, cacheDir, installCacheDir);
            reader.SetPreprocessor(preProcessor);
            var systemCode = paths.Where(Directory.Exists).Select(p => Path.Combine(p, "systemcode.xlsx")).Where(File.Exists).ToList();
            if (systemCode.Count > 0)
                reader.MergeCode(systemCode);
        }

        /// <summary>
        /// A translator over a reader that already holds the system code.
        /// </summary>
        public static ITranslateProcessCode CreateWithoutSystemCode(HashSet<string> paths, ProcessCode processCode)
        {
            return new Translator { searchPaths = paths, reader = processCode, logger = processCode.Logger };
        }

        public IPreProcess GetPreprocessor() => preProcessor;

        public void SetPreprocessor(IPreProcess externalPreProcessor)
        {
            preProcessor = externalPreProcessor;
            reader.SetPreprocessor(externalPreProcessor);
        }

        public bool RemoveSourceCode(string fileName) => reader.RemoveSourceCode(fileName);

        /// <summary>
        /// Symbol and Default ("True"/"False") of each attribute of the plant.
        /// </summary>
        public void SetGlobalAttributes(List<SumoCode> attributes) => globalAttributes = attributes;

        public void SetGlobalHandlings(GroupedList<SumoCode> handlings) => globalHandlings = handlings;

        /// <summary>
        /// The plant-wide code file, whose parameters and code the root unit also holds.
        /// </summary>
        public void SetPlantwideCode(string fileName) => plantwideFile = fileName;

        /// <summary>
        /// Makes the model workbook modelName the model expandables name by modelId ("MODEL").
        /// </summary>
        public void AddModel(string modelId, string modelName)
        {
            var model = reader.GetSourceCode(Find(modelName, ModelExtensions));
            // Handlings name the model by its id: "Scope(MODEL)".
            model.Name = modelId;
            models.Add(modelId, model);
            modelNames[modelId] = modelName;
        }

        public void AddModelWithCheck(string modelId, string modelName)
        {
            if (!modelNames.TryGetValue(modelId, out var name) || name != modelName)
                AddModel(modelId, modelName);
        }

        public IList<SumoCode> GetModelCode(string modelName, string sheetName) => reader.GetSourceCode(Find(modelName, ModelExtensions)).GetCode(sheetName);

        public IList<SumoCode> GetSystemCode(string sheetName) => reader.GetSystemCode()?.GetCode(sheetName) ?? new List<SumoCode>();

        public IList<SumoCode> GetSystemCodeExpanded(string sheetName, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            AddModelWithCheck(modelId, modelName);
            return Expand(GetSystemCode(sheetName), attributes, handlings, new[] { modelName });
        }

        public IList<SumoCode> ExpandProcessUnit(string unitComponent, string modelId, string modelName, string sheetName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            AddModelWithCheck(modelId, modelName);
            return Expand(reader.GetSourceCode(Find(unitComponent, UnitExtensions)).GetCode(sheetName), attributes, handlings, new[] { modelName });
        }

        public GroupedList<SumoCode> ExpandProcessUnitCode(string unitComponent, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings = null)
        {
            var result = new GroupedList<SumoCode>();
            result.AddRange(SheetName.Code, ExpandProcessUnit(unitComponent, modelId, modelName, SheetName.Code, attributes, handlings));
            return result;
        }

        public GroupedList<SumoCode> ExpandProcessUnitParameters(string unitName, string unitComponent, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            try
            {
                var result = new GroupedList<SumoCode>();
                result.AddRange(SheetName.ProcessUnitParameters, ExpandProcessUnit(unitComponent, modelId, modelName, SheetName.ProcessUnitParameters, attributes, handlings));
                return result;
            }
            catch (GUIFriendlyException ex)
            {
                ex.Data[ExDataKey.ProcessUnit] = unitName;
                throw;
            }
        }

        public IList<SumoCode> ExpandPlantwide(string fileName, string modelId, string modelName, string sheetName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return new List<SumoCode>();
            AddModelWithCheck(modelId, modelName);
            return Expand(reader.GetSourceCode(fileName).GetCode(sheetName), attributes, handlings, new[] { modelName });
        }

        public ExpansionStatus ExpandSymbol(SumoCode codeLine, string modelId, string modelName, Rule rule, ref IList<SumoCode> expansion)
        {
            AddModelWithCheck(modelId, modelName);
            var lines = ExpandLine(codeLine, rule).ToList();
            if (lines.Count == 1 && lines[0] == codeLine)
                return ExpansionStatus.None;
            expansion = lines;
            return lines.Count == 0 ? ExpansionStatus.NotFound : ExpansionStatus.Expanded;
        }

        public IList<SumoCode> ExpandProperties(SumoCode codeLine, string modelId, string modelName, Rule rule, HashSet<string> symbols)
        {
            AddModelWithCheck(modelId, modelName);
            return ExpandLine(codeLine, rule).Where(c => symbols.Count == 0 || symbols.Contains(c.GetProperty("Symbol"))).ToList();
        }

        /// <summary>
        /// The plant, named name; its tables are read from the workbook fileName (when given)
        /// unless initialize sets them.
        /// </summary>
        public ProcessUnit CreateRoot(string name, string fileName, Action<ProcessUnit> initialize)
        {
            var root = new ProcessUnit { Name = name, File = string.IsNullOrEmpty(fileName) ? null : fileName };
            initialize?.Invoke(root);
            return root;
        }

        /// <summary>
        /// Reads and expands the process code of the unit and of the units its structure holds.
        /// </summary>
        public void LoadProcessUnit(ProcessUnit unit)
        {
            toLoad++;
            Load(unit);
        }

        private void Load(ProcessUnit unit)
        {
            if (unit.File != null)
            {
                var source = reader.GetSourceCode(unit.File);
                if (unit.Models == null) unit.SetModels(source.GetCode("Models").ToList());
                if (unit.Parameters == null) unit.SetParameters(source.GetCode(SheetName.ProcessUnitParameters).ToList());
                if (unit.Code == null) unit.SetCode(source.GetCode(SheetName.Code).ToList());
                if (unit.InternalConnections == null) unit.SetInternalConnections(source.GetCode("Internal connections").ToList());
                if (unit.Structure == null) unit.SetStructure(source.GetCode(SheetName.Structure).ToList());
            }
            var none = new List<SumoCode>();
            // A model table of the plant workbook names the model of each id: "MODEL | model".
            foreach (var model in unit.Models ?? none)
            {
                if (!string.IsNullOrEmpty(model.GetProperty("Name")))
                    AddModelWithCheck(model.GetProperty("Symbol"), model.GetProperty("Name"));
            }
            unit.Namespace = (unit.Parent?.Namespace ?? Decoration.DefaultNamespace) + Regex.Replace(unit.Name, @"\W", "_") + Decoration.CppSeparator;

            var attributes = unit.Attributes.Concat(globalAttributes ?? none).ToList();
            var unitModels = (unit.Models ?? none).Select(m => m.GetProperty("Symbol") ?? "").Where(modelNames.ContainsKey).Select(id => modelNames[id]).ToList();
            var parameters = Expand(unit.Parameters ?? none, attributes, globalHandlings, unitModels);
            var code = Expand(unit.Code ?? none, attributes, globalHandlings, unitModels);
            if (unit.Parent == null && !string.IsNullOrEmpty(plantwideFile) && File.Exists(plantwideFile))
            {
                var plantwide = reader.GetSourceCode(plantwideFile);
                parameters.AddRange(Expand(plantwide.GetCode(SheetName.ProcessUnitParameters), attributes, globalHandlings, unitModels));
                foreach (var line in Expand(plantwide.GetCode(SheetName.Code), attributes, globalHandlings, unitModels))
                {
                    line.SetProperty(Translation.PlantwideNamespace, unit.Namespace + Regex.Replace(line.GetProperty("$name") ?? "", @"\W", "_") + Decoration.CppSeparator);
                    code.Add(line);
                }
            }
            foreach (var line in parameters.Where(p => string.IsNullOrEmpty(p.GetProperty("$role"))))
                line.SetProperty("$role", "par");
            EventAggregator.Instance.Publish(new ExpansionEvent { SheetName = SheetName.Code, Expandable = unit, Expansion = code });
            EventAggregator.Instance.Publish(new ExpansionEvent { SheetName = SheetName.ProcessUnitParameters, Expandable = unit, Expansion = parameters });

            var lines = parameters.Concat(code).ToList();
            foreach (var line in lines)
            {
                line.SetProperty(Decoration.NamespaceProperty, unit.Namespace);
                line.SetProperty(Decoration.ProcessUnitProperty, unit.Name);
            }
            Declare(unit, lines);
            foreach (var line in lines)
                Rename(unit, line);
            EventAggregator.Instance.Publish(new NamespacingEvent { SheetName = SheetName.Code, Expandable = unit, Expansion = lines });
            unitCode.AddRange(unit.Namespace, lines);
            units.Add(unit);

            var structure = unit.Structure ?? none;
            toLoad += structure.Count;
            EventAggregator.Instance.Publish(new ProgressEvent { Progress = ++loaded, TotalCount = toLoad });
            foreach (var row in structure)
            {
                var child = new ProcessUnit { Name = row.GetProperty("Unit name"), Parent = unit, File = Find(row.GetProperty("Unit component"), UnitExtensions) };
                child.SetModels((row.GetProperty("Models") ?? "").Split(';').Select(m => new SumoCode { { "Symbol", m.Trim() } }).ToList());
                // The other columns of the row that hold True or False are the unit's attributes.
                foreach (var column in row.PropertyNames.Where(c => c[0] != '$' && row.GetProperty(c).ToBooly() != null))
                    child.Attributes.Add(new SumoCode { { "Symbol", column }, { "Default", row.GetProperty(column) } });
                Load(child);
            }
            // Plant-wide code names a unit's variable by the unit's namespace and symbol: once the
            // units are loaded, it reads the name the unit gives that symbol.
            if (unit.Parent == null)
            {
                foreach (var line in lines)
                    Rename(unit, line);
            }
        }

        /// <summary>
        /// Each line in turn: left out when its rule doesn't fit the attributes or models, then its
        /// Exempt/Only arguments, sum/mul and Min/Max rules and expandables are expanded.
        /// </summary>
        private List<SumoCode> Expand(IEnumerable<SumoCode> lines, IList<SumoCode> attributes, GroupedList<SumoCode> handlings, IEnumerable<string> unitModels)
        {
            var expanded = new List<SumoCode>();
            foreach (var source in lines)
            {
                var line = source.Clone();
                var rule = new Rule(line.GetProperty("Rule"), attributes, handlings);
                if (!rule.ValidateByAttributes() || !rule.ValidateModels(unitModels))
                    continue;
                rule.ExpandRuleArgs(models);
                var (part, op) = rule.GetSumMulOperator();
                while (part != "")
                {
                    rule.EvaluateSumMulRules(line, models, part, op);
                    (part, op) = rule.GetSumMulOperator();
                }
                rule.EvaluateMinMax(line);
                rule.AddSumoSymbolTo(line);
                if (line.GetProperty("Rule") != null)
                    line.SetProperty("Rule", rule.ToString());
                foreach (var code in ExpandLine(line, rule))
                {
                    new Rule(code.GetProperty("Rule")).DistributeArray(code);
                    expanded.Add(code);
                }
            }
            return expanded;
        }

        /// <summary>
        /// The line once for each row its first expandable names, with every use of that
        /// expandable replaced by the row's value; the line itself when it names none.
        /// </summary>
        private IEnumerable<SumoCode> ExpandLine(SumoCode line, Rule rule)
        {
            foreach (var column in line.PropertyNames.Where(c => c[0] != '$' && c != "Rule"))
            {
                foreach (Match m in RegexExpandable.Matches(line.GetProperty(column) ?? ""))
                {
                    var expandable = m.Groups["x"].Value;
                    var modelId = models.ModelIdFrom(expandable);
                    if (modelId == null)
                        continue;
                    var (sheet, property) = Expandable.ExtractInfo(expandable, models.GetModelPattern(modelId));
                    return ExpandOver(line, rule, modelId, sheet, property == null ? expandable : expandable.Substring(0, expandable.Length - property.Length - 1));
                }
            }
            return new[] { line };
        }

        /// <summary>
        /// "stem.Property" (or "\"stem.Property\"") becomes the row's Property and a bare stem its
        /// Symbol. A line whose Symbol doesn't name the stem takes "model__" and the row's Symbol.
        /// </summary>
        private IEnumerable<SumoCode> ExpandOver(SumoCode line, Rule rule, string modelId, string sheet, string stem)
        {
            var uses = new Regex("\"" + Regex.Escape(stem) + "\\.([^\"]+)\"|(?<![\\w.])" + Regex.Escape(stem) + "(?:\\.([A-Za-z_]\\w*))?(?![\\w.])");
            var symbol = line.GetProperty("Symbol");
            foreach (var row in Expandable.GetSVSubset(rule.Expand(models.Get(modelId), sheet), stem))
            {
                var code = line.Clone();
                foreach (var column in line.PropertyNames.Where(c => c[0] != '$' && c != "Rule" && line.GetProperty(c) != null))
                    code.SetProperty(column, uses.Replace(line.GetProperty(column), m => row.GetProperty(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : "Symbol") ?? ""));
                if (symbol == null || !uses.IsMatch(symbol))
                    code.SetProperty("Symbol", modelNames[modelId] + Decoration.CppSeparator + row.GetProperty("Symbol"));
                code.SetProperty("$original", symbol);
                code.SetProperty("$originalName", line.GetProperty("Name"));
                code.SetProperty("$expTable", row.GetProperty("$name"));
                foreach (var expanded in ExpandLine(code, rule))
                    yield return expanded;
            }
        }

        /// <summary>
        /// Gives each symbol the unit's lines assign its C++ name; a derivative's symbol names its
        /// state variable. A parameter declared again overwrites the earlier line; one that the
        /// plant-wide code of a unit it is in assigns under its plain name is read under that name.
        /// </summary>
        private static void Declare(ProcessUnit unit, IEnumerable<SumoCode> lines)
        {
            var parameters = new Dictionary<string, SumoCode>();
            foreach (var line in lines)
            {
                var symbol = line.GetProperty("Symbol") ?? line.GetProperty("Outputs");
                if (string.IsNullOrEmpty(symbol))
                    continue;
                int bracket = symbol.IndexOf('[');
                symbol = bracket < 0 ? symbol : symbol.Substring(0, bracket);
                var role = line.GetVariableRole();
                if (role == VariableRole.Derivative || role == VariableRole.AccumulatedDerivative)
                    role = VariableRole.StateVariable;
                if (role == VariableRole.Parameter)
                {
                    if (parameters.TryGetValue(symbol, out var earlier))
                        earlier.SetProperty(Translation.OverwrittenParam, "1");
                    parameters[symbol] = line;
                    if (Resolve(unit.Parent, TypedIdentifier.CppName(unit.Namespace, symbol, VariableRole.Algebraic)) != null)
                        role = VariableRole.Algebraic;
                }
                unit.Symbols[symbol] = TypedIdentifier.CppName(unit.Namespace, symbol, role);
            }
        }

        /// <summary>
        /// Writes the names the line's expressions and array rules read as C++ names: a symbol of
        /// the unit or of a unit it is in, a loaded unit's symbol under its namespace, or a name in
        /// a port or another unit.
        /// </summary>
        private void Rename(ProcessUnit unit, SumoCode line)
        {
            if (line.GetProperty("$type") == "C++ Code")
                return;
            foreach (var column in line.PropertyNames.ToList())
            {
                if (column.StartsWith("Expression") || column.StartsWith("Default") || ExpressionColumns.Contains(column))
                    line.SetProperty(column, RegexName.Replace(line.GetProperty(column) ?? "", m => CppOf(unit, m.Value)));
            }
            var rule = line.GetProperty("Rule");
            if (!string.IsNullOrEmpty(rule))
                line.SetProperty("Rule", RegexArrayRule.Replace(rule, m => "[" + (Resolve(unit, m.Groups[1].Value) ?? m.Groups[1].Value) + "]"));
        }

        private string CppOf(ProcessUnit unit, string name)
        {
            var cpp = Resolve(unit, name) ?? units.Select(u => name.StartsWith(u.Namespace) && u.Symbols.TryGetValue(name.Substring(u.Namespace.Length), out var own) ? own : null).FirstOrDefault(own => own != null);
            if (cpp != null || !name.Contains('.'))
                return cpp ?? name;
            cpp = TypedIdentifier.CppName(unit.Namespace, name, VariableRole.Undefined);
            portInputs.Add(cpp);
            return cpp;
        }

        private static string Resolve(ProcessUnit unit, string symbol)
        {
            for (; unit != null; unit = unit.Parent)
            {
                if (unit.Symbols.TryGetValue(symbol, out var cpp))
                    return cpp;
            }
            return null;
        }

        private string Find(string name, string[] extensions)
        {
            if (files.TryGetValue(name + extensions[0], out var file))
                return file;
            file = searchPaths.Where(Directory.Exists)
                .SelectMany(path => extensions.Select(ext => Directory.EnumerateFiles(path, name + ext, SearchOption.AllDirectories).FirstOrDefault()))
                .FirstOrDefault(f => f != null);
            if (file == null)
            {
                throw new GUIFriendlyException(new CallemexError { Code = CallemexError.FileNotFound, MessageArgs = new object[] { name } }.Error().Trim(), "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode)
                {
                    Data = { [ExDataKey.File] = name }
                };
            }
            return files[name + extensions[0]] = file;
        }
    }
}
