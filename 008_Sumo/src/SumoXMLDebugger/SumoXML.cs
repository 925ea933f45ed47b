/*
 * Loads a model XML file into variables, namespaces, blocks and sections, checks the parsed code,
 * and answers variable searches. Load fixes the order: Clear, validate the <model> root,
 * ParseVariableDefinitions (all variables and aliases must exist before code is parsed), then
 * ParseCodeBlocks, which creates every section, parses them all and only then checks them. Finally
 * the debugger block with its 'Warnings' section is appended and unused parameters are reported.
 * Structural errors go through ThrowFatal, which clears state, posts a status and throws
 * NotValidFileException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using AlriBex.Support;
using Sumo.Support.Conversion;

namespace SumoXMLDebugger
{
    class SumoXML
    {
        XmlDocument _xml = new XmlDocument();
        Dictionary<string, SumoVariable> _variables = new Dictionary<string, SumoVariable>();
        Dictionary<string, SumoNamespace> _namespaces = new Dictionary<string, SumoNamespace>();
        Dictionary<string, SumoSection> _sections = new Dictionary<string, SumoSection>();
        List<SumoBlock> _blocks = new List<SumoBlock>();
        SumoNamespace _root = new SumoNamespace();
        /// <summary>
        /// Collects every section's warnings plus unused-parameter warnings; lives in the _debugger
        /// block so they are listed like a section.
        /// </summary>
        SumoSection _allwarnings = new SumoSection();
        SumoBlock _debugger = new SumoBlock();
        /// <summary>
        /// Next TypePos per datatype; advanced only for variables that are not aliases.
        /// </summary>
        Dictionary<string, int> _countByType = new Dictionary<string, int>();
        List<SumoVariable> _stateVariables = new List<SumoVariable>();
        /// <summary>
        /// Running XmlPos counter shared by declared, alias and missing variables.
        /// </summary>
        int _xmlVarCount;
        public Dictionary<string, int> VarStatByRole { get; private set; } = new Dictionary<string, int>();
        public Event<StringEventArgs> UpdateStatus = new Event<StringEventArgs>(true);
        /// <summary>
        /// Screen rectangles of drawn variable text, filled by SumoTextEntry.Paint for hit testing;
        /// a later registration at the same rectangle replaces the earlier one.
        /// </summary>
        public Dictionary<RectangleF, SumoVariable> Regs = new Dictionary<RectangleF, SumoVariable>();
        /// <summary>
        /// One SumoTextEntry per distinct text; the variable passed the first time a string is
        /// added stays linked for later calls.
        /// </summary>
        public Dictionary<string, SumoTextEntry> Strings = new Dictionary<string, SumoTextEntry>();

        public Dictionary<string, SumoNamespace> Namespaces { get { return _namespaces; } }
        public SumoNamespace Root { get { return _root; } }
        public List<SumoBlock> Blocks { get { return _blocks; } }
        public Dictionary<string, SumoSection> Sections { get { return _sections; } }
        public Dictionary<string, SumoVariable> Variables { get { return _variables; } }
        void Event_UpdateStatus(string msg) { UpdateStatus.Invoke(this, new StringEventArgs(msg)); }

        /// <summary>
        /// Resets model state but keeps the _root, _debugger and _allwarnings objects, relinking
        /// the warnings section into the debugger block; Load adds _debugger to _blocks at the end.
        /// </summary>
        void Clear()
        {
            _variables.Clear();
            _stateVariables.Clear();
            _namespaces.Clear();
            _sections.Clear();
            _blocks.Clear();
            _countByType.Clear();
            VarStatByRole.Clear();
            _root.Children.Clear();
            _xmlVarCount = 0;
            Strings.Clear();

            _debugger.Name = "SumoXMLDebugger";
            _debugger.SumoXML = this;
            _debugger.Sections.Clear();
            _debugger.Sections.Add(_allwarnings);
            _allwarnings.Errors.Clear();
            _allwarnings.Name = "Warnings";
            _allwarnings.Block = _debugger;
        }
        public void Register(RectangleF rect, SumoVariable var)
        {
            Regs[rect] = var;
        }
        /// <summary>
        /// Empty or null text is stored as a single space so it still gets a measurable entry.
        /// </summary>
        public SumoTextEntry AddText(string str, SumoVariable var)
        {
            if (string.IsNullOrEmpty(str))
            {
                str = " ";
            }
            if (!Strings.ContainsKey(str))
            {
                Strings[str] = new SumoTextEntry(str, var);

            }
            return Strings[str];
        }
        /// <summary>
        /// Callers rely on the throw: code after a ThrowFatal call does not run.
        /// </summary>
        void ThrowFatal(string msg)
        {
            Clear();
            Event_UpdateStatus("Error: " + msg);
            throw new NotValidFileException(msg);
        }
        /// <summary>
        /// Keyed by full path, so 'A__B' and 'C__B' are separate nodes even though both are named
        /// B.
        /// </summary>
        SumoNamespace CheckNamespace(string name, string fullname, SumoNamespace parent)
        {
            if (_namespaces.ContainsKey(fullname))
            {
                return _namespaces[fullname];
            }
            var newns = new SumoNamespace();
            newns.FullName = fullname;
            newns.Name = name;
            newns.Parent = parent;
            parent.Children.Add(newns);
            _namespaces[fullname] = newns;
            return newns;
        }
        private static string[] _nsdelimit = new string[] { "__" };
        /// <summary>
        /// Reads cname, role and datatype from the node and creates a variable; orig is non-null
        /// for an alias, which then points AliasedTo at it, shares its TypePos and RolePos and is
        /// appended to orig.Aliases. Names split on '__' into namespaces, e.g. 'Sumo__pump__speed'
        /// lands under Sumo then pump with Name 'speed'; a name without '__' goes to the '?'
        /// namespace. A repeated cname replaces the dictionary entry.
        /// </summary>
        public SumoVariable AddVariable(XmlNode xn, string defaultvalue, SumoVariable orig)
        {
            string cname = xn.Attributes["cname"].Value;
            string role = xn.Attributes["role"].Value;
            string datatype = xn.Attributes["datatype"].Value;

            if (cname == "")
            {
                ThrowFatal("Unnamed variable found");
            }
            string[] names = cname.Split(_nsdelimit, System.StringSplitOptions.None);
            SumoVariable v = new SumoVariable();
            v.AliasedTo = orig;
            if (orig != null)
            {
                orig.Aliases = orig.Aliases + cname + " ";
            }

            v.Name = names[names.Length - 1];
            v.FullName = cname;
            v.DefaultValue = defaultvalue;
            v.DataType = datatype;
            v.Role = role;
            // State variables and derivatives are forced to REALARRAY whatever the datatype
            // attribute says; state variables also need a dependsOn attribute, resolved after all
            // variables are read.
            if (v.Role == "StateVariable")
            {
                v.DataType = "REALARRAY";
                v.SVDependsOn = xn.Attributes["dependsOn"].Value;
                _stateVariables.Add(v);
            }
            if (v.Role == "Derivative")
            {
                v.DataType = "REALARRAY";
            }
            v.XmlPos = _xmlVarCount;
            ++_xmlVarCount;
            
            if (!_countByType.ContainsKey(v.DataType))
                _countByType[v.DataType] = 0;
            // Example: the first two REAL originals get TypePos 0 and 1; an alias of the second
            // also gets 1 and does not advance the counter.
            if (orig == null)
                v.TypePos = _countByType[v.DataType]++;
            else
                v.TypePos = orig.TypePos;

            _variables[cname] = v;

            if (!VarStatByRole.ContainsKey(v.Role))
            {
                VarStatByRole[v.Role] = 0;
            }
            if (orig == null)
            {
                // Derivatives get RolePos -1 here but still advance the count;
                // ParseVariableDefinitions later copies each state variable's RolePos onto the
                // variable named in its dependsOn.
                v.RolePos = (v.Role == "Derivative") ? -1 : VarStatByRole[v.Role];
                VarStatByRole[v.Role]++;
            }
            else
                v.RolePos = orig.RolePos;
            

            if (names.Length == 1)
            {
                var ns = CheckNamespace("?", "?", _root);
                v.Parent = ns;
                ns.Variables.Add(v);
                
            } else
            {
                // Builds prefixes one part at a time: for 'a__b__c' it visits 'a' then 'a__b', so
                // every ancestor node exists before the variable is attached.
                string current_fullname = "";
                SumoNamespace current_parent = _root;
                for (int i = 0; i < names.Length - 1; ++i)
                {
                    current_fullname += names[i];
                    current_parent = CheckNamespace(names[i], current_fullname, current_parent);
                    current_fullname += "__";
                }
                v.Parent = current_parent;
                current_parent.Variables.Add(v);                
            }
            return v;
        }
        /// <summary>
        /// Creates a placeholder for an undeclared name with role, datatype and default 'MISSING'
        /// and TypePos and RolePos -1, placed in the namespace tree like a declared variable. It
        /// takes an XmlPos but leaves the type and role counters untouched.
        /// </summary>
        public SumoVariable AddMissingVariable(string fullname )
        {
            string role = "MISSING";
            string datatype = "MISSING";
            if (fullname == "")
            {
                ThrowFatal("Unnamed variable found");
            }
            string[] names = fullname.Split(_nsdelimit, System.StringSplitOptions.None);
            SumoVariable v = new SumoVariable();            
            v.Name = names[names.Length - 1];
            v.FullName = fullname;
            v.DefaultValue = "MISSING";
            v.DataType = datatype;
            v.Role = role;
            v.XmlPos = _xmlVarCount;
            ++_xmlVarCount;
            v.TypePos = -1;
            _variables[fullname] = v;
            {
                v.RolePos = -1; 
            }
            if (names.Length == 1)
            {
                var ns = CheckNamespace("?", "?", _root);
                v.Parent = ns;
                ns.Variables.Add(v);

            }
            else
            {
                string current_fullname = "";
                SumoNamespace current_parent = _root;
                for (int i = 0; i < names.Length - 1; ++i)
                {
                    current_fullname += names[i];
                    current_parent = CheckNamespace(names[i], current_fullname, current_parent);
                    current_fullname += "__";
                }
                v.Parent = current_parent;
                current_parent.Variables.Add(v);
            }
            return v;
        }
        /// <summary>
        /// Registers the section under the exact call text 'call_&lt;block&gt;_&lt;id&gt;();',
        /// which ParseLines compares with whole code lines; code is parsed later by ParseSection.
        /// If two sections give the same key the later replaces the earlier here, while both stay
        /// in the block's list.
        /// </summary>
        private void CreateSection(XmlNode node, SumoBlock parent)
        {
            SumoSection section = new SumoSection();
            section.Name = node.Attributes["id"].Value;
            section.Block = parent;
            section.SectionNode = node;
            _sections["call_" + parent.Name + "_" + section.Name + "();"] = section;
            parent.Sections.Add(section);
        }
        /// <summary>
        /// Uses a &lt;code&gt; child of the section or of its &lt;solver&gt;; solver
        /// &lt;input&gt;/&lt;output&gt; symbols, with any 'Real ' or 'RealArray ' prefix removed,
        /// are looked up in the variables dictionary. Inputs and outputs are collected before Init
        /// so ParseLines can turn them into pseudo-equations.
        /// </summary>
        private void ParseSection(SumoSection sect)
        {
            XmlNode code = null;
            foreach (XmlNode c in sect.SectionNode)
            {
                if (c.Name == "code")
                {
                    code = c;
                    break;
                }
                else if (c.Name == "solver")
                {
                    foreach (XmlNode cc in c)
                    {
                        if (cc.Name == "input")
                        {
                            var s = cc.Attributes["symbol"].Value.Replace("Real ", "").Replace("RealArray ", "");
                            sect.Inputs.Add(_variables[s]);
                        }
                        else if (cc.Name == "output")
                        {
                            var s = cc.Attributes["symbol"].Value.Replace("Real ", "").Replace("RealArray ", "");
                            sect.Outputs.Add(_variables[s]);
                        }
                        else if (cc.Name == "code")
                        {
                            code = cc;
                            break;
                        }
                    }
                }
            }
            if (code == null)
            {
                ThrowFatal("No code for section " + sect.Block.Name + "/" + sect.Name);
            }
            sect.Text = code.InnerText;
            sect.CodeNode = code;
            sect.Init();
        }
        /// <summary>
        /// Each child must be a &lt;blocksection&gt;; sections are created in document order.
        /// </summary>
        private void CreateBlock(XmlNode node)
        {
            SumoBlock block = new SumoBlock();
            block.SumoXML = this;
            block.Name = node.Attributes["name"].Value;
            Event_UpdateStatus("Creating " + block.Name + " block");
            _blocks.Add(block);
            foreach (XmlNode c in node)
            {
                if (c.Name == "blocksection")
                {                    
                    CreateSection(c, block);
                } else
                {
                    ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + c.Name);
                }
            }
        }
        /// <summary>
        /// Any exception while reading variables, including a missing attribute or a fatal error
        /// from a nested call, is turned into a single fatal error carrying its message.
        /// </summary>
        void ParseVariableDefinitions(XmlNode variabledefinitions)
        {
            Event_UpdateStatus("Parsing Variable Definitons");
            try
            {
                foreach (XmlNode c in variabledefinitions)
                {
                    if (c.Name == "variable")
                    {
                        string defaultvalue = ProjectXmlHelper.ReadParamString(c, "value", "N/A");
                        var v = AddVariable(c, defaultvalue, null);
                        ParseVariable(c, v);
                    }
                    else
                    {
                        ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + c.Name);
                    }
                }
            }
            catch (System.Exception e)
            {
                ThrowFatal(e.Message);
            }

            //set dependent variables
            foreach (var v in _stateVariables)
            {
                // A dependsOn name that is not a declared variable is ignored.
                if (_variables.ContainsKey(v.SVDependsOn))
                {
                    _variables[v.SVDependsOn].RolePos = v.RolePos;
                }
            }
        }
        /// <summary>
        /// Only &lt;alias&gt; children are allowed; each alias inherits the original's default
        /// value.
        /// </summary>
        void ParseVariable(XmlNode variabledefinitions, SumoVariable variable)
        {
            try
            {
                foreach (XmlNode node in variabledefinitions)
                {

                    if (node.Name == "alias")
                    {
                        string defaultvalue = variable.DefaultValue;
                        AddVariable(node, defaultvalue, variable);
                    }
                    else
                    {
                        ThrowFatal("Unrecognized XML tag in <variable>: " + node.Name);
                    }
                }
            }
            catch (System.Exception e)
            {
                ThrowFatal(e.Message);
            }
        }
        /// <summary>
        /// Returns the total warning count. Every section is parsed before any is checked, because
        /// Check reads Caller links and dependencies set while parsing other sections; inner
        /// sections are reached through their parents.
        /// </summary>
        int ParseCodeBlocks(XmlNode codeblocks)
        {
            Event_UpdateStatus("Parsing Code Blocks");
            foreach (XmlNode c in codeblocks)
            {
                if (c.Name == "block")
                {
                    CreateBlock(c);
                }
                else
                {
                    ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + c.Name);
                }
            }
            foreach (SumoSection sect in _sections.Values)
            {
                Event_UpdateStatus("Parse section: " + sect.Block.Name + "/" + sect.Name);
                ParseSection(sect);
            }
            int er = 0;
            foreach (SumoSection sect in _sections.Values)
            {
                Event_UpdateStatus("Checking section: " + sect.Block.Name + "/" + sect.Name);
                sect.Check();


                // Each section's Errors already include its inner sections' errors, so those are
                // counted here as well.
                _allwarnings.Errors.AddRange(sect.Errors);
                er += sect.Errors.Count;
            }
            return er;
        }
        /// <summary>
        /// Replaces the contents of result with the items of lst that pass condition, keeping their
        /// order.
        /// </summary>
        void FilterVariables(List<SumoVariable> lst, List<SumoVariable> result,  System.Func<SumoVariable, bool> condition)
        {
            result.Clear();
            foreach (var l1 in lst)
            {
                if (condition(l1))
                {
                    result.Add(l1);
                }
            }

        }
        /// <summary>
        /// Case-sensitive prefix test; on a match arg receives the rest, e.g. 'Role:Parameter'
        /// gives 'Parameter'.
        /// </summary>
        bool IsFilter(string text, string filter, out string arg)
        {
            if (text.StartsWith(filter))
            {
                arg = text.Substring(filter.Length);
                return true;
            }
            arg = "";
            return false;
        }
        /// <summary>
        /// Splits the engine's value string on ';' and returns the largest absolute element;
        /// starting from 0 keeps the result non-negative. Example: '1;-3;2' gives 3.
        /// </summary>
        double MaxValue(string variable)
        {
            string value = Sumo.GSE.Engine.Core.CSumo_Var_Get(variable);
            var values = value.Split(";".ToCharArray());
            double maxnum = 0;
            foreach (var val in values)
            {
                var num = System.Math.Abs(SumoConverter.ToDouble(val));
                maxnum = (num < maxnum) ? maxnum : num;
            }
            return maxnum;
        }
        /// <summary>
        /// Terms separated by '&amp;' are applied in turn, each narrowing the previous result. A
        /// term with prefix Type:, Role:, XmlPos:, TypePos:, RolePos: or AbsHigher: compares that
        /// field; anything else is a regular expression matched against FullName. Example:
        /// 'Role:Parameter &amp; pump' keeps parameters whose full name contains 'pump'. An empty
        /// query returns every variable.
        /// </summary>
        public List<SumoVariable> FindVariable(string regexp)
        {
            if (string.IsNullOrEmpty(regexp))
            { 
                return _variables.Values.ToList();
            }
            var result = new List<SumoVariable>();
            var result2 = _variables.Values.ToList();

            var parts = regexp.Split('&');
            Event_UpdateStatus("Find variable '" + regexp + "'");
               
            

            foreach (var p1 in parts)
            {
                string arg = "";
                var p = p1.Trim();
                if (IsFilter(p, "Type:", out arg))
                {
                    FilterVariables(result2, result, sv => sv.DataType == arg);
                }
                else if (IsFilter(p, "Role:", out arg))
                {
                    FilterVariables(result2, result, sv => sv.Role == arg);
                }
                else if (IsFilter(p, "XmlPos:", out arg))
                {
                    FilterVariables(result2, result, sv => sv.XmlPos.ToString() == arg);
                }
                else if (IsFilter(p, "TypePos:", out arg))
                {
                    FilterVariables(result2, result, sv => sv.TypePos.ToString() == arg);
                }
                else if (IsFilter(p, "RolePos:", out arg))
                {
                    FilterVariables(result2, result, sv => sv.RolePos.ToString() == arg);
                }
                else if (IsFilter(p, "AbsHigher:", out arg))
                {
                    // Keeps non-STRING variables whose largest absolute value is not below d,
                    // querying the engine for each candidate; when d is NaN the comparison is
                    // false, so every non-STRING variable passes.
                    double d = SumoConverter.ToDouble(arg, double.NaN);
                    FilterVariables(result2, result, 
                        sv => (sv.DataType != "STRING" && !(MaxValue(sv.FullName) < d))
                               );
                }
                else
                {
                    Regex rex = new Regex(p);
                    foreach (var v in result2)
                    {                        
                        if (rex.IsMatch(v.FullName))
                        {
                            result.Add(v);
                        }
                    }
                }
                // The surviving list feeds the next term, and result starts fresh.
                result2 = result;
                result = new List<SumoVariable>();
            }
            return result2;

        }
        /// <summary>
        /// Expects the document's last top-level node to be &lt;model&gt; with exactly one
        /// &lt;variabledefinitions&gt; and one &lt;codeblocks&gt; child and nothing else.
        /// </summary>
        public void Load(string path)
        {
            Clear();
            Event_UpdateStatus("Loading XML");
            // With no XmlResolver, external DTDs and entities named in the file are not fetched.
            _xml.XmlResolver = null;
            _xml.Load(path);
            if (_xml.ChildNodes[_xml.ChildNodes.Count - 1].Name != "model")
            {
                ThrowFatal("Not a vaild SumoXML file");
            }
            Event_UpdateStatus("Validating");

            XmlNode model = _xml.ChildNodes[_xml.ChildNodes.Count - 1];
            XmlNode variabledefinitions = null, codeblocks= null;
            foreach (XmlNode c in model.ChildNodes)
            {
                if (c.Name == "variabledefinitions")
                {
                    if (variabledefinitions != null)
                    {
                        ThrowFatal("There is more than one <variabledefinitions>in the file!");
                    }
                    variabledefinitions = c;
                }
                else if (c.Name == "codeblocks")
                {
                    if (codeblocks != null)
                    {
                        ThrowFatal("There is more than one <codeblocks>in the file!");
                    }
                    codeblocks = c;
                }
                else
                {
                    ThrowFatal("Unrecognized XML tag in <model>: " + c.Name);
                }
            }            
            if (variabledefinitions == null)
            {
                ThrowFatal("<variabledefinitions> is missing");
            }
            if (codeblocks == null)
            {
                ThrowFatal("<codeblocks> is missing");
            }
            ParseVariableDefinitions(variabledefinitions);
            int allwarnings = ParseCodeBlocks(codeblocks);
            // Added last so the warnings block comes after the model's own blocks; it is not in
            // Sections, so ParseCodeBlocks never parses or checks it.
            _blocks.Add(_debugger);
            foreach (var v in Variables)
            {
                // Only role 'Parameter' is reported; Unused is cleared in SumoEquation.Parse when
                // the variable is read by an equation that assigns a different variable.
                if (v.Value.Unused && v.Value.Role == "Parameter")
                {
                    allwarnings++;
                    _allwarnings.Errors.Add(SumoSection.SumoWarning(v.Key + " is not used anywhere", _allwarnings ));
                }
            }
            Event_UpdateStatus("Ready - " + allwarnings + " warnings.");
        }

    }
}
