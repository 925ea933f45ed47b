using System.Collections.Generic;
using ProcessCodeReader;
using SumoModelTranslator.Interfaces;

namespace SumoModelTranslator
{
    /// <summary>
    /// The model code of a whole plant, as the process code of its units converts into it.
    /// </summary>
    public class IntegratedModel
    {
        public IntegratedModel()
        {
            ModelCodeContainer = new ModelCodeContainer(this);
        }

        public ModelCodeContainer ModelCodeContainer { get; }

        public bool IsXmlGenerationCanceled { get; set; }

        /// <summary>
        /// Dimension symbols and the expressions that size them.
        /// </summary>
        public Dictionary<string, string> Dimensions { get; } = new Dictionary<string, string>();

        public void AddDimension(string symbol, string expression) => Dimensions[symbol] = expression;
    }

    /// <summary>
    /// One solver setting of a section: the code whose left-hand side it solves for.
    /// </summary>
    public class SolverEntry
    {
        public ISortableModelCode Code;
        public string Target;
        public AlgebraicLoopConfiguration.ConfigurationData Configuration;
    }

    /// <summary>
    /// Model code by block and section, in the order it was added, and the solver settings of
    /// the sections that have them.
    /// </summary>
    public class ModelCodeContainer
    {
        internal ModelCodeContainer(IntegratedModel integratedModel)
        {
            IntegratedModel = integratedModel;
        }

        public IntegratedModel IntegratedModel { get; }

        public Dictionary<string, Dictionary<string, List<ISortableModelCode>>> ModelCodeCont { get; } = new Dictionary<string, Dictionary<string, List<ISortableModelCode>>>();

        public Dictionary<(string Block, string Section), List<SolverEntry>> Solvers { get; } = new Dictionary<(string, string), List<SolverEntry>>();

        public void Add(ISortableModelCode code) => Section(code.CodeLocation.Block, code.CodeLocation.Section).Add(code);

        public void AddAlgebraicLoopConfig(ISortableModelCode code, AlgebraicLoopConfiguration.ConfigurationData configuration)
        {
            AddSolver(code.CodeLocation.Block, configuration.SectionName, new SolverEntry { Code = code, Target = configuration.Target, Configuration = configuration });
        }

        public void AddToSolverConfiguration(string block, string section, ISortableModelCode code, string target)
        {
            AddSolver(block, section, new SolverEntry { Code = code, Target = target });
        }

        private void AddSolver(string block, string section, SolverEntry entry)
        {
            Section(block, section);
            var key = (block, section);
            if (!Solvers.TryGetValue(key, out var entries))
                Solvers[key] = entries = new List<SolverEntry>();
            entries.Add(entry);
        }

        private List<ISortableModelCode> Section(string block, string section)
        {
            if (!ModelCodeCont.TryGetValue(block, out var sections))
                ModelCodeCont[block] = sections = new Dictionary<string, List<ISortableModelCode>>();
            if (!sections.TryGetValue(section, out var codes))
                sections[section] = codes = new List<ISortableModelCode>();
            return codes;
        }
    }

    /// <summary>
    /// A process unit of the plant: its process code tables, set by the caller or read from its
    /// workbook, and the units its structure holds. The root is the plant itself.
    /// </summary>
    public class ProcessUnit
    {
        public string Name { get; set; }

        public ProcessUnit Parent { get; set; }

        /// <summary>
        /// The workbook the tables not set are read from; null when there is none.
        /// </summary>
        public string File { get; set; }

        public string Namespace { get; set; }

        public List<SumoCode> Models { get; private set; }

        public List<SumoCode> Code { get; private set; }

        public List<SumoCode> Parameters { get; private set; }

        public List<SumoCode> InternalConnections { get; private set; }

        public List<SumoCode> Structure { get; private set; }

        /// <summary>
        /// The attributes the parent's structure row sets for this unit.
        /// </summary>
        public List<SumoCode> Attributes { get; } = new List<SumoCode>();

        /// <summary>
        /// The unit's symbols and the C++ names they are declared under.
        /// </summary>
        public Dictionary<string, string> Symbols { get; } = new Dictionary<string, string>();

        public void SetModels(List<SumoCode> models) => Models = models;

        public void SetCode(List<SumoCode> code) => Code = code;

        public void SetParameters(List<SumoCode> parameters) => Parameters = parameters;

        public void SetInternalConnections(List<SumoCode> connections) => InternalConnections = connections;

        public void SetStructure(List<SumoCode> structure) => Structure = structure;
    }
}
