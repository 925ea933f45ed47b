/*
 * Display node kinds; Max comes last with value 8.
 */
namespace Sumo.Support.DataManipulation
{
    enum DisplayNodeType
    {
        MajorCategory, ProcUnit, Port, Pipe, MinorCategory, Table, Variable, ArrayElement, Max
    }
}
