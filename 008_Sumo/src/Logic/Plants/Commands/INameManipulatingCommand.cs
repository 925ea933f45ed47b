/*
 * Command contract that exposes the pipes, connectors and units its name changes affect.
 */
using System.Collections.Generic;

namespace Sumo.Logic.Plants.Commands
{
    interface INameManipulatingCommand
    {
        IEnumerable<Pipe> AffectedPipes { get; }
        IEnumerable<Connector> AffectedConnectors { get; }
        IEnumerable<ProcUnit> AffectedUnits { get; }
    }
}
