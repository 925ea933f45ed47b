/*
 * Models a subtraction in an equation as two sums, rendered as "(upper) − (lower)" and emitted as
 * "(upper-lower)". Most queries and edits are forwarded to both sums: element counts add up,
 * working needs both sides, energy needs either side, and drop areas, dependents and parameters
 * reach both. The unit and the parameter are read from the upper sum only. Layout depends on Paint
 * having run, because Paint measures the bracket width that GetElementSize later uses.
 */
using SumoGUITools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqSubtraction : IEqElement
    {
        GeneralEquation _tab;
        /// <summary>
        /// Horizontal gap in pixels between adjacent parts; GetElementSize and Paint must both use
        /// it for the box to match the drawing.
        /// </summary>
        const int innermargin = 20;

        public IEqElement Parent { get; set; }
        public EqSum Upper { get; set; }
        public EqSum Lower { get; set; }
        public GeneralEquation Tab { get { return _tab; } }
        public string Name { get; set; }

        /// <summary>
        /// Placeholder bracket width until the first Paint measures "(" in the title font; sizes
        /// computed before any Paint use this value.
        /// </summary>
        float _bracketWidth = 10f;

        public EqSubtraction(GeneralEquation tab, IEqElement parent)
        {
            _tab = tab; Parent = parent;
            Name = "Subtraction";
            Upper = new EqSum(tab, this);
            Lower = new EqSum(tab, this);
            // Both sides may be empty and still count as working, so IsWorking is true for a
            // subtraction whose sides have nothing dropped in yet.
            Upper.AllowEmpty = true;
            Lower.AllowEmpty = true;
        }

        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // Each side comes back as "0" when empty or as "(a+b)", so an empty upper and a lower
            // with one term "x" give "(0-(x))".
            return $"({Upper.GetElementCode(ignoreMarks, paramns)}-{Lower.GetElementCode(ignoreMarks, paramns)})";
        }

        public int GetElementCount(HashSet<int> units)
        {
            return Upper.GetElementCount(units) + Lower.GetElementCount(units);
        }

        public SizeF GetElementSize()
        {
            SizeF usize = Upper.GetElementSize();
            SizeF lsize = Lower.GetElementSize();
            // Width covers four brackets and the six margins that Paint places between the parts.
            // With 10 px brackets and sums 260 and 300 wide, that gives 260+300+120+40 = 720.
            return new SizeF(usize.Width + lsize.Width + 6 * innermargin + 4 * _bracketWidth, Math.Max(usize.Height, lsize.Height));
        }

        public string GetMeasurementUnit()
        {
            return Upper.GetMeasurementUnit();
        }

        public int GetParameterCount()
        {
            return 1;
        }

        public string GetParameter(int index)
        {
            // The index is ignored and only the upper sum is asked; this works because
            // SetParameters gives both sides the same value.
            return Upper.GetParameter(0);
        }

        public void RemoveDependents(object o, List<Support.Undomanager.ICommand> lst)
        {
            Upper.RemoveDependents(o, lst);
            Lower.RemoveDependents(o, lst);
        }

        public bool IsDependent(object o)
        {
            // The subtraction itself never refers to a unit or port, so a parent sum never drops
            // it as a dependent; cleanup happens inside the two sums through RemoveDependents.
            return false;
        }

        public bool IsWorking()
        {
            return Upper.IsWorking() && Lower.IsWorking();
        }

        public bool RequiresEnergy()
        {
            return Upper.RequiresEnergy() || Lower.RequiresEnergy();
        }

        public void ObjectDropped(object o, List<Support.Undomanager.ICommand> lst)
        {
        }

        void Paint_Minus(Graphics gr, float cx, float cy)
        {
            gr.DrawLine(Support.DataManipulation.SumoSettings.EquationColors.Pen_Division,
                cx - 10, cy, cx + 10, cy);
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            var Br_Black = Support.DataManipulation.SumoSettings.CommonColors.Br_Black;
            SizeF usize = Upper.GetElementSize();
            SizeF lsize = Lower.GetElementSize();

            // Steps left to right as ( margin upper margin ) margin minus margin ( margin lower
            // margin ), so the advances here must stay in step with the width formula in
            // GetElementSize.
            float cx = left;
            // (
            SizeF bsize = gr.MeasureString("(", _tab.TitleFont);
            // Stores the measured width so the next GetElementSize call matches what was just
            // drawn.
            _bracketWidth = bsize.Width;
            gr.DrawString("(", _tab.TitleFont, Br_Black, cx, cy - bsize.Height * 0.5f);
            cx += bsize.Width + innermargin;
            // Upper
            Upper.Paint(gr, cx, cy);
            cx += innermargin + usize.Width;
            // )
            gr.DrawString(")", _tab.TitleFont, Br_Black, cx, cy - bsize.Height * 0.5f);
            cx += bsize.Width + innermargin;
            // minus
            Paint_Minus(gr, cx, cy);
            cx += innermargin;
            // (
            gr.DrawString("(", _tab.TitleFont, Br_Black, cx, cy - bsize.Height * 0.5f);
            cx += bsize.Width + innermargin;
            // Lower
            Lower.Paint(gr, cx, cy);
            cx += innermargin + lsize.Width;
            // )
            gr.DrawString(")", _tab.TitleFont, Br_Black, cx, cy - bsize.Height * 0.5f);

        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            Upper.RegisterDropAreas(equation);
            Lower.RegisterDropAreas(equation);
        }

        public void SetParameters(params string[] args)
        {
            Upper.SetParameters(new string[] { args[0] });
            // Both sides get the first argument, so args needs at least one entry.
            Lower.SetParameters(new string[] { args[0] });
        }

        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        public void DropReset()
        {
            // no op
        }

        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            IEqElement rv = Upper.GetLeafElementAtPosition(x, y);
            // Upper is tried first; lower is consulted only when no leaf of upper lies at the
            // point.
            if (rv != null)
                return rv;
            else
                return Lower.GetLeafElementAtPosition(x, y);
        }

        public void ObjectXml(Support.DataManipulation.IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "eqminus");
            Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            sbuilder.Append(tab + "  ");
            Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "upper");
            sbuilder.Append(">\n");

            Upper.ObjectXml(sbuilder, tab + "    ");

            sbuilder.Append(tab + "  ");
            Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "upper");

            sbuilder.Append(tab + "  ");
            Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "lower");
            sbuilder.Append(">\n");

            Lower.ObjectXml(sbuilder, tab + "    ");

            sbuilder.Append(tab + "  ");
            Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "lower");

            sbuilder.Append(tab);
            Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "eqminus");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            // A bare sum node loads into the upper side only, and the lower side stays empty.
            if (node.Name == "eqsum")
            {
                Upper.FromXml(node, tab);
                return;
            }
            Name = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "name", Name);
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "upper":
                        // Each wrapper element is expected to hold the serialized sum as its first
                        // child node.
                        Upper.FromXml(n.ChildNodes[0], tab);
                        break;
                    case "lower":
                        Lower.FromXml(n.ChildNodes[0], tab);
                        break;
                    default:
                        // Any child other than upper or lower stops loading with an exception.
                        throw new InvalidOperationException("Unexpected node in division: " + n.Name);
                }
            }
        }
    }
}
