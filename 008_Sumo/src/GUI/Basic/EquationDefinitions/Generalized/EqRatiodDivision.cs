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
    /// Implements a division operation in the equation builder. Unlike
    /// its sibling element EqDivision, it allows a ratio to be specified
    /// as the third argument of the division
    /// </summary>
    internal class EqRatiodDivision : IEqElement
    {
        #region Member variables

        /// <summary>
        /// The parent tab holding the equation
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// Holds the width of the text
        /// </summary>
        private float _textwidth;

        #endregion

        #region Lifecycle 

        /// <summary>
        /// Constructor
        /// </summary>
        public EqRatiodDivision(GeneralEquation tab, IEqElement parent)
        {
            _tab = tab;
            Parent = parent;
            Name = "RatiodDivision";
        }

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
        /// The ratio variable
        /// </summary>
        public string RatioVariable { get; set; } = "ratio";

        /// <summary>
        /// The tab holding the equation 
        /// </summary>
        public GeneralEquation Tab => _tab;

        /// <summary>
        /// The name of the element
        /// </summary>
        public string Name { get; set; }

        #endregion
        #region Interface implementation

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // Produces (upper/(ratio*lower)). For example, "a", "b" and the default "ratio" give
            // "(a/(ratio*b))". Upper and Lower must be set before code is generated.
            return $"({(Upper.GetElementCode(ignoreMarks, paramns))}/({RatioVariable}*{Lower.GetElementCode(ignoreMarks, paramns)}))";
        }

        /// <summary>
        /// Gets the number of subelements
        /// </summary>
        public int GetElementCount(HashSet<int> units)
        {
            // Upper and Lower are not created by the constructor. They must be assigned before any
            // of these methods are called, or a NullReferenceException follows.
            return Upper.GetElementCount(units) + Lower.GetElementCount(units);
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

            // The ratio is treated as having no unit, so the result is simply the upper unit
            // divided by the lower unit.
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
            // Index 2 is the ratio variable name, not a child element.
            return 3;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetParameter(int index)
        {
            switch (index)
            {
                case 0:
                    return Upper.GetParameter(0);
                case 1:
                    return Lower.GetParameter(0);
                case 2:
                    return RatioVariable;
                default:
                    // Any index other than 0, 1 or 2 is rejected.
                    throw new ArgumentException($"called GetParameter({index}) from EqRatiodDivision");
            }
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
            Upper.Paint(gr, left + 20, cy - szupper.Height / 2 - 20);
            var dx = left + 20;
            // The label always shows "ratio", even when RatioVariable holds a different name.
            string text = "ratio * (";
            var szarg = gr.MeasureString(text, _tab.TitleFont);
            gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, dx, cy + szlower.Height / 2 + 20 - szarg.Height / 2);
            _textwidth = szarg.Width;
            dx += _textwidth;
            // The lower operand is shifted right by the label width, so a wide label can reach
            // past the division line drawn above.
            Lower.Paint(gr, dx, cy + szlower.Height / 2 + 20);
            dx += szlower.Width;
            gr.DrawString(")", _tab.TitleFont, SumoSettings.CommonColors.Br_Black, dx, cy + szlower.Height / 2 + 20 - szarg.Height / 2);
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
            Upper.SetParameters(args[0]);
            Lower.SetParameters(args[1]);
            // Exactly three arguments are expected; args[2] becomes the ratio name and is copied
            // straight into the generated code.
            RatioVariable = args[2];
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
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqratioddivision");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            // The ratio name is written as an attribute; FromXml falls back to "ratio" when it is
            // missing.
            ProjectXmlHelper.AddXmlParam(sbuilder, "ratio", RatioVariable);
            sbuilder.Append(">\n");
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
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqratioddivision");
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            RatioVariable = ProjectXmlHelper.ReadParamString(node, "ratio", "ratio");
            // Upper and lower are matched by name, so their order does not matter. Any other
            // child, including whitespace text, throws.
            foreach (XmlNode subnode in node.ChildNodes)
            {
                switch (subnode.Name)
                {
                    case "upper":
                        // Only the first child of the wrapper is read; the element wrapped inside
                        // must come first.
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
