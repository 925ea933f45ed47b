/*
 * Carries one ProcUnit and does not derive from EventArgs.
 */
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class ProcUnitArgs
    {
        public ProcUnitArgs(ProcUnit unit)
        {
            Unit = unit;
        }
        public ProcUnit Unit { get; private set; }
    }
}
