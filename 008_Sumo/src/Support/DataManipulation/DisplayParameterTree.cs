using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using AlriBex.Support;
using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// One node of a display tree: a folder (category, unit, port, table) or a variable of the
    /// engine, named by FullName.
    /// </summary>
    class DisplayTreeNode : ITreePosition
    {
        public List<DisplayTreeNode> Children { get; } = new List<DisplayTreeNode>();
        public DisplayTreeNode Parent { get; set; }
        /// <summary>
        /// Set on variables the loaded model holds.
        /// </summary>
        public bool Alive { get; set; }
        public DisplayNodeType Category { get; set; }
        public int Decimals { get; set; } = 3;
        public string FormattedName { get; set; } = "";
        public string FullName { get; set; } = "";
        public string Symbol { get; set; } = "";
        /// <summary>
        /// The symbol as the process code writes it; the index of an array element.
        /// </summary>
        public string OriginalName { get; set; } = "";
        public IImageWrapper Image { get; set; }
        public object Tag { get; set; }
        public Rule Rule { get; set; } = new Rule();

        public string GetText() => string.IsNullOrWhiteSpace(FormattedName) ? FullName : FormattedName;

        /// <summary>
        /// Positions are folders, so variables are not offered.
        /// </summary>
        public List<ITreePosition> GetChildren() => Children.Where(c => c.Children.Count > 0).Cast<ITreePosition>().ToList();
        public ITreePosition GetParent() => Parent;
        public IImageWrapper GetImage() => Image ?? new ImageWrapper(ImageCache.OSetupDirectory);

        public override string ToString() => GetText();

        internal DisplayTreeNode Add(DisplayNodeType category, string name, string fullname = "")
        {
            var node = new DisplayTreeNode { Category = category, FormattedName = name, FullName = fullname, Parent = this };
            Children.Add(node);
            return node;
        }
    }

    /// <summary>
    /// The variables of the plant as a tree: from the plant's units, their ports and tables
    /// (FillInfo, then Finalize against the loaded model), or from the model's own names
    /// (FillRawInfo). QuickJump finds the node of a unit by its id and of a port by "id/port".
    /// </summary>
    class DisplayParameterTree
    {
        private ProtoEngine _engine;

        public DisplayTreeNode Root { get; } = new DisplayTreeNode { Category = DisplayNodeType.MajorCategory };
        public Dictionary<string, DisplayTreeNode> QuickJump { get; } = new Dictionary<string, DisplayTreeNode>();
        /// <summary>
        /// Raw trees name their variables as the model does (FormattedName, given from the
        /// parameters) instead of by their plain symbol.
        /// </summary>
        public bool DefineVariableNames { get; set; }

        /// <summary>
        /// Plant, then the plant-wide parameter tables and code, and one node per unit with its ports
        /// and tables: its parameter tables and the tables of its Display and Code sheets.
        /// </summary>
        public void FillInfo()
        {
            WorkingTable table = GSE.WorkingTable;
            Root.Children.Clear();
            QuickJump.Clear();
            var plant = Root.Add(DisplayNodeType.ProcUnit, table.PlantInstanceName);
            plant.Tag = table.Plantwide;
            QuickJump[table.Plantwide.Identifier.ToString()] = plant;
            foreach (var pu in table.Units.Values.Where(u => u.Identifier < 0).OrderByDescending(u => u.Identifier))
            {
                AddParameterTables(plant, pu);
                if (pu.Code.CodeBySymbol.Count == 0)
                    continue;
                var node = plant.Add(DisplayNodeType.Table, LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_DISPLAYTREE_PLANTWIDE"));
                foreach (var cp in pu.Code.CodeBySymbol.Values)
                    AddLeaf(node, cp.Symbol, cp.Symbol, pu, 3, new Rule(), cp.Symbol);
            }

            foreach (var pu in table.Units.Values.Where(u => u.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(u)).OrderBy(u => u.VisibleName))
            {
                var unit = plant.Add(DisplayNodeType.ProcUnit, pu.VisibleName, HumanToAsciiConversion.SumoName(pu));
                unit.Tag = pu;
                QuickJump[pu.Identifier.ToString()] = unit;
                var ports = new Dictionary<string, DisplayTreeNode>();
                foreach (var conn in pu.Connectors)
                {
                    var port = unit.Add(DisplayNodeType.Port, conn.TranslatedName);
                    port.Tag = conn;
                    ports[conn.OriginalName] = port;
                    QuickJump[pu.Identifier + "/" + conn.OriginalName] = port;
                }
                AddUnitTables(unit, pu, ports);
            }
        }

        private void AddUnitTables(DisplayTreeNode parent, ProcUnit pu, Dictionary<string, DisplayTreeNode> ports)
        {
            AddParameterTables(parent, pu);
            try
            {
                AddDisplayTables(parent, GSE.UnitExpander.GetSheet(GSE.WorkingTable, pu, "Display").ToList(), pu, ports);
                AddDisplayTables(parent, GSE.UnitExpander.GetSheet(GSE.WorkingTable, pu, "Code").ToList(), pu, null);
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
        }

        private void AddParameterTables(DisplayTreeNode parent, ProcUnit pu)
        {
            foreach (var pt in pu.Parameters.Tables)
            {
                var node = parent.Add(DisplayNodeType.Table, pt.TranslatedName);
                foreach (var p in pt.Rows.Where(p => !p.Disabled))
                {
                    var leaf = AddLeaf(node, p.Symbol, p.Name, pu, p.Decimals, p.Rule, p.Symbol);
                    leaf.FullName = string.IsNullOrEmpty(p.SumoName) ? EngineName(pu, p.Symbol, true) : p.SumoName;
                }
            }
        }

        /// <summary>
        /// The model's name of a unit's variable; a port's variable "out.Q" is "...__out__Q".
        /// </summary>
        private static string EngineName(ProcUnit pu, string symbol, bool param = false)
        {
            return HumanToAsciiConversion.SumoName(pu, symbol.Replace("[]", "").Replace(".", "__"), param);
        }

        /// <summary>
        /// Adds a variable under parent. Its model name is made from the unit and sumoName, or is
        /// sumoName itself when there is no unit.
        /// </summary>
        public DisplayTreeNode AddLeaf(DisplayTreeNode parent, string symbol, string name, ProcUnit unit, int decimals, Rule rule, string sumoName)
        {
            var leaf = parent.Add(DisplayNodeType.Variable, string.IsNullOrEmpty(name) ? symbol : name,
                unit != null ? EngineName(unit, sumoName) : sumoName);
            leaf.Symbol = symbol;
            leaf.OriginalName = symbol;
            leaf.Decimals = decimals;
            leaf.Rule = rule ?? new Rule();
            leaf.Tag = unit;
            return leaf;
        }

        /// <summary>
        /// One table per "$name" of the rows (Symbol, Name, Rule, Decimals) under parent, or under
        /// the port its "$info" Location names when ports are given.
        /// </summary>
        public void AddDisplayTables(DisplayTreeNode parent, List<SumoCode> rows, ProcUnit unit, Dictionary<string, DisplayTreeNode> ports)
        {
            var tables = new Dictionary<string, DisplayTreeNode>();
            foreach (var row in rows)
            {
                string name = row.GetProperty("$name") ?? "";
                var owner = parent;
                string location = row.GetProperty("$info") ?? "";
                if (ports != null && location.StartsWith("Location(") && ports.TryGetValue(location.Substring(9).TrimEnd(')'), out var port))
                    owner = port;
                if (!tables.TryGetValue(location + "\n" + name, out var node))
                    tables[location + "\n" + name] = node = owner.Add(DisplayNodeType.Table, LanguageSupport.Instance().TranslateEntryWithDefault(name, name));

                string symbol = row.GetProperty("Symbol");
                if (string.IsNullOrEmpty(symbol))
                    continue;
                var rule = new Rule();
                if (!string.IsNullOrEmpty(row.GetProperty("Rule")))
                    rule.ParseRules(row.GetProperty("Rule"));
                AddLeaf(node, symbol, row.GetProperty("Name"), unit, SumoConverter.ToInt(row.GetProperty("Decimals"), 3), rule, symbol);
            }
        }

        /// <summary>
        /// Keeps the variables the loaded model holds (and nodes set Alive by hand), drops tables
        /// left empty and adds the elements of array variables.
        /// </summary>
        public void Finalize(ProtoEngine engine)
        {
            _engine = engine;
            FinalizeRec(Root, engine.Variables ?? new Dictionary<string, Variable>());
        }

        private static void FinalizeRec(DisplayTreeNode node, Dictionary<string, Variable> variables)
        {
            foreach (var ch in node.Children.ToList())
            {
                if (ch.Category == DisplayNodeType.Variable)
                {
                    // A parameter listed by its plain symbol is held in the parameter namespace.
                    int last = ch.FullName.LastIndexOf("__");
                    string param = last < 0 ? "" : ch.FullName.Substring(0, last) + "__param" + ch.FullName.Substring(last);
                    if (!variables.ContainsKey(ch.FullName) && variables.ContainsKey(param))
                        ch.FullName = param;
                    ch.Alive |= variables.ContainsKey(ch.FullName);
                    if (!ch.Alive)
                        node.Children.Remove(ch);
                    else if (variables.TryGetValue(ch.FullName, out var v))
                        UpdateArray(ch, v);
                    continue;
                }
                FinalizeRec(ch, variables);
                if (ch.Category == DisplayNodeType.Table && ch.Children.Count == 0)
                    node.Children.Remove(ch);
            }
        }

        /// <summary>
        /// One node per name part of the model's variables ("Sumo__Plant__R1__V"); unit and port
        /// parts are found by QuickJump.
        /// </summary>
        public void FillRawInfo(ProtoEngine engine)
        {
            _engine = engine;
            Root.Children.Clear();
            QuickJump.Clear();
            var units = new Dictionary<string, object>();
            foreach (var pu in GSE.WorkingTable.Units.Values.Where(u => u.Identifier >= 0))
            {
                units[HumanToAsciiConversion.SumoName(pu)] = pu;
                foreach (var conn in pu.Connectors)
                    units[HumanToAsciiConversion.SumoName(pu) + "__" + conn.OriginalName] = conn;
            }

            var folders = new Dictionary<string, DisplayTreeNode>();
            foreach (var v in (engine.Variables ?? new Dictionary<string, Variable>()).Values.OrderBy(v => v.FullName))
            {
                var parts = v.FullName.Split(new[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
                var node = Root;
                string path = "";
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    path += (i > 0 ? "__" : "") + parts[i];
                    if (!folders.TryGetValue(path, out var folder))
                    {
                        folders[path] = folder = node.Add(DisplayNodeType.MinorCategory, parts[i], path);
                        if (units.TryGetValue(path, out var owner))
                        {
                            folder.Tag = owner;
                            if (owner is ProcUnit pu)
                            {
                                folder.Category = DisplayNodeType.ProcUnit;
                                QuickJump[pu.Identifier.ToString()] = folder;
                            }
                            else if (owner is Connector conn)
                            {
                                folder.Category = DisplayNodeType.Port;
                                QuickJump[conn.Owner.Identifier + "/" + conn.OriginalName] = folder;
                            }
                        }
                    }
                    node = folder;
                }
                var leaf = node.Add(DisplayNodeType.Variable, DefineVariableNames ? v.FormattedName : v.Name, v.FullName);
                leaf.Symbol = leaf.OriginalName = v.Name;
                leaf.Alive = true;
                if (v.Parameter != null)
                {
                    leaf.Rule = v.Parameter.Rule;
                    leaf.Decimals = v.Parameter.Decimals;
                }
                UpdateArray(leaf, v);
            }
        }

        /// <summary>
        /// Gives every array variable one element node per element of its current size.
        /// </summary>
        public void UpdateArraysRaw()
        {
            if (_engine?.Variables != null)
                UpdateArraysRec(Root, _engine.Variables);
        }

        private static void UpdateArraysRec(DisplayTreeNode node, Dictionary<string, Variable> variables)
        {
            foreach (var ch in node.Children)
            {
                if (ch.Category == DisplayNodeType.Variable && variables.TryGetValue(ch.FullName, out var v))
                    UpdateArray(ch, v);
                else if (ch.Category != DisplayNodeType.Variable)
                    UpdateArraysRec(ch, variables);
            }
        }

        private static void UpdateArray(DisplayTreeNode leaf, Variable v)
        {
            if (v.Type != CType_e.REALARRAY)
                return;
            leaf.Children.Clear();
            int size = v.GetCurrentSize();
            for (int i = 0; i < size; i++)
            {
                var element = leaf.Add(DisplayNodeType.ArrayElement, leaf.GetText() + " #" + (i + 1), leaf.FullName);
                element.Symbol = leaf.Symbol;
                element.OriginalName = i.ToString();
                element.Decimals = leaf.Decimals;
                element.Rule = leaf.Rule;
                element.Alive = true;
            }
        }
    }
}
