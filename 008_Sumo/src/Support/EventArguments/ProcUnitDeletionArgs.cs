/*
 * Carries the unit being deleted and starts with an empty ICommand list that receivers can append
 * to.
 */
using System.Collections.Generic;
using Sumo.Logic.Plants;
using Sumo.Support.Undomanager;

namespace Sumo.Support.EventArguments
{
    class ProcUnitDeletionArgs
    {
        public ProcUnitDeletionArgs(ProcUnit unit)
        {
            Unit = unit;
        }

        public List<ICommand> Commands { get; private set; } = new List<ICommand>();

        public ProcUnit Unit { get; private set; }
    }
}
