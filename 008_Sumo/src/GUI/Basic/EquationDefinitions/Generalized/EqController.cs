using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Panels.PlantWide.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// Implements a controller in the equation editing window
    /// </summary>
    internal class EqController : IEqElement
    {
        #region Member variables

        /// <summary>
        /// The project of the equation
        /// </summary>
        private Logic.Projects.V1.BasicProject _project;

        /// <summary>
        /// The tab holding the equation 
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// Holds the width of the text
        /// </summary>
        private float _textwidth;

        /// <summary>
        /// The margins
        /// </summary>
        private const int innermargin = 20;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Constructor
        /// </summary>
        public EqController(GeneralEquation tab, IEqElement parent)
        {
            // An MV = Controller(CV) assignment. The MV can be hidden through HasMV, in which case
            // the page title stands on the left-hand side.
            Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "Controller";
            CV = new EqDropArea(tab, this);
            CV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CV";
            CV.Name = "CV";
            CV.AllowPort = true;
            CV.AllowUnit = true;
            MV = new EqDropArea(tab, this);
            MV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_MV";
            MV.Name = "MV";
            MV.AllowPort = false;
            MV.AllowUnit = true;
            Controller = new EqDropArea(tab, this);
            Controller.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CONTROLLER";
            Controller.Name = "Calculated";
            Controller.AllowUnit = true;
            Controller.AllowPort = false;
            // The controller's parameter is fixed to "MV", which marks it as producing the
            // manipulated variable.
            Controller.SetParameters("MV");
        }

        #endregion

        #region Drop areas

        /// <summary>
        /// The receiver for the left hand side signal
        /// </summary>
        public EqDropArea MV { get; set; }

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

        /// <summary>
        /// Whether the element has an MV argument
        /// </summary>
        public bool HasMV { get; set; } = true;

        #endregion

        #region Interface implementation

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            return "";
        }

        /// <summary>
        /// Gets the number of subelements
        /// </summary>
        public int GetElementCount(HashSet<int> units)
        {
            // All three areas are counted regardless of HasMV or IsCVPresent.
            return CV.GetElementCount(units) + Controller.GetElementCount(units) + MV.GetElementCount(units);
        }
        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public SizeF GetElementSize()
        {
            // Fixed height of the element
            float height = 220;

            // Calculate total size
            return new SizeF(0 + MV.GetElementSize().Width + CV.GetElementSize().Width + Controller.GetElementSize().Width + 6 * innermargin + _textwidth * 3, height);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetMeasurementUnit()
        {
            // The MV's unit is used only once the MV is filled; otherwise the unit is empty.
            if (MV.IsWorking()) return MV.GetMeasurementUnit();
            return "";
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public int GetParameterCount()
        {
            // Index 0 is the MV and index 1 is the CV; any other index is treated as the CV by
            // GetParameter.
            return 2;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool IsWorking()
        {
            // The MV must not be code
            if (MV.Target != null)
            {
                // Validation also changes state: it forbids code in the MV target every time it
                // runs, so an MV can only be a unit or a port.
                MV.Target.AllowCode = false;
            }

            // The MV is required even when HasMV is false, because this check does not consult
            // HasMV.
            return (MV.IsWorking() && (!IsCVPresent() || CV.IsWorking()) && Controller.IsWorking());
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public bool RequiresEnergy()
        {
            return MV.RequiresEnergy() || (IsCVPresent() && CV.RequiresEnergy());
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
            string txt = "=";

            // Draw the MV dropzone
            if (HasMV)
            {
                var sz = MV.GetElementSize();
                MV.Paint(gr, curleft, cy);
                curleft += sz.Width + innermargin;
            }
            else
            {
                // With no MV area, the page title is written as the left-hand side, so the "="
                // text gets wider; Paint stores that width for GetElementSize.
                txt = $"{_tab.Page.Title} =";
            }

            // Draw equals sign
            var txtsize = gr.MeasureString(txt, _tab.TitleFont);
            gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (txtsize.Height / 2));
            // The measured width is cached here because GetElementSize has no Graphics object to
            // measure text with.
            _textwidth = txtsize.Width;
            curleft += _textwidth + innermargin;

            // Draw the controller dropzone
            var sz2 = Controller.GetElementSize();
            Controller.Paint(gr, curleft, cy);
            curleft += sz2.Width + innermargin;

            // Write arguments
            if (IsCVPresent())
            {
                // Draw a left brace
                txt = "(";
                sz2 = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz2.Height / 2));
                curleft += sz2.Width + innermargin;
                sz2 = CV.GetElementSize();
                CV.Paint(gr, curleft, cy);
                curleft += sz2.Width + innermargin;

                // Write right brace
                txt = ")";
                sz2 = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz2.Height / 2));
            }
            else
            {
                // Write the time argument
                txt = "(TIME)";
                sz2 = gr.MeasureString(txt, _tab.TitleFont);
                gr.DrawString(txt, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, curleft, cy - (sz2.Height / 2));
            }
        }

        /// <summary>
        /// Checks whether the CV of a controller is present
        /// </summary>
        /// <returns></returns>
        public bool IsCVPresent()
        {
            if (Controller == null || Controller.Target == null || Controller.Target.Unit == null) return false;
            return Controller.Target.Unit.Attributes.PULevelAttributes.ContainsKey("HasCV") && Controller.Target.Unit.Attributes.PULevelAttributes["HasCV"].Value;
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            if (HasMV)
                MV.RegisterDropAreas(equation);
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
            MV.RemoveDependents(o, lst);
            CV.RemoveDependents(o, lst);
            // The controller's removals go into a separate list so that its own effect is detected
            // without counting the MV and CV entries.
            var pre = new List<ICommand>();
            ProcUnit u = (Controller.Target == null) ? null : Controller.Target.Unit;
            Controller.RemoveDependents(o, pre);

            // The controller unit also has to be deleted
            if (pre.Count != 0)
            {
                // The tab deletion runs right away through the undo manager; the unit removal
                // comes before the controller's own commands in lst.
                UndoManager.Instance.Execute(new DeletePlantwideTabCommand(_tab.Project, GSE.PlantWide, _tab.Parent as GeneralEquationTab));
                lst.Add(new RemoveUnitCommand(_tab.Project, _tab.Project.Plant, u));
                lst.AddRange(pre);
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
            // Exactly two arguments are expected: args[0] is the MV and args[1] is the CV.
            MV.SetParameters(args[0]);
            CV.SetParameters(args[1]);
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public string GetParameter(int index)
        {
            return index == 0 ? MV.GetParameter(0) : CV.GetParameter(0);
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
            var p = MV.GetLeafElementAtPosition(x, y);
            if (p == null)
            {
                p = CV.GetLeafElementAtPosition(x, y);
            }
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
            // Children are written in the order MV, CV, controller. FromXml depends on these
            // positions: 0 is the MV, 1 is the CV and 2 is the controller.
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqcontroller");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            MV.ObjectXml(sbuilder, tab + "  ");
            CV.ObjectXml(sbuilder, tab + "  ");
            Controller.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqcontroller");
        }

        /// <summary>
        /// Implementation of interface function
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // The controller is loaded first, probably so that a CV dependent on it is read after
            // its unit is known; the indexes stay tied to the write order above.
            Controller.FromXml(node.ChildNodes[2], tab);
            MV.FromXml(node.ChildNodes[0], tab);
            CV.FromXml(node.ChildNodes[1], tab);
        }
        #endregion
    }
}
