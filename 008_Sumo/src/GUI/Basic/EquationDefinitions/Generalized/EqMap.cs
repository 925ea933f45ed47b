using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Support.EventArguments;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Support.Conversion;
using System.Xml;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// The EqMap class represents the expression "connectors of Unit01 to connectors of Unit02"
    /// </summary>
    internal class EqMap : IEqElement
    {
        #region Properties
        /// <summary>
        /// The element containing this element.
        /// </summary>
        public IEqElement Parent { get; set; }

        /// <summary>
        /// The Source expression of the EqMap. By convention Unit01.
        /// </summary>
        public EqDropArea Source { get; set; }

        /// <summary>
        /// The List of targeted connectors.
        /// </summary>
        public EqList Targets { get; set; }
        /// <summary>
        /// Returns te owning tab.
        /// </summary>
        public GeneralEquation Tab => _tab;

        /// <summary>
        /// The name of this element. The name will be used when constructing the tags in the equation. (For example "&lt;Source&gt;")
        /// </summary>
        public string Name { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new eqmap.
        /// </summary>
        /// <param name="tab">The tab containing the equation.</param>
        /// <param name="parent">The parent element of the element.</param>
        public EqMap(GeneralEquation tab, IEqElement parent)
        {
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "Map";
            // Unlike EqFlowDependence, the sub-elements here get this map as their Parent.
            Source = new EqDropArea(tab, this)
            {
                TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_MAP_DRAG_SOURCE",
                AllowPort = false,
                AllowUnit = true
            };

            // Targets accepts only units, but a unit with a single connector is still taken as
            // that connector.
            Targets = new EqList(tab, this)
            {
                AllowPorts = false,
                AllowUnits = true
            };
        }
        #endregion

        #region IEqElement methods
        /// <summary>
        /// Gets a code string for the element
        /// </summary>
        /// <param name="ignoreMarks">An empty list to be popuated. When the output is a measurement removable unit it will indicate its mark variable.</param>
        /// <returns>The resulting code</returns>
        public string GetElementCode(List<string> ignoreMarks, bool paramns) => "";

        /// <summary>
        /// Gets a count of the number of pre-existing Units and Ports in the EqElement.
        /// </summary>
        /// <param name="units">Can be null. The set of indexes of Units and Ports that are already counted elsewhere.</param>
        /// <returns>How many EquationUnits and EquationPorts are contained in this element.</returns>
        public int GetElementCount(HashSet<int> units) => Source.GetElementCount(units) + Targets.GetElementCount(units);

        /// <summary>
        /// Retrieves the size of the element
        /// </summary>
        /// <returns>How much space the element occupies when drawn</returns>
        public SizeF GetElementSize()
        {
            var s1 = Targets.GetElementSize();
            var s2 = Source.GetElementSize();
            // The layout width is Source, margin, arrow, margin, then Targets; for example 220 +
            // 20 + 30 + 20 + 240 = 530 with both empty and Targets active.
            return new SizeF(s1.Width + innermargin * 2 + _arrowLength + s2.Width,
                         Math.Max(s1.Height, s2.Height));
        }

        /// <summary>
        /// Retrieve the measurement unit of the element.
        /// </summary>
        /// <returns>The measurement unit of the element.</returns>
        public string GetMeasurementUnit() => Source.IsWorking() ? Source.GetMeasurementUnit() : "";

        /// <summary>
        /// Gets the number of parameters that this object contains.
        /// </summary>
        /// <returns>How many parameter slots that must be filled to define the EqUnitOrPort.</returns>
        public int GetParameterCount() => 2;

        /// <summary>
        /// Returns whether or not the element is fully defined
        /// </summary>
        /// <returns>true if the element is fully defined</returns>
        public bool IsWorking() => Source.IsWorking() && Targets.IsWorking();

        public bool RequiresEnergy() => Source.RequiresEnergy() || Targets.RequiresEnergy();
        /// <summary>
        /// (Does nothing)
        /// </summary>
        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        /// <summary>
        /// Draws the element.
        /// </summary>
        /// <param name="gr">The graphics instance</param>
        /// <param name="left">left position for drawing</param>
        /// <param name="cy">center-y position for drawing</param>
        public void Paint(Graphics gr, float left, float cy)
        {
            var cx = left;
            var size = Source.GetElementSize();
            Source.Paint(gr, cx, cy);
            cx += size.Width + innermargin;
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division , cx, cy, cx + _arrowLength, cy);
            // The arrowhead strokes start at 70% of the arrow length and 30% of it above or below
            // the axis; with a length of 30 they start 21 along and 9 off the axis.
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division , cx + _arrowLength * 0.7f, cy + _arrowLength * 0.3f, cx + _arrowLength, cy);
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division , cx + _arrowLength * 0.7f, cy - _arrowLength * 0.3f, cx + _arrowLength, cy);
            cx += _arrowLength + innermargin;
            Targets.Paint(gr, cx, cy);
        }

        /// <summary>
        /// Invokes RegisterDropAreas in both Source and Targets.
        /// </summary>
        /// <param name="equation">The tab containing the equation.</param>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            Source.RegisterDropAreas(equation);
            Targets.RegisterDropAreas(equation);
        }
        
        /// <summary>
        /// Checks whether or not the region is dependent on the given object. If so, the element will perform the appropriate
        /// commands in the list to avoid dependence on the object.
        /// </summary>
        /// <param name="o">The object</param>
        /// <param name="lst">The list of commands</param>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            Source.RemoveDependents(o, lst);
            Targets.RemoveDependents(o, lst);
        }

        /// <summary>
        /// Returns whether or not the element is dependent on a given object.
        /// </summary>
        /// <param name="o">The object that the element might dependent on.</param>
        /// <returns></returns>
        public bool IsDependent(object o) => false;

        /// <summary>
        /// Updates the parameters in Source and Targets. The parameters are not independent. Source expects the 
        /// first parameter passed to it. Targets expects the second parameter passed to it.
        /// </summary>
        /// <param name="args">The parameters.</param>
        public void SetParameters(params string[] args)
        {
            // args needs at least two entries, or this throws.
            Source.SetParameters(args[0]);
            Targets.SetParameters(args[1]);
        }

        /// <summary>
        /// Returns the parameter in the parameter slot i where i is index. Targets expects the second parameter passed to it.
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns>The parameter in index</returns>
        public string GetParameter(int index)
        {
            // Both children ignore the index, so 0 is passed to each.
            return index == 0 ? Source.GetParameter(0) : Targets.GetParameter(0);
        }

        /// <summary>
        /// Returns whether or not the element will accept a drop candidate.
        /// </summary>
        /// <param name="o">The drop candidate</param>
        /// <returns>True if the element will accept the drop candidate.</returns>
        public bool WillAcceptDrop(object o) => false;

        // This element does not allow registration of drop candidates.
        public void DropReset()
        {
        }

        /// <summary>
        /// Finds the leaf IEqElement at the selected position, if any.
        /// </summary>
        /// <param name="x">The x position</param>
        /// <param name="y">The y position</param>
        /// <returns>The leaf element under the selected position</returns>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            var e = Source.GetLeafElementAtPosition(x, y);
            return e ?? Targets.GetLeafElementAtPosition(x, y);
        }

        /// <summary>
        /// Constructs the XMl code that defines this element.
        /// </summary>
        /// <param name="sbuilder">An IStringBuilder to append the code.</param>
        /// <param name="tab">xml indentation</param>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqmap");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            Source.ObjectXml(sbuilder, tab + "  ");
            Targets.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqmap");
        }

        /// <summary>
        /// Constructs the Element from its representation in Xml.
        /// </summary>
        /// <param name="node">The Xmlnode containing the element definition.</param>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Children are read by position: Source first and Targets second, matching ObjectXml.
            Source.FromXml(node.ChildNodes[0], tab);
            Targets.FromXml(node.ChildNodes[1], tab);
        }
        #endregion

        #region Fields
        // The project owning the equation 
        private BasicProject _project;

        // The tab containing the equation
        private GeneralEquation _tab;

        // The inner margin between the element and the drop area
        private const int innermargin = 20;

        // The length of the arrow
        private float _arrowLength = 30f;
        #endregion
    }
}
