/*
 * Builds the Ratio general equation: a division whose numerator and denominator are each a sum,
 * with the variable for each chosen by the user. CreateEq adds two choosers, numerator then
 * denominator, whose callbacks set the single parameter of the upper and lower sum. The scheme has
 * no parameters or core commands, is never a controller or active, and manipulates nothing.
 */
using Sumo.Support.DataManipulation;
using System.Drawing;
using Sumo.Logic.Projects.V1;
using Sumo.Logic;
using Sumo.Logic.Plants;


namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class RatioScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name { get { return "Ratio"; } }

        public string RegName { get { return "RATIO"; } }

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);
            EqDivision div = new EqDivision(tab.Chart, null);
            EqSum upsum = new EqSum(tab.Chart, div);
            EqSum lowsum = new EqSum(tab.Chart, div);
            div.Upper = upsum;
            div.Lower = lowsum;

            tab.Chart.RootElement = div;
            // Neither sum's AllowUnits or AllowPorts is changed here and no default variable is
            // set; the choosers supply the variables.
            VariableChoices up = new VariableChoices(
                "@TR_PLANTWIDE_GENERALEQUATION_NUMERATOR",
                true, delegate(string s) { upsum.SetParameters(new string[] { s }); }, project);
            VariableChoices lw = new VariableChoices(
                "@TR_PLANTWIDE_GENERALEQUATION_DENOMINATOR",
                true, delegate(string s) { lowsum.SetParameters(new string[] { s }); }, project);
            tab.VariableChoices.Add(up);
            tab.VariableChoices.Add(lw);
            return tab;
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

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            //empty
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false;
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return ImageCache.Ratio;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Only the equation's own SumoName is recognised, reported in the measurement unit of
            // the root division; any other name gives an empty unit and false.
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
