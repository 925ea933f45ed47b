using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// System.Collections.Generic.List of EqUnitOrPorts
    /// </summary>
    internal class EqList : IEqElement
    {
        #region Properties
        /// <summary>
        /// The contained elements of the EqList. Should not be modified except by the EqList class. To add and remove new elements
        /// use the EqList.ObjectDropped method, and the HandleEvent of the EqRemoveList command.
        /// </summary>
        public List<EqUnitOrPort> Elements => _elements;

        /// <summary>
        /// Whether or not to respond to an empty list. If set to true it means that the class will dwfine an element, even if the
        /// contained list of EqUnitOrPorts is empty.
        /// </summary>
        public bool AllowEmpty { get; set; } 

        /// <summary>
        /// Whether or not the drop area of the list is active.
        /// </summary>
        public bool Active { get; set; } 

        /// <summary>
        /// Whether or not the element accepts ports in the DropDrawingboardObjectArgs drop candidates. If set to false, drop candidates
        /// containing only ports are ignored.
        /// </summary>
        public bool AllowPorts { get; set; }   

        /// <summary>
        /// Whether or not the element accepts units in the DropDrawingboardObjectArgs drop candidates. If set to false, drop candidates
        /// containing only units are ignored.
        /// </summary>
        public bool AllowUnits { get; set; }

        /// <summary>
        /// The element containing this element.
        /// </summary>
        public IEqElement Parent { get; set; } 

        /// <summary>
        /// The name of this element. The name will be used when constructing the tags in the equation. (For example "&lt;Targets&gt;")
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Returns te owning tab.
        /// </summary>
        public GeneralEquation Tab => _tab;

        #endregion
        #region Constructor
        /// <summary>
        /// Constructs a new EqList
        /// </summary>
        /// <param name="tab">The tab containing the equation</param>
        /// <param name="parent">The parent element (IEqElement) of the Element.</param>
        public EqList(GeneralEquation tab, IEqElement parent)
        {
            // By default an empty list is not working, and both units and ports are accepted.
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            AllowEmpty = false;
            Active = true;
            AllowPorts = true;
            AllowUnits = true;
            this.Name = "List";
        }
        #endregion

        #region IEqElement methods
        /// <summary>
        /// Gets a count of the number of pre-existing Units and Ports in the EqElement.
        /// </summary>
        /// <param name="units">Can be null. The set of indexes of Units and Ports that are already counted elsewhere.</param>
        /// <returns>How many EquationUnits and EquationPorts are contained in this element.</returns>
        public int GetElementCount(HashSet<int> units)
        {
            int count = 0;

            foreach (var unitorport in _elements)
            {
                count += unitorport.GetElementCount(units);
            }
            return count;
        }

        /// <summary>
        /// Gets a code string for the element
        /// </summary>
        /// <param name="ignoreMarks">An empty list to be popuated. When the output is a measurement removable unit it will indicate its mark variable.</param>
        /// <returns>The resulting code</returns>
        public string GetElementCode(List<string> ignoreMarks, bool paramns) => "";

        /// <summary>
        /// Retrieves the size of the element
        /// </summary>
        /// <returns>How much space the element occupies when drawn</returns>
        public SizeF GetElementSize()
        {
            // Height is at least 80, the height of the list's own drop zone.
            float height = 80;
            // An active list reserves 240 for its trailing drop zone; an inactive one reserves
            // none.
            float width = Active ? 240 : 0;
            foreach (var unitorport in _elements)
            {
                var bounds = unitorport.GetElementSize();
                if (bounds.Height > height)
                {
                    height = bounds.Height;
                }
                width += bounds.Width + innermargin * 2;
            }
            // One pair of margins is taken off, since each item adds two. For example, with Active
            // and two items 100 wide: 240 + 2×(100 + 20) - 20 = 460.
            if (width >= innermargin * 2)
            {
                width -= innermargin * 2;
            }
            return new SizeF(width, height);
        }

        /// <summary>
        /// Retrieve the measurement unit of the element.
        /// </summary>
        /// <returns>The measurement unit of the element.</returns>
        public string GetMeasurementUnit()
        {
            // The measurement unit comes from the first working element; later elements are not
            // compared with it.
            foreach (var unitorport in _elements)
            {
                if (unitorport.IsWorking())
                {
                    return unitorport.GetMeasurementUnit();
                }
            }
            return "";
        }

        /// <summary>
        /// Gets the number of parameters that this object contains.
        /// </summary>
        /// <returns>How many parameter slots that must be filled to define the EqUnitOrPort.</returns>
        public int GetParameterCount() => 1;

        /// <summary>
        /// Returns whether or not the element is fully defined
        /// </summary>
        /// <returns>true if the element is fully defined</returns>
        public bool IsWorking()
        {
            // Empty counts as defined only when AllowEmpty is set; otherwise every element must be
            // working.
            if (!AllowEmpty && _elements.Count == 0)
            {
                return false;
            }
            foreach (var unitorport in _elements)
            {
                if (!unitorport.IsWorking())
                {
                    return false;
                }
            }
            return true;
        }

        public bool RequiresEnergy()
        {
            if (_elements.Count == 0)
            {
                return false;
            }
            foreach (var unitorport in _elements)
            {
                if (unitorport.RequiresEnergy())
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Checks whether or not the the input object o is contained in this element.
        /// </summary>
        /// <param name="o">The object to be checked</param>
        /// <returns>Whether or not the object o is contained in this element</returns>
        private bool Contains(object o)
        {
            foreach (var unitorport in _elements)
            {
                if (unitorport.IsDependent(o))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the code resulting from a drop in the EqList
        /// </summary>
        /// <param name="o">A drop candidate</param>
        /// <param name="lst">A list of commands</param>
        public void ObjectDropped(object o, List<ICommand> lst)
        {
            var obj = o as DropDrawingboardObjectArgs;
            // The candidate list starts as a copy of the current elements so that the old list can
            // be handed to the command for undo.
            var list = new List<EqUnitOrPort>();
            list.AddRange(_elements);
            if (obj != null)
            {
                // (!) UNITS
                foreach (var co in obj.ProcUnits)
                {
                    // A unit is skipped if it, its display port, or (when units are disallowed)
                    // its single connector is already in the list, which prevents duplicates.
                    if (Contains(co))
                    {
                        continue;
                    }
                    if (co.DisplayPort != null && Contains(co.DisplayPort))
                    {
                        continue;
                    }
                    if (!AllowUnits && co.Connectors.Count == 1 && Contains(co.Connectors[0]))
                    { 
                        continue;
                    }
                    // This is a valid candidate
                    Connector connector = AllowPorts ? co.DisplayPort : null;
                    // When units are disallowed, a unit with exactly one connector is added as
                    // that connector, even if it has a display port.
                    if (!AllowUnits && co.Connectors.Count == 1) // A unit with a single connector is taken as that connector
                    {
                        connector = co.Connectors[0];
                    }
                    EqUnitOrPort newElement;
                    if (connector == null)
                    {
                        newElement = new EqUnitOrPort(co, this, _tab);

                    }
                    else
                    {
                        newElement = new EqUnitOrPort(connector, this, _tab);
                    }
                    // New elements inherit the list's current parameter.
                    newElement.SetParameters(_param);
                    list.Add(newElement);
                    // Mark addition event
                    foreach (var m in _tab.Marks.Keys)
                    {
                        // Marks are notified as each element is created, and may add their own
                        // commands to the same list before the list modification command.
                        m.UnitOrPortAddedToEq(newElement, lst);
                    }
                }
                
                // (!) PORTS
                foreach (var co in obj.Connectors)
                {
                    // Duplicates inside one candidate are not removed, because Contains only
                    // checks the existing elements and not the new list.
                    if (Contains(co))
                    {
                        continue;
                    }
                    // This is a valid candidate
                    var newElement = new EqUnitOrPort(co, this, _tab);
                    newElement.SetParameters(_param);
                    list.Add(newElement);
                    // Mark addition event
                    foreach (var m in _tab.Marks.Keys)
                    {
                        m.UnitOrPortAddedToEq(newElement, lst);
                    }
                }
            }
            // The command is added only if something was added; comparing counts is enough because
            // this method only appends.
            if (list.Count != _elements.Count)
            {
                lst.Add(new ModifyEqListCommand(_project, this, list, _elements));
            }
        }

        // Draws the separator between elements
        private void Paint_Plus(Graphics gr, float cx, float cy)
        {
            // The separator drawn is a comma, despite the method's name.
            using (var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            })
            {
                gr.DrawString(",", _tab.TitleFont, SumoSettings.CommonColors.Br_Black, cx, cy, sf);
            }
        }

        /// <summary>
        /// Draws the element.
        /// </summary>
        /// <param name="gr">The graphics instance</param>
        /// <param name="left">left position for drawing</param>
        /// <param name="cy">center-y position for drawing</param>
        public void Paint(Graphics gr, float left, float cy)
        {
            // Each element is followed by a margin, a comma and another margin; the drop zone is
            // drawn after the last comma.
            var cx = left;

            foreach (var unitorport in _elements)
            {
                var size = unitorport.GetElementSize();
                unitorport.Paint(gr, cx, cy);
                cx += innermargin + size.Width;
                Paint_Plus(gr, cx, cy);
                cx += innermargin;
            }

            // The drop zone is 220 by 80, centred on cy, and is drawn even when the list is
            // inactive.
            _droparea = new Rectangle((int)cx, (int)cy - 40, 220, 80);
            gr.DrawRectangle(_activedrop ? SumoSettings.EquationColors.Pen_DropZone : SumoSettings.EquationColors.Pen_InactiveDropZone, _droparea);
            var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            var str = "";
            if (AllowUnits && AllowPorts)
            {
                str = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNITORPORT";
            }
            else if (AllowUnits)
            {
                str = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNIT";
            }
            else if (AllowPorts)
            {
                str = "@TR_PLANTWIDE_GENERALEQUATION_DRAGPORT";
            }
            else
            {
                // When neither units nor ports are allowed, the zone outline is drawn without any
                // text.
                return;
            }
            gr.DrawString(LanguageSupport.Instance().Translate(str), SumoGUITools.GUIUtility.DefaultFont,
                _activedrop ? SumoSettings.EquationColors.Br_DropZoneText : SumoSettings.EquationColors.Br_InactiveDropZoneText, _droparea, sf);
        }

        /// <summary>
        /// If the element is active the drop area will be registered.
        /// </summary>
        /// <param name="equation">The tab containing the equation.</param>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            // An inactive list registers no drop area, even though Paint still draws one.
            if (Active)
            {
                equation.RegisterDropArea(this, _droparea);
            }
        }
        
        /// <summary>
        /// Checks whether or not the region is dependent on the given object. If so, the element will perform the appropriate
        /// commands in the list to avoid dependence on the object.
        /// </summary>
        /// <param name="o">The object</param>
        /// <param name="lst">The list of commands</param>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            var list = new List<EqUnitOrPort>();
            foreach (var qp in _elements)
            {
                // Elements that depend on the object are removed and also get the chance to queue
                // their own cleanup commands.
                if (!qp.IsDependent(o))
                {
                    list.Add(qp);
                }
                else
                {
                    qp.RemoveDependents(o, lst);
                }
            }
            // A list command is added only if at least one element was removed.
            if (list.Count != _elements.Count)
            {
                lst.Add(new ModifyEqListCommand(_project, this, list, _elements));
            }
        }

        /// <summary>
        /// Returns whether or not the element is dependent on a given object.
        /// </summary>
        /// <param name="o">The object that the element might dependent on.</param>
        /// <returns></returns>
        public bool IsDependent(object o) => false;

        /// <summary>
        /// Updates the parameters in each element within the list.
        /// </summary>
        /// <param name="args">The parameters. Reads only the first param.</param>
        public void SetParameters(params string[] args)
        {
            // args needs at least one entry; every existing element is overwritten with the same
            // parameter.
            foreach (var e in Elements)
            {
                e.SetParameters(args[0]);
            }
            _param = args[0];
        }

        /// <summary>
        /// Returns the parameter of the list.
        /// </summary>
        /// <param name="index">The index (does nothing)</param>
        /// <returns>The parameter.</returns>
        public string GetParameter(int index)
        {
            return _param;
        }

        /// <summary>
        /// Returns whether or not the element will accept a drop candidate.
        /// </summary>
        /// <param name="o">The drop candidate</param>
        /// <returns>True if the element will accept the drop candidate.</returns>
        public bool WillAcceptDrop(object o)
        {
            _activedrop = WillAcceptDrop_inner(o);
            return _activedrop;
        }
        
        /// <summary>
        /// Resets the last candidate. 
        /// </summary>
        public void DropReset()
        {
            _activedrop = true;
        }

        // Allows setting the drop candidate without changing the last candidate.
        private bool WillAcceptDrop_inner(object o)
        {
            if (!Active)
            {
                return false;
            }
            var d = o as DropDrawingboardObjectArgs;
            if (d == null)
            {
                return false;
            }
            bool hasUnits = false;
            foreach (var u in d.ProcUnits)
            {
                // Only units with no display port and more than one connector count as units here;
                // other units can be taken as a port.
                if (u.DisplayPort == null && u.Connectors.Count > 1)
                {
                    hasUnits = true;
                    break;
                }
            }
            // When units are disallowed, a candidate containing such a unit is rejected outright.
            if (hasUnits && AllowUnits == false)
            {
                return false;
            }
            if (d.Connectors.Count > 0 && AllowPorts == false)
            {
                return false;
            }
            // We should accept the drop if we dont already have the ports.
            foreach (var u in d.ProcUnits)
            {
                if (!Contains(u))
                {
                    return true;
                }
                if (u.DisplayPort != null && !Contains(u.DisplayPort))
                {
                    return true;
                }
                if (u.Connectors.Count == 1 && AllowUnits == false)
                {
                    if (!Contains(u.Connectors[0]))
                    {
                        return true;
                    }
                }
            }
            foreach (var u in d.Connectors)
            {
                if (!Contains(u))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the leaf IEqElement at the selected position, if any.
        /// </summary>
        /// <param name="x">The x position</param>
        /// <param name="y">The y position</param>
        /// <returns>The leaf element under the selected position</returns>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            foreach (var e in _elements)
            {
                var sb = e.GetLeafElementAtPosition(x, y);
                if (sb != null)
                {
                    return sb;
                }
            }
            return null;
        }

        /// <summary>
        /// Constructs the XMl code that defines this element.
        /// </summary>
        /// <param name="sbuilder">An IStringBuilder to append the code.</param>
        /// <param name="tab">xml indentation</param>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqlist");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", this.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "param", this._param);
            sbuilder.Append(">\n");
            foreach (var e in _elements)
            {
                e.ObjectXml(sbuilder, tab + "  ");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqlist");
        }

        /// <summary>
        /// Constructs the Element from its representation in Xml.
        /// </summary>
        /// <param name="node">The Xmlnode containing the element definition.</param>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            // A missing param attribute reads as an empty string.
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            foreach (XmlNode child in node.ChildNodes)
            {
                var unitorport = new EqUnitOrPort(_project, this, _tab);
                unitorport.FromXml(child, tab);
                // Elements that load without a Unit are dropped without notice.
                if (unitorport.Unit != null)
                {
                    _elements.Add(unitorport);
                    // Mark addition event
                    foreach (var m in _tab.Marks.Keys)
                    {
                        // Commands that marks produce while loading go into a throwaway list and
                        // are never executed.
                        m.UnitOrPortAddedToEq(unitorport, new List<ICommand>());
                    }
                }
            }
        }

        #endregion
        #region Fields
        // The project owning the equation
        private BasicProject _project;

        // The tab containing the equation
        private GeneralEquation _tab;
        
        // The list containing the Elements
        private List<EqUnitOrPort> _elements = new List<EqUnitOrPort>();

        // The inner margin between the Elements and the drop area
        private const int innermargin = 10;

        // The rectangle of the drop area
        private Rectangle _droparea = new Rectangle(0, 0, 0, 0);

        // The last parameter
        private string _param = "";

        // Event that is emitted whenever the target of the eqlist is changed.
        public Event<List<EqUnitOrPort>> TargetChanged = new Event<List<EqUnitOrPort>>(false);

        // Goes true if the last candidate was accepted, false otherwise.
        private bool _activedrop = true;
        #endregion
        
    }
}
