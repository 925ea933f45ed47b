using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// Implements a division operation in the equation builder
    /// </summary>
    internal class EqDivision : IEqElement
    {
        #region Member variables

        /// <summary>
        /// The parent tab holding the equation
        /// </summary>
        private GeneralEquation _tab;
        #endregion

        #region Properties

        /// <summary>
        /// The parent
        /// </summary>
        public IEqElement Parent { get; set; }

        /// <summary>
        /// The upper divisor
        /// </summary>
        public IEqElement Upper { get; set; }

        /// <summary>
        /// The lower divisor
        /// </summary>
        public IEqElement Lower { get; set; }

        /// <summary>
        /// The tab holding the equation 
        /// </summary>
        public GeneralEquation Tab => _tab;

        /// <summary>
        /// The name of the element
        /// </summary>
        public string Name { get; set; }

        #endregion

        #region Lifecycle
        /// <summary>
        /// Constructor
        /// </summary>
        public EqDivision(GeneralEquation tab, IEqElement parent)
        {
            _tab = tab;
            Parent = parent;
            Name = "Division";
        }

        #endregion

        #region Interface implementation

        /// <summary>
        /// Gets the number of subelements
        /// </summary>
        public int GetElementCount(HashSet<int> units)
        {
            // Upper and Lower are not created by the constructor and must be assigned before these
            // methods are used.
            return Upper.GetElementCount(units) + Lower.GetElementCount(units);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // The division is always wrapped in parentheses so it nests correctly. For example,
            // "a" and "b+c" give "(a/b+c)": the lower operand is not wrapped separately, so its
            // own code must carry any brackets it needs.
            return $"({Upper.GetElementCode(ignoreMarks, paramns)}/{Lower.GetElementCode(ignoreMarks, paramns)})";
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public SizeF GetElementSize()
        {
            // Get sizes of divisors
            var szupper = Upper.GetElementSize();
            var szlower = Lower.GetElementSize();

            // Create combined size by choosing width of largest element
            float width = (szupper.Width > szlower.Width ? szupper.Width : szlower.Width) + 2 * 20;

            // Calculate total size
            return new SizeF(width, szupper.Height + szlower.Height + 2 * 20);

        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetMeasurementUnit()
        {

            string upper = Upper.GetMeasurementUnit();
            string lower = Lower.GetMeasurementUnit();

            // The units are combined by dividing the upper unit by the lower one.
            UnitCalculator num = new UnitCalculator(upper);
            UnitCalculator den = new UnitCalculator(lower);

            num.Divide(den);

            return num.ToString();

        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public int GetParameterCount()
        {
            // Any index other than 0 is treated as the lower operand.
            return 2;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetParameter(int index)
        {
            return index == 0 ? Upper.GetParameter(0) : Lower.GetParameter(0);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            Upper.RemoveDependents(o, lst);
            Lower.RemoveDependents(o, lst);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool IsDependent(object o)
        {
            // A division is never dependent
            return false;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool IsWorking()
        {
            return Upper.IsWorking() && Lower.IsWorking();
        }
        
        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool RequiresEnergy()
        {
            return Upper.RequiresEnergy() || Lower.RequiresEnergy();
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void ObjectDropped(object o, List<ICommand> lst)
        {
            // A division cannot hold objects
            throw new NotSupportedException();
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            // Get element sizes
            var szupper = Upper.GetElementSize();
            var szlower = Lower.GetElementSize();

            // Create combined size
            var width = szupper.Width > szlower.Width ? szupper.Width : szlower.Width;

            gr.DrawLine(SumoSettings.EquationColors.Pen_Division, left, cy, left + width + 2 * 20, cy);
            // Each operand is centred 20 pixels plus half its own height away from the line, which
            // matches the height computed in GetElementSize.
            Upper.Paint(gr, left + 20, cy - szupper.Height / 2 - 20);
            Lower.Paint(gr, left + 20, cy + szlower.Height / 2 + 20);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            Upper.RegisterDropAreas(equation);
            Lower.RegisterDropAreas(equation);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void SetParameters(params string[] args)
        {
            // At least two arguments are required; any beyond that are ignored.
            Upper.SetParameters(args[0]);
            Lower.SetParameters(args[1]);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void DropReset()
        {
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            var res = Upper.GetLeafElementAtPosition(x, y);
            return res ?? Lower.GetLeafElementAtPosition(x, y);
        }

        #endregion

        #region XML

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqdivision");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            // Each operand is wrapped in an upper or lower tag, so FromXml can match the operands
            // by name instead of by position.
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.StartXmlTag(sbuilder, "upper");
            sbuilder.Append(">\n");
            Upper.ObjectXml(sbuilder, tab + "    ");
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.CloseXmlTag(sbuilder, "upper");
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.StartXmlTag(sbuilder, "lower");
            sbuilder.Append(">\n");
            Lower.ObjectXml(sbuilder, tab + "    ");
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.CloseXmlTag(sbuilder, "lower");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqdivision");
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Any child that is not upper or lower throws, including whitespace text nodes.
            foreach (XmlNode subnode in node.ChildNodes)
            {
                switch (subnode.Name)
                {
                    case "upper":
                        Upper.FromXml(subnode.ChildNodes[0], tab);
                        break;
                    case "lower":
                        Lower.FromXml(subnode.ChildNodes[0], tab);
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected node in division: " + subnode.Name);
                }
            }
        }
        #endregion
    }
}
