/*
 * Four equation status values; Working is zero and therefore the default.
 */
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    enum EqStatus
    {
        Working,
        VariableMissing,
        VariableArray,
        NotWorking
    }
}
