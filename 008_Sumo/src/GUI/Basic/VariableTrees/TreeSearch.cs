/*
 * Search categories; Max comes last, so its value 4 equals the number of members before it.
 */
namespace Sumo.GUI.Basic.VariableTrees
{
    enum TreeSearch {ProcUnit, Variable, Symbol, Raw, Max}
}
