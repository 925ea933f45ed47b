/*
 * Defines the "AdvRatio" equation scheme, which builds a general equation tab whose chart is a
 * single division with one subtraction element as numerator and another as denominator. Two
 * variable choices, numerator then denominator, each write the chosen symbol as the only parameter
 * of its subtraction. The scheme has no controller behaviour: uniqueness, activity and parameter
 * setup report false, core commands and SetActive do nothing, and the manipulated unit and symbol
 * are null.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using System.Drawing;
using Comm = Sumo.GUI.Basic.EquationDefinitions.Commands;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class AdvRatioScheme : IEqScheme
    {
        public string Name
        {
            get
            {
                return "AdvRatio";
            }
        }

        public string RegName
        {
            get
            {
                return "ADVRATIO";
            }
        }

        public GeneralEquationTab CreateEq(Logic.Projects.V1.BasicProject project, string name)
        {
            var result = new GeneralEquationTab(project, name);
            var division = new EqDivision(result.Chart, null);
            var upsum = new EqSubtraction(result.Chart, division);
            var lowsum = new EqSubtraction(result.Chart, division);
            // Both subtractions were created with the division as parent; they are then wired in
            // as its upper and lower operands before the division becomes the chart root.
            division.Upper = upsum;
            division.Lower = lowsum;
            result.Chart.RootElement = division;
            // The lambda captures upsum, so picking a numerator symbol later replaces that
            // subtraction's parameter list with just the chosen symbol.
            VariableChoices upvicho = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_NUMERATOR", true, s =>
            {
                upsum.SetParameters(new string[] { s });
            }, project, null);
            VariableChoices lowvicho = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_DENOMINATOR", true, s =>
            {
                lowsum.SetParameters(new string[] { s });
            }, project, null);
            result.VariableChoices.Add(upvicho);
            result.VariableChoices.Add(lowvicho);
            return result;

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
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false;
        }

        public System.Drawing.Image GetIcon(GeneralEquation tab)
        {
            return ImageCache.Ratio;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Only the tab's own Sumo name is recognised, and its unit comes from the root
            // division's measurement unit; any other name returns false with an empty unit.
            if (var == tab.SumoName)
            {
                unit = tab.RootElement.GetMeasurementUnit();
                return true;
            }
            unit = "";
            return false;
        }

        public Logic.Plants.ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }
    }
}
