/*
 * Carries process units or one connector; each constructor calls Init first so both lists exist,
 * and the list it does not fill stays empty.
 */
using System.Collections.Generic;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class DropDrawingboardObjectArgs
    {
        void Init()
        {
            ProcUnits = new List<ProcUnit>();
            Connectors = new List<Connector>();
        }

        public DropDrawingboardObjectArgs(IEnumerable<ProcUnit> units)
        {
            Init();
            ProcUnits.AddRange(units);
        }

        public DropDrawingboardObjectArgs(ProcUnit pu)
        {
            Init();
            ProcUnits.Add(pu);
        }
        public DropDrawingboardObjectArgs(Connector con)
        {
            Init();
            Connectors.Add(con);
        }
        public List<Connector> Connectors { get; private set; }
        public List<ProcUnit> ProcUnits { get; private set; }
    }
}
