/*
 * Turns the loaded units' code into model XML in a fixed order. The code is converted to model
 * code, every assigned name is declared, pipe ends are aliased to the names they carry, inputs no
 * pipe feeds get zero-valued variables, and each block section is sorted and written as C++. Alias
 * must follow every declaration, since it maps only to declared names, and sorting reads the
 * finished alias map. A cancel flag found set after conversion stops before any file is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ProcessCodeTranslator.Events;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;
using SumoModelTranslator.Utilities;
using Utl;

namespace ProcessCodeTranslator
{
    public partial class Translator
    {
        /// <summary>
        /// Blocks are written in this order; a block that is not listed gets index 9, after all
        /// listed ones, and the stable OrderBy keeps such blocks in the order they are enumerated.
        /// </summary>
        private static readonly string[] BlockOrder = { "LoadBlock", "ZeroTime", "Equilibrium", "Integrated", "Algebraic", "DataComm", "Final", "Event", "StateEvent" };

        /// <summary>
        /// Writes the model XML of the loaded plant:
        /// &lt;model&gt;&lt;variabledefinitions&gt; one &lt;variable cname role datatype [value unit
        /// dimension dependsOn symbol]&gt; with its &lt;alias cname role datatype/&gt;s for each variable the code
        /// assigns &lt;/variabledefinitions&gt;&lt;codeblocks&gt;&lt;block name&gt;&lt;blocksection
        /// id&gt;[&lt;solver&gt;&lt;output symbol target/&gt;...]&lt;code&gt;C++&lt;/code&gt;...
        /// &lt;/codeblocks&gt;&lt;/model&gt;. A name read through a pipe is an alias of the name
        /// the other end assigns; one no pipe feeds is a variable of its own, 0.
        /// </summary>
        public void SerializeToXml(string fileName, SerializeOptions options, Dictionary<string, ISet<string>> controlVariables)
        {
            int converted = 0;
            // Each unit's model-code event advances the count, so with 4 unit groups the events
            // report 1/4 to 4/4; Math.Max keeps the total at least 1 when there are none.
            Action<ModelCodeCreateEvent> onUnit = e => EventAggregator.Instance.Publish(new ModelCodeProgressEvent { Progress = ++converted, TotalCount = Math.Max(1, unitCode.GroupCount) });
            EventAggregator.Instance.Subscribe(onUnit);
            try
            {
                CALLEMEX.Convert.ToModelCode(unitCode, plant);
            }
            finally
            {
                // Unsubscribing in finally keeps a failed conversion from leaving this handler on
                // the shared aggregator, where later runs would still bump this counter.
                EventAggregator.Instance.Unsubscribe(onUnit);
            }
            if (IsXmlGenerationCanceled)
                return;

            // Each block section keeps only the codes located in it, and a section left empty
            // stays only when a solver is registered for it.
            var container = plant.ModelCodeContainer;
            // Code moved to another location (state events) stays listed where it was added.
            var sections = container.ModelCodeCont
                .OrderBy(b => Array.IndexOf(BlockOrder, b.Key) is int i && i >= 0 ? i : BlockOrder.Length)
                .SelectMany(b => b.Value.Select(s => (Block: b.Key, Section: s.Key, Codes: s.Value.Where(c => c.CodeLocation.Block == b.Key && c.CodeLocation.Section == s.Key).ToList())))
                .Where(s => s.Codes.Count > 0 || container.Solvers.ContainsKey((s.Block, s.Section)))
                .ToList();

            // Keyed by C++ name: the first code that assigns a name declares it, and later ones
            // are skipped.
            var variables = new Dictionary<string, XElement>();
            foreach (var code in sections.SelectMany(s => s.Codes))
                Declare(variables, code, options);
            var aliases = Alias(variables);
            // Only inputs that are neither declared nor aliased reach here, such as a port input
            // no pipe feeds, so they never replace a real declaration.
            foreach (var input in portInputs.Where(i => !variables.ContainsKey(i) && !aliases.ContainsKey(i)))
            {
                if (!options.HasFlag(SerializeOptions.IgnoreUnConnectedPorts))
                    logger?.LogInfo("CALLEMEX", "Not connected: " + input);
                variables[input] = new XElement("variable", new XAttribute("cname", input), new XAttribute("role", VariableRole.Algebraic), new XAttribute("datatype", "REAL"), new XAttribute("value", "0"));
            }
            foreach (var alias in aliases)
            {
                // Alias maps only to names it found in variables, so this lookup finds the target,
                // whose role and datatype the alias repeats.
                var variable = variables[alias.Value];
                variable.Add(new XElement("alias", new XAttribute("cname", alias.Key), variable.Attribute("role"), variable.Attribute("datatype")));
            }
            // An array's size is the value of its dimension variable, when that is a number.
            foreach (var dimension in variables.Values.Select(v => v.Attribute("dimension")).Where(d => d != null))
            {
                // For example, a dimension "N" whose variable has value "5" becomes "5"; a
                // dimension variable without a value keeps the name.
                if (variables.TryGetValue(dimension.Value, out var size) && size.Attribute("value") != null)
                    dimension.Value = size.Attribute("value").Value;
            }

            var blocks = new XElement("codeblocks");
            int written = 0;
            foreach (var block in sections.GroupBy(s => s.Block))
            {
                var blockElement = new XElement("block", new XAttribute("name", block.Key));
                foreach (var section in block)
                {
                    // Sorting looks names up through the aliases, so a read through a pipe is
                    // ordered as a read of the variable the other end assigns.
                    var codes = NoSort ? section.Codes : ModelCodeSorting.Sort(section.Codes, n => aliases.TryGetValue(n, out var v) ? v : n);
                    var cpp = new StringBuilder();
                    foreach (var code in codes)
                        code.ToCPPString(ref cpp);
                    object content = new XElement("code", cpp.ToString());
                    // A section with solver entries wraps its code after one output element per
                    // solved variable.
                    if (container.Solvers.TryGetValue((section.Block, section.Section), out var entries))
                        content = new XElement("solver", entries.SelectMany(SolverOutputs), content);
                    blockElement.Add(new XElement("blocksection", new XAttribute("id", section.Section), content));
                    EventAggregator.Instance.Publish(new XmlProgressEvent { Progress = ++written, TotalCount = sections.Count });
                }
                blocks.Add(blockElement);
            }
            new XDocument(new XElement("model", new XElement("variabledefinitions", variables.Values), blocks)).Save(fileName);
            // The finish event is published only after the file is saved.
            EventAggregator.Instance.Publish(new XmlEvent());
        }

        private static void Declare(Dictionary<string, XElement> variables, ISortableModelCode code, SerializeOptions options)
        {
            // Blocks are flattened recursively, skipping null entries, so every assignment inside
            // them is declared.
            if (code is ModelCodeBlock block)
            {
                foreach (var inner in block.ModelCodes.Where(c => c != null))
                    Declare(variables, inner, options);
                return;
            }
            // Only a parameter-role ModelCode passes its right-hand side as a value, and every
            // name it assigns gets that same text.
            var value = code is ModelCode modelCode && modelCode.IsParamRole ? modelCode.RightHandSide.RightHandSideString : null;
            foreach (var id in code.GetLHSIdentifiers())
                Declare(variables, id, value, options);
        }

        /// <summary>
        /// The first assignment declares a variable; a derivative also declares its state variable,
        /// which depends on it.
        /// </summary>
        private static void Declare(Dictionary<string, XElement> variables, TypedIdentifier id, string value, SerializeOptions options)
        {
            if (variables.ContainsKey(id.CPPVariableName))
                return;
            var role = id.Role;
            // The state variable is declared before the derivative, with no unit, so its element
            // exists first and any later assignment to it is skipped.
            if (role == VariableRole.Derivative || role == VariableRole.AccumulatedDerivative)
                Declare(variables, new TypedIdentifier(id.Symbol, id.Rules, id.NamespaceProvider, role == VariableRole.Derivative ? VariableRole.StateVariable : VariableRole.AccumulatedStateVariable, null), null, options);
            var variable = new XElement("variable", new XAttribute("cname", id.CPPVariableName), new XAttribute("role", role), new XAttribute("datatype", id.DataType));
            if (role == VariableRole.StateVariable || role == VariableRole.AccumulatedStateVariable)
                variable.Add(new XAttribute("dependsOn", new TypedIdentifier(id.Symbol, id.Rules, id.NamespaceProvider, role == VariableRole.StateVariable ? VariableRole.Derivative : VariableRole.AccumulatedDerivative, id.Unit).CPPVariableName));
            // A number parsed in the invariant culture is kept as written; otherwise a value read
            // as a boolean becomes 1 or 0, and anything else gives no value attribute.
            if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                variable.Add(new XAttribute("value", value));
            else if (value.ToBooly() is bool flag)
                variable.Add(new XAttribute("value", flag ? "1" : "0"));
            // Attribute returns null for an empty value and XElement.Add ignores null, so unit,
            // dimension and symbol appear only when set.
            variable.Add(Attribute("unit", id.Unit), Attribute("dimension", id.Dimension), options.HasFlag(SerializeOptions.WriteSymbols) ? Attribute("symbol", id.Symbol) : null);
            variables[id.CPPVariableName] = variable;
        }

        private static XAttribute Attribute(string name, string value) => string.IsNullOrEmpty(value) ? null : new XAttribute(name, value);

        private static IEnumerable<XElement> SolverOutputs(SolverEntry entry)
        {
            // There is one output per assigned name, typed "RealArray" for REALARRAY and "Real"
            // otherwise; target, value, minimum and maximum are left out when empty or when the
            // entry has no configuration.
            return entry.Code.GetLHSIdentifiers().Select(id => new XElement("output",
                new XAttribute("symbol", (id.DataType == "REALARRAY" ? "RealArray " : "Real ") + id.CPPVariableName),
                Attribute("target", entry.Target), Attribute("value", entry.Configuration?.Value),
                Attribute("minimum", entry.Configuration?.Minimum), Attribute("maximum", entry.Configuration?.Maximum)));
        }

        /// <summary>
        /// For each pipe "Symbol | From | To" ("P1", "R1..out", "R2..in") of each unit: a name read
        /// through one port that the other port's unit assigns is an alias of it, and so is the
        /// pipe's own name of each variable the From port assigns ("P1__Q" of "R1__out__Q").
        /// </summary>
        private Dictionary<string, string> Alias(Dictionary<string, XElement> variables)
        {
            // Maps an alias C++ name to the declared name it stands for; a later pipe that maps
            // the same name replaces the earlier entry.
            var aliases = new Dictionary<string, string>();
            int done = 0;
            foreach (var unit in units)
            {
                foreach (var pipe in unit.InternalConnections ?? new List<ProcessCodeReader.SumoCode>())
                {
                    // These are the prefixes of both pipe ends in the unit's namespace; a missing
                    // From or To is read as an empty name.
                    var from = TypedIdentifier.CppName(unit.Namespace, pipe.GetProperty("From") ?? "", VariableRole.Undefined) + Constants.Decoration.CppSeparator;
                    var to = TypedIdentifier.CppName(unit.Namespace, pipe.GetProperty("To") ?? "", VariableRole.Undefined) + Constants.Decoration.CppSeparator;
                    foreach (var input in portInputs.Where(i => !variables.ContainsKey(i)))
                    {
                        // As in the summary, "R2__in__Q" maps to "R1__out__Q" when that name is
                        // declared; the To side is checked first, and the From side only when that
                        // fails.
                        if (input.StartsWith(to) && variables.ContainsKey(from + input.Substring(to.Length)))
                            aliases[input] = from + input.Substring(to.Length);
                        else if (input.StartsWith(from) && variables.ContainsKey(to + input.Substring(from.Length)))
                            aliases[input] = to + input.Substring(from.Length);
                    }
                    // The pipe's own names ("Pipe1__Q") are those its From port assigns.
                    var own = TypedIdentifier.CppName(unit.Namespace, pipe.GetProperty("Symbol") ?? "", VariableRole.Undefined) + Constants.Decoration.CppSeparator;
                    // A pipe name that is already declared as a variable keeps its declaration
                    // instead of becoming an alias.
                    foreach (var output in variables.Keys.Where(v => v.StartsWith(from) && !variables.ContainsKey(own + v.Substring(from.Length))))
                        aliases[own + output.Substring(from.Length)] = output;
                }
                EventAggregator.Instance.Publish(new AliasingProgressEvent { Progress = ++done, TotalCount = units.Count });
            }
            EventAggregator.Instance.Publish(new AliasingEvent());
            return aliases;
        }
    }
}
