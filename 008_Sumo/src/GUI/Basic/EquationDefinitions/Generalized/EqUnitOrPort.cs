/*
 * Places one process unit, or one connector of a unit, into a general equation as a leaf element
 * bound to a single variable of it. The unit is held only by identifier and resolved through the
 * working table on each call, so every member that uses it first handles the unit being gone.
 * Validation through GetWorkingUnit and CheckUnit looks the variable up in the unit's parameters,
 * its code or the plantwide equation pages. It leaves shared state behind: the tooltip text and
 * the array flags that GetElementCode later reads to decide on a Sum(...) wrapper. Paint records
 * the rectangle used for hit-testing, and ObjectXml and FromXml round-trip the identifier,
 * connector name, parameter and marks.
 */
using Sumo.Logic.Plants;
using System;
using System.Xml;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using System.Collections.Generic;
using System.Drawing;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using System.Drawing.Drawing2D;
using Sumo.Logic.Projects.V1;


namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    internal class EqUnitOrPort : IEqElement
    {
        public IEqElement Parent { get; set; }
        /// <summary>
        /// Variable name as translated by SetParameters; it may end in an index such as "[2]",
        /// which GetElementCode and CheckUnit split off.
        /// </summary>
        private string _param = "";

        /// <summary>
        /// Identifier of the unit, looked up in _table on every use instead of holding the
        /// ProcUnit, so deleting the unit from the plant makes the lookups return null.
        /// </summary>
        private int _unit;
        /// <summary>
        /// Connector name; empty means the element stands for the whole unit rather than one of its
        /// ports.
        /// </summary>
        private string _connector = "";
        public string Connector { get { return _connector; } }
        private Sumo.Logic.Plants.WorkingTable _table;

        public ProcUnit Unit { get { return _table.GetUnitByID(_unit); } }

        public List<IEqMark> Marks { get; private set; }
        /// <summary>
        /// Chooses which pen Paint uses for the connector circle.
        /// </summary>
        public bool MarkableWithSomething { get; set; }
        /// <summary>
        /// When false, CheckUnit skips the code tables and plantwide pages and only parameters can
        /// resolve the variable.
        /// </summary>
        public bool AllowCode { get; set; } = true;

        /// <summary>
        /// Unit visible name, followed by the connector's translated name when a connector is set;
        /// empty when the unit no longer exists.
        /// </summary>
        public string Name
        {
            get
            {
                ProcUnit pu = _table.GetUnitByID(_unit);
                if (pu == null)
                    { return ""; }
                var con = pu.GetConnector(_connector);
                if (con == null)
                    { return pu.VisibleName; }
                return String.Format("{0} {1}", pu.VisibleName, con.TranslatedName);
            }
        }

        /// <summary>
        /// Adds this unit's identifier to the shared set and counts one element, or zero when the
        /// unit is gone.
        /// </summary>
        public int GetElementCount(HashSet<int> units)
        {
            var pu = _table.GetUnitByID(_unit);
            if (pu == null)
            { return 0; }
            else
            {
                units.Add(_unit);
                return 1;
            }
        }

        private GeneralEquation _tab;
        public GeneralEquation Tab { get { return _tab; } }

        /// <summary>
        /// Leaves _unit at its default of zero and the connector empty, so the element is only
        /// bound later, for example by FromXml.
        /// </summary>
        public EqUnitOrPort(BasicProject project, IEqElement parent, GeneralEquation tab)
        {
            Parent = parent;
            _table = project.Plant;
            Marks = new List<IEqMark>();
            MarkableWithSomething = false;
            _tab = tab;
        }

        public EqUnitOrPort(ProcUnit pu, IEqElement parent, GeneralEquation tab)
        {
            Parent = parent;
            _unit = pu.Identifier;
            _table = pu.Parent;
            Marks = new List<IEqMark>();
            MarkableWithSomething = false;
            _tab = tab;
        }

        /// <summary>
        /// Stores the connector by its untranslated OriginalName so lookups stay independent of the
        /// display language.
        /// </summary>
        public EqUnitOrPort(Connector con, IEqElement parent, GeneralEquation tab)
        {
            Parent = parent;
            _unit = con.Owner.Identifier;
            _connector = con.OriginalName;
            _table = con.Owner.Parent;
            Marks = new List<IEqMark>();
            _tab = tab;
        }

        /// <summary>
        /// Returns null both when no connector name is stored and when the unit or its connector
        /// can no longer be found.
        /// </summary>
        public Connector GetConnector()
        {
            if (String.IsNullOrEmpty(_connector))
                { return null; }
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return null; }
            return pu.GetConnector(_connector);
        }

        /// <summary>
        /// Returns an empty string when any attached mark's symbol is in ignoreMarks or the unit is
        /// gone; otherwise it returns the Sumo name of the variable, with any trailing index kept
        /// as written.
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            if (ignoreMarks != null)
            {
                foreach (var m in Marks)
                {
                    if (ignoreMarks.Contains(m.Symbol))
                        { return ""; }
                }
            }
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return ""; }
            string structure;
            string varname;
            string xx;
            // The index part is cut off before name conversion and appended afterwards, e.g.
            // _param "Q[1]" gives structure "[1]" and base name "Q".
            int aapos = _param.LastIndexOf('[');
            if (aapos >= 0)
            {
                structure = _param.Substring(aapos);
                xx = _param.Substring(0, aapos);
            }
            else
            {
                structure = "";
                xx = _param;
            }
            string var;
            // Without a connector the name is built from the unit, otherwise from the connector,
            // so port variables get the connector's naming.
            if (String.IsNullOrEmpty(_connector))
            {
                var = Sumo.Support.Conversion.HumanToAsciiConversion.SumoName(pu, xx, paramns) + structure;
            }
            else
            {
                var = Sumo.Support.Conversion.HumanToAsciiConversion.SumoName(pu.GetConnector(_connector), xx, paramns) + structure;
            }
            // The flags come from the last CheckUnit run, so this depends on a prior IsWorking,
            // GetMeasurementUnit or HasParameter call; an array variable referenced without an
            // index becomes "Sum(name)".
            if (_array && !_isArrayElement)
            {
                return String.Format("Sum({0})", var);
            }
            else {
                return var;
            }
        }

        /// <summary>
        /// Falls back to an 80 by 80 box when the unit is gone, so layout still has a size to
        /// place.
        /// </summary>
        public SizeF GetElementSize()
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return new SizeF(80, 80); }
            return pu.Size;
        }

        public string GetMeasurementUnit()
        {
            string unit;
            GetWorkingUnit(out unit);
            return unit;
        }

        /// <summary>
        /// One variable per element; GetParameter ignores its index for the same reason.
        /// </summary>
        public int GetParameterCount()
        {
            return 1;
        }

        /// <summary>
        /// Runs the full lookup, which also refreshes the tooltip and array flags as a side effect.
        /// </summary>
        public bool IsWorking()
        {
            string unit;
            return GetWorkingUnit(out unit);
        }

        /// <summary>
        /// True only for units whose palette type is Energy; false when the unit is gone.
        /// </summary>
        public bool RequiresEnergy()
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return false; }
            return pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy;
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        public void DropReset()
        {
        }

        /// <summary>
        /// Draws the unit centred horizontally on the slot starting at left, with its marks on top,
        /// and a circle on the connector when one is set.
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return; }
            float cx = left + pu.Size.Width * .5f;
            var options = ProcUnit.PUPaintOptions.ShowName |
                          ProcUnit.PUPaintOptions.Envless;
            // Flags the drawing as erroneous when either the unit itself is invalid or this
            // element's variable does not resolve.
            if (!pu.IsWorking() || !IsWorking())
                { options |= ProcUnit.PUPaintOptions.Errorous; }
            pu.PaintRec(gr, cx, cy, pu.Size.Width, pu.Size.Height, 1f, options);
            var rect = new RectangleF(left, cy - pu.Height * .5f, pu.Size.Width, pu.Size.Height);
            foreach (var m in Marks)
                m.Paint(gr, rect);
            // Stored for GetLeafElementAtPosition, so hit-testing only works after the element has
            // been painted at least once.
            _rect = new RectangleF(left, cy - pu.Size.Height * .5f,
                           pu.Size.Width, pu.Size.Height);
            var paintCon = GetConnector();
            if (paintCon != null)
            {
                // Circle radius of 6 pixels scaled by DPI, centred on the connector's absolute
                // position.
                float dim = 6 * Constants.DPI.DPIScale;
                PointF p = paintCon.GetAbsolutePosition(cx, cy, pu.Size.Width, pu.Size.Height, 0, false, false);
                gr.DrawEllipse(this.MarkableWithSomething ? SumoSettings.EquationColors.Pen_ConnectorMarkable : SumoSettings.EquationColors.Pen_Connector, p.X - dim, p.Y - dim, 2 * dim, 2 * dim);
            }
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
        }

        /// <summary>
        /// Queues one RemoveMarkCommand per attached mark when the removed object is something this
        /// element depends on, so the marks can be undone along with it.
        /// </summary>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            if (IsDependent(o))
            {
                foreach (var m in Marks)
                {
                    lst.Add(new RemoveMarkCommand(_table.Project, this, m.Prototype, _tab));
                }
            }
        }

        /// <summary>
        /// A missing unit always counts as dependent; otherwise the object must be this element,
        /// its unit, or its own connector.
        /// </summary>
        public bool IsDependent(object o)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                { return true; }
            if (!String.IsNullOrEmpty(_connector))
            {
                var con = pu.GetConnector(_connector);
                if (con == o)
                    { return true; }
            }
            return pu == o || o == this;
        }

        /// <summary>
        /// Only the first argument is used; it is translated with "_" as the replacement, which
        /// keeps a trailing array index.
        /// </summary>
        public void SetParameters(params string[] args)
        {
            _param = Support.Conversion.HumanToAsciiConversion.TranslateWithPotentialArray(args[0], "_");
        }


        public string GetParameter(int index)
        {
            return _param;
        }

        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        /// <summary>
        /// Leaf element: it has no children, so only its own last painted rectangle is tested.
        /// </summary>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            if (_rect.Contains(x, y))
            { 
                return this;
            }
            return null;
        }

        /// <summary>
        /// Text set by the last validation run; empty when that run succeeded.
        /// </summary>
        public string GetTooltip()
        {
            return _tooltip;
        }

        /// <summary>
        /// Checks parameters only, skipping code, and rejects static parameters; the matched
        /// measurement unit is returned through unit.
        /// </summary>
        public bool HasParameter(string param, out string unit)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            unit = "";
            if (pu == null)
                { return false; }
            return CheckUnit(pu, param, out unit, true, false, false);
        }

        /// <summary>
        /// Stays empty until Paint runs, so hit-tests before the first paint find nothing.
        /// </summary>
        private RectangleF _rect = new RectangleF(0, 0, 0, 0);
        private string _tooltip = "";



        /// <summary>
        /// Resolves this element's variable and its measurement unit, resetting the tooltip first
        /// so a success leaves no stale error.
        /// </summary>
        private bool GetWorkingUnit(out string unit)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            unit = "";
            _tooltip = "";
            if (pu == null)
                { return false; }
            if (!String.IsNullOrEmpty(_connector))
            {
                // Port variables are stored on the unit as "<connector>__<param>", e.g. connector
                // "in" and param "Q" give "in__Q".
                if (!CheckUnit(pu, _connector + "__" + _param, out unit, true, true, true))
                {
                    var con = pu.GetConnector(_connector);
                    if (con != null)
                    {
                        // If the port itself lacks the variable, the unit across the first pipe is
                        // asked for its own "<otherconnector>__<param>" symbol instead, so a
                        // variable can be read from the connected neighbour.
                        if (con.Pipes.Count > 0)
                        {
                            var other = con.Pipes[0].OtherConnector(con);
                            return CheckUnit(other.Owner, other.OriginalName + "__" + _param, out unit, true, true, true);
                        }
                    }
                    return false;
                }

                return true;
            }
            // Whole-unit variables use the plain parameter name with every lookup enabled.
            return CheckUnit(pu, _param, out unit);
        }

        /// <summary>
        /// Array flags shared between CheckUnit and GetElementCode: _array is set when the found
        /// symbol has dimensions, _isArrayElement when the name carried an index.
        /// </summary>
        bool _array = false;
        bool _isArrayElement = false;
        /// <summary>
        /// Rejects a variable that has a static rule when static variables are not allowed,
        /// building the tooltip from a translation key that ends in the rule's value.
        /// </summary>
        private bool EvalCheck(string forVar, bool allowStatic, string ruleStatic)
        {
            if (!allowStatic && !String.IsNullOrEmpty(ruleStatic))
            {
                _tooltip = forVar + ": " + LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + ruleStatic);
                return false;
            }
            _tooltip = "";
            return true;
        }

        /// <summary>
        /// Looks forVar up in order: unit parameters, code by C++ symbol, code by symbol, then
        /// plantwide equation pages; the first match sets unit, the array flag and the tooltip.
        /// </summary>
        private bool CheckUnit(ProcUnit pu, string forVar, out string unit, bool checkParams=true, bool checkCode=true, bool allowStatic=true)
        {
            try
            {
                // Only the part before the first "[" is looked up, e.g. "Q[3]" checks "Q" and
                // marks the use as an array element.
                int aapos = forVar.IndexOf('[');
                _isArrayElement = aapos >= 0;
                if (_isArrayElement)
                { forVar = forVar.Substring(0, aapos); }

                // The no-variable placeholder always counts as valid with no measurement unit.
                if (forVar == Constants.Equations.NoVariable)
                {
                    unit = "";
                    _tooltip = "";
                    return true;
                }

                // Parameter data is refreshed from the unit before the lookup, so recently changed
                // unit definitions are seen.
                if (checkParams)
                {
                    GSE.UnitExpander.UpdateUnitParameters(_table, pu);
                    if (pu.Parameters.ParameterByCppSymbol.ContainsKey(forVar))
                    {
                        unit = pu.Parameters.ParameterByCppSymbol[forVar].Unit;
                        // Placeholder unit names are replaced by the unit's own MV and CV units,
                        // e.g. "MVunit/h" becomes that unit followed by "/h".
                        unit = unit.Replace("MVunit", pu.MVUnit);
                        unit = unit.Replace("CVunit", pu.CVUnit);
                        // An indexed use of a scalar, or an unindexed use of an array, is reported
                        // as a mismatch and fails.
                        _array = pu.Parameters.ParameterByCppSymbol[forVar].Rule.Dimensions.Count > 0;
                        if (_array != _isArrayElement)
                        {
                            _tooltip = LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_ARRAYSCALARMISMATCH");
                            return false;
                        }
                        return EvalCheck(forVar, allowStatic, pu.Parameters.ParameterByCppSymbol[forVar].Rule.Static);
                    }
                }

                // Code variables are exempt from the static rule, hence the fixed arguments passed
                // to EvalCheck below.
                if (checkCode && AllowCode)
                {
                    GSE.UnitExpander.UpdateUnitCode(_table, pu);
                    if (pu.Code.CodeByCppSymbol.ContainsKey(forVar))
                    {
                        unit = pu.Code.CodeByCppSymbol[forVar].Unit;
                        unit = unit.Replace("MVunit", pu.MVUnit);
                        unit = unit.Replace("CVunit", pu.CVUnit);
                        _array = pu.Code.CodeByCppSymbol[forVar].IsArray;

                        if (_array != _isArrayElement)
                        {
                            _tooltip = LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_ARRAYSCALARMISMATCH");
                            return false;
                        }

                        return EvalCheck(forVar, true, "");
                    }
                    // Falls back to the plain symbol table when the C++ symbol table has no entry.
                    if (pu.Code.CodeBySymbol.ContainsKey(forVar))
                    {
                        unit = pu.Code.CodeBySymbol[forVar].Unit;
                        unit = unit.Replace("MVunit", pu.MVUnit);
                        unit = unit.Replace("CVunit", pu.CVUnit);
                        _array = pu.Code.CodeBySymbol[forVar].IsArray;

                        if (_array != _isArrayElement)
                        {
                            _tooltip = LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_ARRAYSCALARMISMATCH");
                            return false;
                        }

                        return EvalCheck(forVar, true, "");
                    }
                    // Plantwide units also accept variables defined by any equation page; a match
                    // there leaves the tooltip and array flags as they were.
                    if (_table.IsPlantwide(pu))
                    {
                        foreach (var p in GSE.PlantWide.GetEquationPages())
                        {
                            if (p.CheckCodeForVariable(forVar, out unit))
                            {
                                return true;
                            }
                        }
                    }
                }
                // Reached when nothing matched or the relevant lookups were disabled.
                unit = "";
                _tooltip = forVar + ": " + LanguageSupport.Instance().Translate("@ERROR_PLANTWIDE_GENERALEQUATION_VARIABLENOTFOUND");
                return false;
            }
            catch (Utl.GUIFriendlyException gfe)
            {
                // Failures during lookup are logged and turned into a tooltip and a false result
                // rather than propagated to the caller.
                GSE.Logger.LogException(gfe);
                unit = "";
                _tooltip = "Exception: " + gfe.Message + "\n" + gfe.DataToString();
                return false;
            }
            catch (Exception e)
            {
                GSE.Logger.LogException(e);
                unit = "";
                _tooltip = "Exception: " + e.Message; 
                return false;
            }
        }

        /// <summary>
        /// Writes an equnitorport element holding parameter, unit identifier and port; marks become
        /// child mark elements, and without marks the tag is self-closed.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "equnitorport");
            ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            ProjectXmlHelper.AddXmlParam(sbuilder, "unit", _unit.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "port", _connector.ToSafeString(""));
            if (Marks.Count > 0)
            {
                sbuilder.Append(">\n");
                foreach (var m in Marks)
                {
                    sbuilder.Append(tab + "  ");
                    ProjectXmlHelper.StartXmlTag(sbuilder, "mark");
                    ProjectXmlHelper.AddXmlParam(sbuilder, "name", m.Symbol);
                    sbuilder.Append("/>\n");
                }
                ProjectXmlHelper.CloseXmlTag(sbuilder, "equnitorport");
            }
            else
            {
                sbuilder.Append("/>\n");
            }
        }

        /// <summary>
        /// Restores the fields written by ObjectXml; a missing unit attribute reads as -1.
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            _unit = ProjectXmlHelper.ReadParamInt(node, "unit", -1);
            _connector = ProjectXmlHelper.ReadParamString(node, "port", "");
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "mark")
                {
                    var proto = tab.GetMarkPrototype(ProjectXmlHelper.ReadParamString(n, "name", ""));
                    if (proto != null)
                    {
                        // A mark is attached only while this element's Marks list is empty and the
                        // prototype reports it as Enabled for this element; the attached clone is
                        // added to the tab's list for that prototype.
                        if (Marks.Count == 0)
                        {
                            if (proto.Markable(this) == Markable_e.Enabled)
                            {
                                tab.Marks[proto].Add(proto.CloneToAttached(this));
                            }
                        }
                    }
                }
            }
        }
    }
}
