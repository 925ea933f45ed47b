using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using SumoGUITools;
using AlriBex.Support;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// An area of the generealized equation where items can be dropped. 
    /// Reponds to DropDrawingboardObjectArgs cadidates. Items dropped into the same area will replace each other.
    /// </summary>
    internal class EqDropArea : IEqElement
    {
        #region Properties

        /// <summary>
        /// Retrieves the target EqUnitOrPort of this DropArea. 
        /// </summary>
        public EqUnitOrPort Target
        {
            get => _target;
            set
            {
                // Setting the same target again raises no event; listeners receive the previous
                // target, which is null on the first assignment.
                if (_target != value)
                {
                    var last = _target;
                    _target = value;
                    // The event fires after _target has been updated, so handlers that read Target
                    // see the new value and get the old one as argument.
                    TargetChanged?.Invoke(this, last);
                }
            }
        }

        /// <summary>
        /// The text that will be drawn if there is no target EqUnitOrPort in the drop area.
        /// </summary>
        public string TextEntry { get; set; }

        /// <summary>
        /// The name of this element. The name will be used when constructing the tags in the equation. (For example "&lt;Base&gt;")
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The element containing this element.
        /// </summary>
        public IEqElement Parent { get; set; }

        /// <summary>
        /// Returns true if the drop area allows EqUnitOrPorts containing Connectors
        /// </summary>
        public bool AllowPort { get; set; }

        /// <summary>
        /// Returns true if the drop area allows EqUnitOrPorts containing units
        /// </summary>
        public bool AllowUnit { get; set; }

        /// <summary>
        /// Returns te owning tab.
        /// </summary>
        public GeneralEquation Tab => _tab; 

        // The project owning the equation 
        private BasicProject _project;

        // The tab owning the equation 
        private GeneralEquation _tab;

        // An event that is emitted whenever the target is changed.
        public Event<EqUnitOrPort> TargetChanged = new Event<EqUnitOrPort>(false);

        // The parameter
        private string _param = "";

        // Whether or not the last candidate would be acceptable.
        private bool _activedrop = true;

        // The drop area
        private Rectangle _droparea = new Rectangle(0, 0, 0, 0);

        // The target element
        private EqUnitOrPort _target;

        // The inner margin between the element and the drop area
        private const int innermargin = 20;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new EqDropArea for a specified tab, with a specified parent.
        /// </summary>
        /// <param name="tab">The tab owning the equation</param>
        /// <param name="parent">The Parent of the instance.</param>
        public EqDropArea(GeneralEquation tab, IEqElement parent)
        {
            // Parent is stored as given; EqFlowDependence passes its own parent here, not itself.
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "DropArea";
            AllowPort = true;
            AllowUnit = true;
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
            if (Target != null)
            {
                return Target.GetElementCount(units);
            }
            return 0;
        }

        /// <summary>
        /// Gets a code string for the element
        /// </summary>
        /// <param name="ignoreMarks">An empty list to be popuated. When the output is a measurement removable unit it will indicate its mark variable.</param>
        /// <returns>The resulting code</returns>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            if (Target != null)
            {
                return Target.GetElementCode(ignoreMarks, paramns);
            }
            return "";
        }

        /// <summary>
        /// Retrieves the size of the element
        /// </summary>
        /// <returns>How much space the element occupies when drawn</returns>
        public SizeF GetElementSize()
        {
            // An empty drop area is 220 by 220, which matches the rectangle that Paint draws
            // around cy (cy - 110 to cy + 110).
            return Target == null ? new SizeF(220, 220) : Target.GetElementSize();
        }

        /// <summary>
        /// Retrieve the measurement unit of the element.
        /// </summary>
        /// <returns>The measurement unit of the element.</returns>
        public string GetMeasurementUnit()
        {
            return Target?.GetMeasurementUnit() ?? "";
        }

        /// <summary>
        /// Gets the number of parameters that this object contains.
        /// </summary>
        /// <returns>How many parameter slots that must be filled to define the EqUnitOrPort.</returns>
        public int GetParameterCount()
        {
            // A drop area always holds exactly one parameter slot, whether or not it has a target.
            return 1;
        }

        /// <summary>
        /// Gets a parameter for the drop area.
        /// </summary>
        /// <param name="index">should always be zero.</param>
        /// <returns>The parameter stored in index.</returns>
        public string GetParameter(int index)
        {
            // The index is ignored; any index returns the single stored parameter.
            return _param;
        }

        /// <summary>
        /// Returns whether or not the element is fully defined
        /// </summary>
        /// <returns>true if the element is fully defined</returns>
        public bool IsWorking()
        {
            return Target != null && Target.IsWorking();
        }

        /// <summary>
        /// With no target this is false, so an empty area never requires energy.
        /// </summary>
        public bool RequiresEnergy()
        {
            return Target != null && Target.RequiresEnergy();
        }

        /// <summary>
        /// Sets the code resulting from a drop to the element.
        /// </summary>
        /// <param name="o">A drop candidate</param>
        /// <param name="lst">A list of commands</param>
        public void ObjectDropped(object o, List<ICommand> lst)
        {
            // Anything other than DropDrawingboardObjectArgs is ignored without adding a command.
            var obj = o as DropDrawingboardObjectArgs;
            EqUnitOrPort target = null;
            if (obj != null)
            {
                // Units take priority over connectors: if the candidate carries both and units are
                // allowed, only the first unit is used and the rest are dropped.
                if (obj.ProcUnits.Count > 0 && AllowUnit)
                {
                    target = new EqUnitOrPort(obj.ProcUnits[0], this, _tab);
                }
                else if (obj.Connectors.Count > 0 && AllowPort)
                {
                    target = new EqUnitOrPort(obj.Connectors[0], this, _tab);
                }
                if (target != null)
                {
                    // The new target inherits the area's current parameter before the command is
                    // queued, so undo and redo restore a target that is already parameterised.
                    target.SetParameters(_param);
                    // The target is not set here; it is set only when the queued command runs,
                    // which keeps the change undoable.
                    lst.Add(new SetTargetEqDropAreaCommand(_project, target, this, _tab));
                }
            }
        }
        
        /// <summary>
        /// Draws the element. If the element has a TargetL, it is called. Otherwise, the element draws a dropzone with the TextEntry string.
        /// </summary>
        /// <param name="gr">The graphics instance</param>
        /// <param name="left">left position for drawing</param>
        /// <param name="cy">center-y position for drawing</param>
        public void Paint(Graphics gr, float left, float cy)
        {
            if (Target != null)
            {
                Target.Paint(gr, left, cy);
            }
            else
            {
                // The rectangle is remembered for RegisterDropAreas; until the first Paint it is
                // empty (0,0,0,0), so hit testing depends on painting first.
                _droparea = new Rectangle((int)left, (int)cy - 110, 220, 220);
                // _activedrop holds the result of the last WillAcceptDrop call and picks the
                // inactive pen while an unacceptable candidate hovers.
                gr.DrawRectangle(_activedrop ? SumoSettings.EquationColors.Pen_DropZone : SumoSettings.EquationColors.Pen_InactiveDropZone, _droparea);
                var sf = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                };
                gr.DrawString(LanguageSupport.Instance().Translate(TextEntry), GUIUtility.DefaultFont,
                    _activedrop ? SumoSettings.EquationColors.Br_DropZoneText : SumoSettings.EquationColors.Br_InactiveDropZoneText, _droparea, sf);
            }
        }

        /// <summary>
        /// If the element has a target the problem is transferred downwards. Otherwise the drop area registers itself in the Tab.
        /// </summary>
        /// <param name="equation">The tab, in which the equation is contained</param>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            // Once a target is set, the area stops registering itself, so it cannot be dropped
            // onto again until the target is cleared.
            if (Target == null)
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
            // Only the direct target is checked; if it depends on the object, the whole target is
            // cleared through an undoable command.
            if (Target != null && Target.IsDependent(o))
            {
                lst.Add(new SetTargetEqDropAreaCommand(_project, null, this, _tab));
            }
        }

        /// <summary>
        /// Returns whether or not the element is dependent on a given object.
        /// </summary>
        /// <param name="o">The object that the element might dependent on.</param>
        /// <returns></returns>
        public bool IsDependent(object o)
        {
            return false;
        }

        /// <summary>
        /// Changes the the EqDropArea's parameter. 
        /// </summary>
        /// <param name="args">The parameters. Only the first parameter is considered.</param>
        public void SetParameters(params string[] args)
        {
            // args must have at least one entry, otherwise this throws; entries after the first
            // are ignored.
            if(Target != null)
                Target.SetParameters(args[0]);
            // The parameter is kept even without a target, so a target dropped later picks it up
            // in ObjectDropped.
            _param = args[0];
        }

        /// <summary>
        /// Returns whether or not the element will accept a drop candidate.
        /// </summary>
        /// <param name="o">The drop candidate</param>
        /// <returns>True if the element will accept the drop candidate.</returns>
        public bool WillAcceptDrop(object o)
        {
            // The result is cached so that Paint can draw the zone as active or inactive for the
            // current candidate.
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
            // An occupied area refuses every drop, even though ObjectDropped itself would replace
            // the target.
            if (Target != null)
            {
                return false;
            }
            var d = o as DropDrawingboardObjectArgs;
            if (d == null)
            {
                return false;
            }
            // A candidate with both units and connectors is rejected if either kind is disallowed,
            // which is stricter than ObjectDropped.
            if (d.ProcUnits.Count > 0 && AllowUnit == false)
            {
                return false;
            }

            if (d.Connectors.Count > 0 && AllowPort == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the leaf IEqElement at the selected position, if any.
        /// </summary>
        /// <param name="x">The x position</param>
        /// <param name="y">The y position</param>
        /// <returns>The leaf element under the selected position</returns>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            return Target?.GetLeafElementAtPosition(x, y);
        }

        /// <summary>
        /// Constructs the XMl code that defines this element.
        /// </summary>
        /// <param name="sbuilder">An IStringBuilder to append the code.</param>
        /// <param name="tab">xml indentation</param>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            // Output shape: <eqdroparea name=".." param=".."> with the target nested inside,
            // written only when one is set.
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqdroparea");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            sbuilder.Append(">\n");
            Target?.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqdroparea");
        }

        /// <summary>
        /// Constructs the Element from its representation in Xml.
        /// </summary>
        /// <param name="node">The Xmlnode containing the element definition.</param>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // A missing param attribute reads as an empty string, not as the current value.
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            // Each child replaces the previous target, so if there are several children the last
            // one wins and TargetChanged fires once for each.
            foreach (XmlNode child in node.ChildNodes)
            {
                var unitorport = new EqUnitOrPort(_project, this, _tab);
                unitorport.FromXml(child, tab);
                Target = unitorport;
            }
        }

        #endregion
    }
}
