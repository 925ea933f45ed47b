using System;
using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.GUI.Panels.PlantWide.Commands;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// Implements a calculated signal in the equation editing window
    /// </summary>
    internal class EqCalc : IEqElement
    {
        #region Member variables

        /// <summary>
        /// The parent tab
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// The margins
        /// </summary>
        private const int innermargin = 20;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Constructor
        /// </summary>
        public EqCalc(GeneralEquation tab, IEqElement parent)
        {
            // Only the controller drop area receives units; the CV drop area is shown and
            // registered only once the dropped controller unit declares a "HasCV" attribute set to
            // true.
            Parent = parent;
            _tab = tab;
            Name = "Calc";
            CV = new EqDropArea(tab, this);
            CV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CV";
            CV.Name = "CV";
            CV.AllowPort = true;
            CV.AllowUnit = true;
            Controller = new EqDropArea(tab, this);
            Controller.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CONTROLLER";
            Controller.Name = "Calculated";
            Controller.AllowUnit = true;
            Controller.AllowPort = false;
            // The controller starts out with the no-variable parameter, so a calculated signal
            // exposes no MV of its own.
            Controller.SetParameters(Sumo.Support.DataManipulation.Constants.Equations.NoVariable);
        }

        #endregion

        #region Drop areas

        /// <summary>
        /// The receiver for the CV signal
        /// </summary>
        public EqDropArea CV { get; set; }

        /// <summary>
        /// The receiver for the controller
        /// </summary>
        public EqDropArea Controller { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The parent
        /// </summary>
        public IEqElement Parent { get; set; }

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
        /// Gets the number of subelements
        /// </summary>
        public int GetElementCount(HashSet<int> units)
        {
            // The CV area is counted even when IsCVPresent is false, so a CV left over from an
            // earlier controller still adds to the count.
            return CV.GetElementCount(units) + Controller.GetElementCount(units);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // A calculated signal contributes no code of its own.
            return "";
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public SizeF GetElementSize()
        {
            // Fixed height of the element
            float height = 220;

            // Calculate total size
            return new SizeF(0 + CV.GetElementSize().Width + Controller.GetElementSize().Width + 3 * innermargin, height);

        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetMeasurementUnit()
        {
            // An empty unit is returned because a calculated signal has no MV to take a unit from.
            return "";
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public int GetParameterCount()
        {
            // Only the CV argument is a parameter, so SetParameters and GetParameter work on index
            // 0 alone.
            return 1;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool IsWorking()
        {
            // A missing CV is not an error: when the controller unit has no CV, only the
            // controller area has to be filled.
            return (!IsCVPresent() || CV.IsWorking()) && Controller.IsWorking();
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool RequiresEnergy()
        {
            // Energy is required only through a present CV; a CV left in place after switching to
            // a controller without one is ignored.
            return IsCVPresent() && CV.RequiresEnergy();
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            // Start at the left
            var curleft = left;

            // Draw the controller dropzone
            var sz = Controller.GetElementSize();
            // Drawing order must match GetElementSize: controller, then margin, then the bracketed
            // CV. The width there counts the CV and three margins but not the brace widths.
            Controller.Paint(gr, curleft, cy);
            curleft += sz.Width + innermargin;

            // Write arguments
            string txt;
            // Without a CV the controller is shown as a function of time, and the CV area is not
            // drawn, so it cannot be hit.
            if (IsCVPresent())
            {
                // Draw a left brace
                txt = "(";
                sz = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz.Height / 2));
                curleft += sz.Width + innermargin;
                sz = CV.GetElementSize();
                CV.Paint(gr, curleft, cy);
                curleft += sz.Width + innermargin;

                // Write right brace
                txt = ")";
                sz = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz.Height / 2));
            }
            else
            {
                // Write the time argument
                txt = "(TIME)";
                sz = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz.Height / 2));
            }
        }

        /// <summary>
        /// Checks whether the CV of a controller is present
        /// </summary>
        /// <returns></returns>
        public bool IsCVPresent()
        {
            // A controller area with no unit counts as having no CV, so the element still draws
            // and validates while empty.
            if (Controller == null || Controller.Target == null || Controller.Target.Unit == null) return false;
            return Controller.Target.Unit.Attributes.PULevelAttributes.ContainsKey("HasCV") && Controller.Target.Unit.Attributes.PULevelAttributes["HasCV"].Value;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            // The CV is registered as a drop target only while the controller asks for it, which
            // keeps drops out of a hidden area.
            if (IsCVPresent())
                CV.RegisterDropAreas(equation);
            Controller.RegisterDropAreas(equation);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            // Remove further dependencies
            CV.RemoveDependents(o, lst);
            // Removals added by the CV above are excluded from the comparison below. Only entries
            // added by the controller area mean its unit is being removed.
            var pre = lst.Count;

            // The unit is captured before RemoveDependents runs, because that call may clear the
            // target, and the unit is still needed for the RemoveUnitCommand.
            ProcUnit u = (Controller.Target == null) ? null : Controller.Target.Unit;
            Controller.RemoveDependents(o, lst);

            // The controller unit also has to be deleted
            if (pre != lst.Count)
            {
                // The tab is deleted right away through the undo manager instead of being queued
                // in lst. The unit removal is queued with the caller's other commands.
                UndoManager.Instance.Execute(new DeletePlantwideTabCommand(_tab.Project, GSE.PlantWide, _tab.Parent as GeneralEquationTab));
                lst.Add(new RemoveUnitCommand(_tab.Project, _tab.Project.Plant, u));
            }
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool IsDependent(object o)
        {
            // This element is never dependent
            return false;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void SetParameters(params string[] args)
        {
            // Only args[0] is read. Callers must pass at least one argument or an
            // IndexOutOfRangeException follows.
            CV.SetParameters(args[0]);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetParameter(int index)
        {
            return CV.GetParameter(0);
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
            // The CV is tested even when hidden, so a stale CV area can still be hit if its stored
            // bounds overlap.
            var p = CV.GetLeafElementAtPosition(x, y);
            if (p == null)
            {
                p = Controller.GetLeafElementAtPosition(x, y);
            }
            return p;
        }

        #endregion

        #region XML

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            // Children are written in a fixed order, CV then controller. FromXml reads them back
            // by position, so the two methods must change together.
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqcalc");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            CV.ObjectXml(sbuilder, tab + "  ");
            Controller.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqcalc");
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Children are read by index, not by name. Any whitespace or comment nodes in the XML
            // would shift the positions.
            CV.FromXml(node.ChildNodes[0], tab);
            Controller.FromXml(node.ChildNodes[1], tab);
        }
        #endregion
    }
}
