/*
 * Builds the HRT general equation: a ratio division whose numerator sums "L.V" over units only and
 * whose denominator sums "Q" over ports only, plus one exported ratio parameter that defaults to
 * 1. CreateEq wires up the tree, one control mark prototype and a code-generation hook.
 * SetupParameters rebuilds the ratio parameter from the tab's current name and title, and
 * GetCoreCommands reruns it before emitting a set command. The scheme is never a controller or
 * active and names no manipulated unit or symbol.
 */
using System;
using System.Drawing;
using Sumo.Translation;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class HRTScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name { get { return "HRT"; } }

        public string RegName { get { return "HRT"; } }

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);
            tab.Chart.EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_HRT";
            EqRatiodDivision div = new EqRatiodDivision(tab.Chart, null);
            EqSum upsum = new EqSum(tab.Chart, div);
            EqSum lowsum = new EqSum(tab.Chart, div);
            div.Upper = upsum;
            div.Lower = lowsum;
            upsum.AllowPorts = false;
            lowsum.AllowUnits = false;

            upsum.SetParameters(new string[]{"L.V"});
            lowsum.SetParameters(new string[]{"Q"});


            tab.Chart.LabelHelp=LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_HRT_HELPTEXT");

            tab.Chart.RootElement = div;

            ControlledMark controlPrototype = new ControlledMark(tab.Chart);
            // The prototype keys the list into which AddMarkCommand files marks cloned from it.
            tab.Chart.Marks[controlPrototype] = new MaxedList<IEqMark>(1);

            // SetupParameters fills Rows[0] in place, so the row must exist before the call.
            tab.Chart.Parameters.Rows.Add(new Parameter());
            SetupParameters(tab.Chart);
            // Every parameter starts at its default, here "1".
            foreach (Parameter p in tab.Chart.Parameters.Rows)
                p.Value = p.DefaultValue;

            Action<PlantwideInfo> extra = delegate(PlantwideInfo pinfo)
            {
                // At generation time the division gets a third parameter, the ratio name, and that
                // name is declared as a plantwide parameter with value "1". For example, tab
                // SumoName "HRT1" gives "HRT1_ratio". The first two division parameters are kept
                // unchanged.
                string divider=tab.Chart.SumoName+"_ratio";
                div.SetParameters(new string[] { div.GetParameter(0), div.GetParameter(1),
                divider });
                
                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(divider, "1", "", null));
            };
            tab.Chart.ExtraEquations.Add(extra);

            return tab;
        }

        public bool SetupParameters(GeneralEquation tab)
        {
           tab.ExportsParameters=true;
            tab.Parameters.Name = tab.Page.Title;
            tab.Parameters.Owner = tab.Project.Plant.HRTUnit.Parameters;
            // Clearing before the Add lets repeated calls, including the one in every
            // GetCoreCommands, rebuild the entry under the current symbol.
            tab.Parameters.Table.Clear();
            Parameter p;
            p = tab.Parameters.Rows[0];
            p.Key = p.Symbol = string.Format("{0}_ratio", tab.SumoName);
            p.Table = tab.Parameters;
            p.SumoName = string.Format("Sumo__Plant__param__{0}_ratio", tab.SumoName);
            p.Name = tab.Page.Title+" Ratio";
            p.Unit = "-";
            p.HighLimit = Double.MaxValue;
            p.LowLimit = 0;
            p.DefaultId = p.DefaultValue = "1";
            p.DropOnExpand = false;
            p.Collection=tab.Project.Plant.HRTUnit.Parameters;
            tab.Parameters.Table.Add(p.Symbol, p);
            
            return true;
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {            SetupParameters(tab);
            // SetupParameters always sets ExportsParameters to true, so one line is emitted per
            // row, e.g. "set Sumo__Plant__param__HRT1_ratio 1;".
            if (tab.ExportsParameters)
                foreach (Parameter p in tab.Parameters.Rows)
                    sbuild.Append(string.Format("set {0} {1};", p.SumoName, p.Value));
        }

        public bool IsUniqueController(GeneralEquation tab)
        {
            return false;
        }

        public bool IsActive(GeneralEquation tab)
        {
            return false;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
            //empty
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return UnitPalette.Instance().Units["hrticon"].Shared.Images[0].Image;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Only the equation's own name is recognised; its unit comes from the root division.
            if (var == tab.SumoName)
            {
                unit = tab.RootElement.GetMeasurementUnit();
                return true;
            }
            else
            {
                unit = "";
                return false;
            }
        }

        public ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }

        #endregion
    }
}
