using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.EquationDefinitions.Commands;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// The EqFlowDependence class represents the expression "Unit01 %flow of Unit02"
    /// </summary>
    internal class EqFlowDependence : IEqElement
    {
        #region Properties

        /// <summary>
        /// The element containing this element.
        /// </summary>
        public IEqElement Parent { get; set; }

        /// <summary>
        /// The calculated element in "Unit01 %flow of Unit02"
        /// </summary>
        public EqDropArea Calculated { get; set; }

        /// <summary>
        /// The base element in "Unit01 %flow of Unit02"
        /// </summary>
        public EqDropArea Base { get; set; }

        /// <summary>
        /// Returns te owning tab.
        /// </summary>
        public GeneralEquation Tab => _tab;

        /// <summary>
        /// The name of this element. The name will be used when constructing the tags in the equation. (For example "&lt;Base&gt;")
        /// </summary>
        public string Name { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new element using a Tab and a Parent
        /// </summary>
        /// <param name="tab">The tab containing the Element.</param>
        /// <param name="parent">The parent of the Element.</param>
        public EqFlowDependence(GeneralEquation tab, IEqElement parent)
        {
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "FlowDependence";
            // The sub-areas get this element's parent, not this element, as their Parent.
            Base = new EqDropArea(tab, parent)
            {
                TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_BASE",
                Name = "Base"
            };
            // Calculated accepts only units.
            Calculated = new EqDropArea(tab, parent)
            {
                TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CALCULATED",
                Name = "Calculated",
                AllowUnit = true,
                AllowPort = false
            };
            // Base accepts only ports; together with Calculated this gives "unit %flow of port".
            Base.AllowPort = true;
            Base.AllowUnit = false;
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
        public int GetElementCount(HashSet<int> units) => Base.GetElementCount(units) + Calculated.GetElementCount(units);

        /// <summary>
        /// Retrieves the size of the element
        /// </summary>
        /// <returns>How much space the element occupies when drawn</returns>
        public SizeF GetElementSize()
        {
            // The height is fixed at 220, the size of an empty drop area, even if a child reports
            // a taller size.
            var height = 220f;
            // Width is both children plus two margins plus the text width. _textwidth is zero
            // until the first Paint, so the size grows after the first draw; for example 220 + 220
            // + 40 + 0 = 480 before painting.
            return new SizeF(0 + Calculated.GetElementSize().Width + Base.GetElementSize().Width + innermargin * 2 + _textwidth, height);
        }

        /// <summary>
        /// Retrieve the measurement unit of the element.
        /// </summary>
        /// <returns>The measurement unit of the element.</returns>
        public string GetMeasurementUnit() => "";

        /// <summary>
        /// Gets the number of parameters that this object contains.
        /// </summary>
        /// <returns>How many parameter slots that must be filled to define the EqUnitOrPort.</returns>
        public int GetParameterCount() => 2;

        /// <summary>
        /// Returns whether or not the element is fully defined
        /// </summary>
        /// <returns>true if the element is fully defined</returns>
        public bool IsWorking()
        {
            // Both slots must be filled and defined.
            return Calculated.IsWorking() && Base.IsWorking();
        }

        public bool RequiresEnergy() => Calculated.RequiresEnergy() || Base.RequiresEnergy();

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
            // The layout is Calculated, then the translated text, then Base, separated by
            // innermargin on each side of the text.
            float cx = left;
            var size = Calculated.GetElementSize();
            Calculated.Paint(gr, cx, cy);

            cx += size.Width + innermargin;
            string str = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECETEXT");
            size = gr.MeasureString(str, _tab.TitleFont);
            gr.DrawString(str, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, cx, cy - (size.Height * 0.5f));
            // The text width is remembered here because GetElementSize has no Graphics object to
            // measure with.
            _textwidth = size.Width;

            cx += _textwidth + innermargin;
            Base.Paint(gr, cx, cy);
        }

        /// <summary>
        /// Invokes RegisterDropAreas in both Base and Calculated.
        /// </summary>
        /// <param name="equation">The tab containing the equation.</param>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            Calculated.RegisterDropAreas(equation);
            Base.RegisterDropAreas(equation);
        }
        
        /// <summary>
        /// Checks whether or not the region is dependent on the given object. If so, the element will perform the appropriate
        /// commands in the list to avoid dependence on the object.
        /// </summary>
        /// <param name="o">The object</param>
        /// <param name="lst">The list of commands</param>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            // Each slot clears its own target if that target depends on the object; both may add a
            // command.
            Base.RemoveDependents(o, lst);
            Calculated.RemoveDependents(o, lst);
        }

        /// <summary>
        /// Returns whether or not the element is dependent on a given object.
        /// </summary>
        /// <param name="o">The object that the element might dependent on.</param>
        /// <returns></returns>
        public bool IsDependent(object o) => false;

        /// <summary>
        /// Updates the parameters of Calculated and Base. The first parameter goes to Calculated, the second to Base.
        /// </summary>
        /// <param name="args">The parameters</param>
        public void SetParameters(params string[] args)
        {
            // args needs at least two entries, or this throws.
            Calculated.SetParameters(args[0]);
            Base.SetParameters(args[1]);
        }
        
        /// <summary>
        /// Returns the parameter in the parameter slot i where i is index. 
        /// For index zero the parameter within Calculated is returned, otherwise the parameter within Base.
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns>The parameter in index</returns>
        public string GetParameter(int index)
        {
            // Base.GetParameter ignores its index, so passing 1 returns the same value as passing
            // 0.
            return index == 0 ? Calculated.GetParameter(0) : Base.GetParameter(1);
        }

        /// <summary>
        /// Returns whether or not the element will accept a drop candidate.
        /// </summary>
        /// <param name="o">The drop candidate</param>
        /// <returns>True if the element will accept the drop candidate.</returns>
        public bool WillAcceptDrop(object o) => false;

        // This element does not allow the registration of drop candidates, so this method has no body.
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
            // Base is hit tested before Calculated.
            var e = Base.GetLeafElementAtPosition(x, y);
            return e ?? Calculated.GetLeafElementAtPosition(x, y);
        }

        /// <summary>
        /// Constructs the XMl code that defines this element.
        /// </summary>
        /// <param name="sbuilder">An IStringBuilder to append the code.</param>
        /// <param name="tab">xml indentation</param>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqflowdependence");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            Calculated.ObjectXml(sbuilder, tab + "  ");
            Base.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqflowdependence");
        }

        /// <summary>
        /// Constructs the Element from its representation in Xml.
        /// </summary>
        /// <param name="node">The Xmlnode containing the element definition.</param>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Children are read by position: the first must be Calculated and the second Base,
            // matching the order ObjectXml writes them.
            Calculated.FromXml(node.ChildNodes[0], tab);
            Base.FromXml(node.ChildNodes[1], tab);
        }
        #endregion

        #region Fields
        // The project owning the equation
        private BasicProject _project;

        // The tab containing the equation
        private GeneralEquation _tab;

        // The width of the text between Calculated and Base, as last drawn
        private float _textwidth;

        // The inner margin between the elements and the text
        private const int innermargin = 20;
        #endregion
    }
}
