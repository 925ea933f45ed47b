/*
 * Holds an ordered list of unit or port terms that are added together, and draws them with plus
 * signs followed by a drop box for new terms. Dragged objects are checked by WillAcceptDrop, which
 * also sets the box colour. They are turned into EqUnitOrPort terms by ObjectDropped. Every list
 * change is queued as a ModifyEqSumCommand on the caller's list and is not written to the list
 * directly. AllowUnits and AllowPorts choose what a drop becomes, and _param is handed to every
 * term. Paint records the drop rectangle that RegisterDropAreas later reports, so Paint has to run
 * first.
 */
using SumoGUITools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqSum : IEqElement
    {
        Logic.Projects.V1.BasicProject _project;
        List<IEqElement> _elements = new List<IEqElement>();
        /// <summary>
        /// Screen rectangle of the drop box from the last Paint; it stays empty until the first
        /// Paint.
        /// </summary>
        Rectangle _droparea = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Shared parameter given to every existing term and to every term added later.
        /// </summary>
        string _param = "";
        /// <summary>
        /// Result of the last WillAcceptDrop check, used to choose active or inactive drop-box
        /// colours until DropReset.
        /// </summary>
        bool _activedrop = true;
        GeneralEquation _tab;
        const int innermargin = 20;

        public bool AllowEmpty { get; set; }
        public bool Active { get; set; }
        public bool AllowPorts { get; set; }
        public bool AllowUnits { get; set; }
        public List<IEqElement> Elements { get { return _elements; } }
        public IEqElement Parent { get; set; }
        public string Name { get; set; }
        public GeneralEquation Tab { get { return _tab; } }

        public EqSum(GeneralEquation tab, IEqElement parent)
        {
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            AllowEmpty = false;
            Active = true;
            AllowPorts = true;
            AllowUnits = true;
            Name = "Sum";
        }

        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            var sb = new System.Text.StringBuilder();
            if (_elements.Count == 0)
            {
                return "0";
            }
            foreach (IEqElement elem in _elements)
            {
                // Terms whose code is empty are skipped, and each term's code is requested twice.
                if (!string.IsNullOrEmpty(elem.GetElementCode(ignoreMarks, paramns)))
                {
                    sb.Append("+");
                    sb.Append(elem.GetElementCode(ignoreMarks, paramns));
                }
            }

            string rv = sb.ToString();
            if (string.IsNullOrEmpty(rv))
            {
                return "0";
            }
            // Substring(1) removes the leading "+", so terms "a", "" and "b" build "+a+b" and
            // return "(a+b)"; an empty list or all-empty codes give "0".
            return $"({rv.Substring(1)})";
        }

        public int GetElementCount(HashSet<int> units)
        {
            int rv = 0;
            foreach (IEqElement elem in _elements)
            {
                rv += elem.GetElementCount(units);
            }
            return rv;
        }

        public SizeF GetElementSize()
        {
            float height = 80;
            // An active sum reserves 260 px before any terms, and each term adds its width plus
            // two margins. Only the last term's trailing pair is taken back. For example, two 100
            // px terms give 260+140+140−40 = 500. Height is at least 80.
            float width = Active ? 260 : 0;
            foreach (IEqElement elem in _elements)
            {
                SizeF ssize = elem.GetElementSize();
                if (ssize.Height > height)
                {
                    height = ssize.Height;
                }
                width += ssize.Width + 2 * innermargin;
            }
            if (width >= 2 * innermargin)
            {
                width -= 2 * innermargin;
            }
            return new SizeF(width, height);
        }

        public string GetMeasurementUnit()
        {
            foreach (IEqElement elem in _elements)
            {
                if (elem.IsWorking())
                {
                    // The unit comes from the first working term; "" means no term works.
                    return elem.GetMeasurementUnit();
                }
            }
            return "";
        }

        public int GetParameterCount()
        {
            return 1;
        }

        public bool IsWorking()
        {
            // An empty sum counts as working only when AllowEmpty is set.
            if (!AllowEmpty && _elements.Count == 0)
                return false;
            foreach (IEqElement elem in _elements)
            {
                if (!elem.IsWorking())
                    return false;
            }
            return true;
        }

        public bool RequiresEnergy()
        {
            if (_elements.Count == 0)
            {
                return false;
            }
            foreach (IEqElement node in _elements)
            {
                if (node.RequiresEnergy())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a term already refers to o, so the same unit, port or connector is not added
        /// twice.
        /// </summary>
        bool Contains(object o)
        {
            foreach (var si in _elements)
            {
                if (si.IsDependent(o))
                    return true;
            }
            return false;
        }

        public void ObjectDropped(object o, List<Support.Undomanager.ICommand> lst)
        {
            var dropargs = o as Support.EventArguments.DropDrawingboardObjectArgs;
            var newElements = new List<IEqElement>();
            // Changes are built on a copy so that the old and new lists can both go into the undo
            // command.
            newElements.AddRange(_elements);
            if (dropargs != null)
            {
                foreach (var t in dropargs.ProcUnits)
                {
                    if (Contains(t))
                    {
                        continue;
                    }
                    if (t.DisplayPort != null)
                    {
                        if (Contains(t.DisplayPort))
                        {
                            continue;
                        }
                    }
                    // When units are not allowed, a unit with exactly one connector stands for
                    // that connector, so the connector is checked for duplicates too.
                    if (!AllowUnits && t.Connectors.Count == 1)
                    {
                        if (Contains(t.Connectors[0]))
                        {
                            continue;
                        }
                    }
                    // A unit is added as its display port when ports are allowed and it has one.
                    // When units are not allowed, a single-connector unit becomes that connector.
                    // Otherwise the unit itself is added.
                    Logic.Plants.Connector idisplayport = AllowPorts ? t.DisplayPort : null;
                    if (!AllowUnits && t.Connectors.Count == 1)
                        idisplayport = t.Connectors[0];
                    EqUnitOrPort newelem = idisplayport == null ? new EqUnitOrPort(t, this, _tab) : new EqUnitOrPort(idisplayport, this, _tab);
                    newelem.SetParameters(new string[] { _param });
                    newElements.Add(newelem);
                    foreach (var im in _tab.Marks.Keys)
                    {
                        // Every mark is told about the new term and may queue commands of its own
                        // on the same list.
                        im.UnitOrPortAddedToEq(newelem, lst);
                    }
                }
                foreach (var t in dropargs.Connectors)
                {
                    if (Contains(t))
                    {
                        continue;
                    }
                    EqUnitOrPort newelem = new EqUnitOrPort(t, this, _tab);
                    newelem.SetParameters(new string[] { _param });
                    newElements.Add(newelem);
                    foreach (var im in _tab.Marks.Keys)
                    {
                        im.UnitOrPortAddedToEq(newelem, lst);
                    }
                }
            }
            // A command is queued only if something was added; _elements stays unchanged until
            // that command runs.
            if (newElements.Count != _elements.Count)
            {
                lst.Add(new Commands.ModifyEqSumCommand(_project, this, newElements, _elements));
            }
        }

        void Paint_Plus(Graphics gr, float cx, float cy)
        {
            gr.DrawLine(Support.DataManipulation.SumoSettings.EquationColors.Pen_Division, cx - 10, cy, cx + 10, cy);
            gr.DrawLine(Support.DataManipulation.SumoSettings.EquationColors.Pen_Division, cx, cy - 10, cx, cy + 10);
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            float cx = left;
            foreach (IEqElement elem in _elements)
            {
                SizeF ssize = elem.GetElementSize();
                elem.Paint(gr, cx, cy);
                cx += innermargin + ssize.Width;
                // A plus follows every term, including the last one, so it sits just before the
                // drop box.
                Paint_Plus(gr, cx, cy);
                cx += innermargin;
            }

            // The drop box is 220×80 and vertically centred on cy, and it is kept for
            // RegisterDropAreas.
            _droparea = new Rectangle((int)cx, (int)cy - 40, 220, 80);
            gr.DrawRectangle(_activedrop ? Support.DataManipulation.SumoSettings.EquationColors.Pen_DropZone : Support.DataManipulation.SumoSettings.EquationColors.Pen_InactiveDropZone, _droparea);

            System.Drawing.StringFormat sf = new StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            string ls = "";
            if (AllowUnits && AllowPorts)
                ls = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNITORPORT";
            else if (AllowUnits)
                ls = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNIT";
            else if (AllowPorts)
                ls = "@TR_PLANTWIDE_GENERALEQUATION_DRAGPORT";
            else
                return;
            gr.DrawString(Support.Conversion.LanguageSupport.Instance().Translate(ls),
                GUIUtility.DefaultFont,
                _activedrop ? Support.DataManipulation.SumoSettings.EquationColors.Br_DropZoneText : Support.DataManipulation.SumoSettings.EquationColors.Br_InactiveDropZoneText,
                _droparea, sf);
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            if (Active)
            {
                // Inactive sums do not register, so they cannot receive drops even though Paint
                // still draws their box.
                equation.RegisterDropArea(this, _droparea);
            }
        }

        public void RemoveDependents(object o, List<Support.Undomanager.ICommand> lst)
        {
            var newElements = new List<IEqElement>();
            foreach (IEqElement elem in _elements)
            {
                if (!elem.IsDependent(o))
                {
                    newElements.Add(elem);
                }
                else
                {
                    // Terms that depend on o are left out of the new list, but they still get the
                    // call so that any nested cleanup commands are queued.
                    elem.RemoveDependents(o, lst);
                }
            }
            if (newElements.Count != _elements.Count)
            {
                lst.Add(new Commands.ModifyEqSumCommand(_project, this, newElements, _elements));
            }
        }

        public bool IsDependent(object o)
        {
            return false;
        }

        public void SetParameters(params string[] args)
        {
            foreach (IEqElement elem in _elements)
            {
                // args must have at least one entry; later drops also reuse the stored value.
                elem.SetParameters(new string[] { args[0] });
            }
            _param = args[0];
        }

        public string GetParameter(int index)
        {
            return _param;
        }

        public bool WillAcceptDrop(object o)
        {
            // The result is cached so that Paint shows the box as inactive while an unacceptable
            // drag is over it.
            _activedrop = WillAcceptDrop_inner(o);
            return _activedrop;
        }

        public void DropReset()
        {
            _activedrop = true;
        }

        bool WillAcceptDrop_inner(object o)
        {
            if (!Active) return false;
            var dropargs = o as Support.EventArguments.DropDrawingboardObjectArgs;
            if (dropargs == null) return false;
            bool hasmultipleports = false;
            foreach (var t in dropargs.ProcUnits)
            {
                // A unit without a display port but with several connectors cannot be reduced to
                // one port, so a sum that does not allow units rejects the whole drop.
                if (t.DisplayPort == null && t.Connectors.Count > 1)
                {
                    hasmultipleports = true;
                    break;
                }
            }
            if (hasmultipleports && !AllowUnits)
                return false;
            if (dropargs.Connectors.Count > 0 && !AllowPorts)
                return false;
            foreach (var t in dropargs.ProcUnits)
            {
                // The drop is accepted as soon as one dragged item would add a new term; if
                // everything is already present, it is rejected.
                if (!Contains(t)) return true;
                if (t.DisplayPort != null)
                {
                    if (!Contains(t.DisplayPort)) return true;
                }
                if (t.Connectors.Count == 1)
                    if (!AllowUnits && !Contains(t.Connectors[0])) return true;
            }
            foreach (var t in dropargs.Connectors)
            {
                if (!Contains(t)) return true;
            }
            return false;
        }

        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            foreach (IEqElement elem in _elements)
            {
                // Terms are searched in list order, and the first hit wins.
                IEqElement rv = elem.GetLeafElementAtPosition(x, y);
                if (rv != null)
                    return rv;
            }
            return null;
        }

        public void ObjectXml(Support.DataManipulation.IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "eqsum");
            Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            sbuilder.Append(">\n");
            foreach (IEqElement elem in _elements)
            {
                // Terms are written as direct children, indented two spaces deeper.
                elem.ObjectXml(sbuilder, tab + "  ");
            }
            sbuilder.Append(tab);
            Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "eqsum");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "name", Name);
            _param = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "param", "");
            foreach (XmlNode n in node.ChildNodes)
            {
                // Every child node is read as a unit-or-port term and appended to any terms that
                // are already present.
                var eue = new EqUnitOrPort(_project, this, _tab);
                eue.FromXml(n, tab);
                // Terms that loaded no unit are dropped silently.
                if (eue.Unit != null)
                {
                    _elements.Add(eue);
                    foreach (var im in _tab.Marks.Keys)
                    {
                        // Marks are notified as with a drop, but the commands they return go into
                        // a throwaway list and are discarded.
                        im.UnitOrPortAddedToEq(eue, new List<Support.Undomanager.ICommand>());
                    }
                }
            }
        }
    }
}
