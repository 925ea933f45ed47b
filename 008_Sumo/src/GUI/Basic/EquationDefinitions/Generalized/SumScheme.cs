/*
 * Builds the Sum general equation, whose root is a single sum over a variable the user picks.
 * CreateEq wires one chooser whose callback sets the sum's only parameter. The scheme has no
 * parameters or core commands, is never a controller or active, and manipulates nothing.
 */
using System.Drawing;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Logic;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class SumScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name { get { return "Sum"; }}
        
        public string RegName { get { return "SUM"; } }
        
        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);
            // The sum has a null parent because it is the root element.
            EqSum sum=new EqSum(tab.Chart, null);
            VariableChoices up = new VariableChoices(
                "@TR_PLANTWIDE_GENERALEQUATION_VARIABLE",
                true, delegate(string s) { sum.SetParameters(new string[] { s }); }, project);
            tab.Chart.RootElement = sum;
            tab.VariableChoices.Add(up);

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
            return ImageCache.Sum;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Only the equation's own SumoName is recognised, with the root sum's measurement
            // unit; other names give an empty unit and false.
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
