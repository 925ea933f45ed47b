using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Sumo.Plugins.PRITAVIK
{
    /// <summary>
    /// A fixed value imported into a model or unit parameter (ArrayIndex -1 for the whole value),
    /// with the value it replaced, so that clearing can restore it.
    /// </summary>
    class StaticInputModificationEntry
    {
        public string Key { get; set; }
        public ProcUnit ProcessUnit { get; set; }
        public Model Model { get; set; }
        public Parameter Parameter { get; set; }
        public int ArrayIndex { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            ProjectXmlHelper.StartXmlTag(tab, sbuilder, "StaticInputModificationEntry");
            sbuilder.AddXmlParam("Key", Key);
            sbuilder.AddXmlParam("Unit", ProcessUnit == null ? "" : ProcessUnit.Name);
            sbuilder.AddXmlParam("Model", Model == null ? "false" : "true");
            sbuilder.AddXmlParam("Parameter", Parameter.Symbol);
            sbuilder.AddXmlParam("ArrayIndex", ArrayIndex.ToString());
            sbuilder.AddXmlParam("OldValue", OldValue);
            sbuilder.AddXmlParam("NewValue", NewValue);
            sbuilder.Append("/>\n");
        }

        /// <summary>
        /// A unit's copy of a model parameter was saved with the plant and keeps the imported value;
        /// other parameters are looked up as the import does.
        /// </summary>
        public void FromXml(XmlNode node, WorkingTable plant, PRITAVIKMain main)
        {
            Key = node.ReadParamString("Key", "");
            string unit = node.ReadParamString("Unit", "");
            ProcessUnit = plant.Units.Values.FirstOrDefault(u => unit != "" && u.Name == unit);
            Model = ProjectXmlHelper.ReadParamBool(node, "Model", false) ? plant.GlobalModel : null;
            ArrayIndex = node.ReadParamInt("ArrayIndex", -1);
            OldValue = node.ReadParamString("OldValue", "");
            NewValue = node.ReadParamString("NewValue", "");
            string symbol = node.ReadParamString("Parameter", "");
            if (Model != null && ProcessUnit != null && Model.Parameters.ParameterBySymbol.TryGetValue(symbol, out Parameter orig)
                && ProcessUnit.CustomParameters.TryGetValue(orig, out Parameter custom))
                Parameter = custom;
            else
                main.SetParameterForEntry(this, symbol);
        }
    }

    /// <summary>
    /// The time rows of one input file, which become one plant input table.
    /// </summary>
    class DynamicTableEntry
    {
        private readonly string _name;
        private readonly BasicProject _project;

        public DynamicTableEntry(string name, BasicProject project)
        {
            _name = name;
            _project = project;
        }

        public List<double> Times { get; } = new List<double>();
        /// <summary>
        /// The unit of Times, from the file's unit row.
        /// </summary>
        public string TimeUnit { get; set; }
        public List<DynamicInputEntry> Columns { get; } = new List<DynamicInputEntry>();
        public InputDataTable DataTable { get; private set; }

        /// <summary>
        /// Builds the input table as a table pasted on the plant: the headers as in the file, the
        /// values in the parameters' native units.
        /// </summary>
        public void InitializeDataTable()
        {
            var tsv = new StringBuilder("Time");
            foreach (var column in Columns)
                tsv.Append('\t').Append(column.FullName);
            tsv.Append('\n').Append(TimeUnit);
            foreach (var column in Columns)
                tsv.Append('\t').Append(column.Parameter.Unit);
            for (int i = 0; i < Times.Count; i++)
            {
                tsv.Append('\n').Append(SumoConverter.ToString(Times[i]));
                foreach (var column in Columns)
                    tsv.Append('\t').Append(SumoConverter.ToString(column.Values[i]));
            }
            DataTable = new InputDataTable(_project) { Name = _name };
            if (!DataTable.PastedData(tsv.ToString(), true, _project.Plant.Plantwide))
                throw new FormatException(_name + ": " + LanguageSupport.Instance().Translate(DataTable.LastError));
        }
    }

    /// <summary>
    /// One parameter column of an input file's time rows, in native units.
    /// </summary>
    class DynamicInputEntry
    {
        public DynamicTableEntry Owner { get; set; }
        public Parameter Parameter { get; set; }
        public string FullName { get; set; }
        public List<double> Values { get; } = new List<double>();
    }

    /// <summary>
    /// A measured fixed value of a core variable (one array element, or -1 for a scalar).
    /// </summary>
    class StaticOutputEntry
    {
        public string CoreName { get; set; }
        public int ArrayIndex { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A measured series of a core variable: (time, value in native units) pairs.
    /// </summary>
    class DynamicOutputEntry
    {
        public string CoreName { get; set; }
        public int ArrayIndex { get; set; }
        public List<KeyValuePair<double, double>> TimedValues { get; } = new List<KeyValuePair<double, double>>();
    }
}
