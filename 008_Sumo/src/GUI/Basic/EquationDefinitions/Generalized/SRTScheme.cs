/*
 * Builds the SRT general equation and an optional plantwide control that computes a Q target for a
 * marked element. The tree is a division of a units-only sum of "M_XTSSforSRT" over a ports-only
 * sum of "F_XTSS". A single control mark prototype decides whether control is in play. With
 * exactly one mark, SetupParameters exports a target parameter and a Boolean control switch, code
 * generation emits an if/else on that switch, and the marked element's unit and flow symbol become
 * the manipulated unit and symbol. SetActive flips the switch and, when a model is loaded, sends
 * it to the engine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
    class SRTScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name { get { return "SRT"; } }

        public string RegName { get { return "SRT"; } }

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);
            tab.Chart.EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_SRT";
            EqDivision div = new EqDivision(tab.Chart, null);
            EqSum upsum = new EqSum(tab.Chart, div);
            EqSum lowsum = new EqSum(tab.Chart, div);
            div.Upper = upsum;
            div.Lower = lowsum;
            upsum.AllowPorts = false;
            lowsum.AllowUnits = false;

            upsum.SetParameters(new string[]{"M_XTSSforSRT"});
            lowsum.SetParameters(new string[]{"F_XTSS"});


            tab.Chart.LabelHelp=LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_SRT_HELPTEXT");

            tab.Chart.RootElement = div;

            ControlledMark controlPrototype = new ControlledMark(tab.Chart);
            tab.Chart.Marks[controlPrototype] = new MaxedList<IEqMark>(1);

            // SetupParameters fills Rows[0] (target) and Rows[1] (control) in place, so both rows
            // must exist first.
            tab.Chart.Parameters.Rows.Add(new Parameter());
            tab.Chart.Parameters.Rows.Add(new Parameter());
            SetupParameters(tab.Chart);
            // Parameters start at their defaults: target "20" and control "0".
            foreach (Parameter p in tab.Chart.Parameters.Rows)
                p.Value = p.DefaultValue;

            Action<PlantwideInfo> extra = delegate(PlantwideInfo pinfo)
            {
                // Division parameters are reset on every generation run.
                div.SetParameters(new string[] { "M_XTSSforSRT", "F_XTSS" });
                // With no mark, the hook adds nothing beyond resetting the division parameters.
                if (tab.Chart.Marks[controlPrototype].Count == 1)
                {
                    IEqMark mark = tab.Chart.Marks[controlPrototype][0];
                    string codeLocation = "Codelocation(Integrated)";
                    // Example: chart SumoName "SRT1", marked unit "R1" and connector 2 give
                    // "SRT1_target", "SRT1_control", "R1..Q2_target" and "R1..param..Q2_target".
                    string targetParameter = string.Format("{0}_target", tab.Chart.SumoName);
                    string controlParameter = string.Format("{0}_control", tab.Chart.SumoName);
                    string targetParameterUnit = string.Format("{0}..Q{1}_target",
                        mark.AttachedTo.Unit.CalculatedSumoName, mark.AttachedTo.Connector);
                    string targetParameterManipulation=string.Format("{0}..param..Q{1}_target",
                        mark.AttachedTo.Unit.CalculatedSumoName, mark.AttachedTo.Connector);
                    string controlParameterUnit= HumanToAsciiConversion.Translate("Sumo__Plant__"+targetParameterUnit, "_");
                    string unit = mark.AttachedTo.GetMeasurementUnit();
                    List<string> parlist = new List<string>();
                    parlist.Add(mark.Symbol);
                    // The computed value is ((U/SRT1_target)-L)/X. U and L are the element codes
                    // of the two sums given the mark's symbol, and X is the XTSS name of the
                    // marked connector.
                    string code = string.Format("(({0}/{1})-{2})/{3}", upsum.GetElementCode(parlist, false), targetParameter,
                        lowsum.GetElementCode(parlist, false), HumanToAsciiConversion.SumoName(mark.AttachedTo.GetConnector(), "XTSS", false));
                    // Declares the target parameter (default 20, unit d) and the Boolean control
                    // switch (default 0).
                    pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(targetParameter, "20", "d", null));
                    pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(controlParameter, "0", "", "Boolean"));
                    // The emitted code pairs an if branch, built with the control parameter, that
                    // assigns the computed value to the unit's Q target with an else branch that
                    // assigns the unit's param Q target value instead.
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if", controlParameterUnit, codeLocation, controlParameter));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(targetParameterUnit, controlParameterUnit, code,
                        codeLocation, unit, null,"Partial if block"));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("else", controlParameterUnit, codeLocation, null));
                    pinfo.PlantwideCode.Add(
                        PCTSourceCodeExtension.CreateSumoCode(HumanToAsciiConversion.Translate("Sumo__Plant__"+targetParameterUnit, "_"),
                        controlParameterUnit, HumanToAsciiConversion.Translate("Sumo__Plant__"+targetParameterManipulation,"_"), codeLocation, unit,null,
                        "Partial if block")); 
                }
            };
            tab.Chart.ExtraEquations.Add(extra);

            return tab;
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            // Only the first entry of Marks is examined. CreateEq adds one prototype, so this is
            // the control mark list, and parameters are exported only while it holds exactly one
            // mark.
            bool hasMark= new List<MaxedList<IEqMark>>(tab.Marks.Values).First().Count == 1;
            tab.ExportsParameters=hasMark;
            tab.Parameters.Name = tab.Page.Title;
            tab.Parameters.Owner = tab.Project.Plant.SRTUnit.Parameters;
            // Clearing before re-adding lets this run repeatedly, since GetCoreCommands calls it
            // every time, with symbols taken from the current SumoName.
            tab.Parameters.Table.Clear();
            Parameter p;
            p = tab.Parameters.Rows[0];
            p.Key = p.Symbol = string.Format("{0}_target", tab.SumoName);
            p.Table = tab.Parameters;
            p.SumoName = string.Format("Sumo__Plant__param__{0}_target", tab.SumoName);
            p.Name = tab.Page.Title+" Target";
            p.Unit = "d";
            p.HighLimit = Double.MaxValue;
            p.LowLimit = 0;
            p.DefaultId = p.DefaultValue = "20";
            p.DropOnExpand = true;
            p.Collection=tab.Project.Plant.SRTUnit.Parameters;
            tab.Parameters.Table.Add(p.Symbol, p);
            
            p = tab.Parameters.Rows[1];
            // Row 1 is the on/off switch read by IsActive and written by SetActive, so its index
            // must stay 1.
            p.Key = p.Symbol = string.Format("{0}_control", tab.SumoName);
            p.Table = tab.Parameters;
            p.SumoName = string.Format("Sumo__Plant__param__{0}_control", tab.SumoName);
            p.Name = tab.Page.Title + " Control";
            p.Rule.ScalarType = ScalarType.Bool;
            p.Unit = "";
            p.HighLimit = 1;
            p.LowLimit = 0;
            p.DefaultId = p.DefaultValue = "0";
            p.DropOnExpand = true;
            p.Collection=tab.Project.Plant.SRTUnit.Parameters;
            p.Manipulator = tab;
            tab.Parameters.Table.Add(p.Symbol, p);

            // Views that already exist are renamed to follow a changed page title.
            if (tab.Parameters.Rows[0].View != null)
                tab.Parameters.Rows[0].View.Name = tab.Parameters.Rows[0].Name;
            if (tab.Parameters.Rows[1].View != null)
                tab.Parameters.Rows[1].View.Name = tab.Parameters.Rows[1].Name;
            
            return true;
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            SetupParameters(tab);
            // Example: with one mark, this emits "set Sumo__Plant__param__SRT1_target 20;" then
            // "set Sumo__Plant__param__SRT1_control 0;". With no mark, it emits nothing.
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
            // Active means the control row's value is exactly "1".
            return tab.Parameters.Rows[1].Value == "1";
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
            Parameter p = tab.Parameters.Rows[1];
            // The parameter, its view if any and, when a model is loaded, the running engine are
            // all updated, e.g. "set Sumo__Plant__param__SRT1_control 1;".
            p.Value = active ? "1" : "0";
            if (p.View != null) p.View.Value = active ? 1 : 0;
            if (GSE.Engine.IsModelLoaded)
            {
                GSE.Engine.SendCommand("set " + p.SumoName + " " + p.Value + ";");
            }
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return UnitPalette.Instance().Units["srticon"].Shared.Images[0].Image;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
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
            // Returns null until a mark exists, and afterwards the marked element's unit.
            MaxedList<IEqMark> firstMark = new List<MaxedList<IEqMark>>(tab.Marks.Values).First();
            if (firstMark.Count<1) return null;
            return firstMark[0].AttachedTo.Unit;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            MaxedList<IEqMark> firstMark = new List<MaxedList<IEqMark>>(tab.Marks.Values).First();
            if (firstMark.Count < 1) return null;
            // Connector 2 gives "Q2_target", matching the symbol used in the generated code.
            return string.Format("Q{0}_target", firstMark[0].AttachedTo.Connector);
        }

        #endregion
    }
}
