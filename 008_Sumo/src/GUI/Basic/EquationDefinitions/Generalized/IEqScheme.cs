/*
 * Declares an equation scheme. The scheme creates a GeneralEquationTab from a project and a name.
 * It then answers questions about a given GeneralEquation: its active state and uniqueness, icon,
 * parameter setup, generated core commands and manipulated unit.
 */
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Plants;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqScheme
    {
        string Name { get;  }
        string RegName { get; }
        

        GeneralEquationTab CreateEq(BasicProject project, string name);

        bool IsUniqueController(GeneralEquation tab);
        bool IsActive(GeneralEquation tab);
        void SetActive(GeneralEquation tab, bool active);

        void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild);

        bool SetupParameters(GeneralEquation tab);

        System.Drawing.Image GetIcon(GeneralEquation tab);

        /// <summary>
        /// The bool result comes with a unit string returned through the out parameter.
        /// </summary>
        bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit);
        
        ProcUnit GetManipulatedUnit(GeneralEquation tab);

        string GetManipulatedSymbol(GeneralEquation tab);
       

    }
}
