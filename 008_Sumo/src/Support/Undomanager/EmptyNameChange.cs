/*
 * A name-manipulating command that changes nothing: Execute, Undo and Redo do nothing and Message
 * is empty, yet it reports every pipe and unit of the given working table as affected, and no
 * connectors.
 */
using System.Collections.Generic;

using Sumo.Support.Conversion;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;

namespace Sumo.Support.Undomanager
{
    class EmptyNameChange : UndoableCommandBase, INameManipulatingCommand
    {
        public IEnumerable<Connector> AffectedConnectors { get { return new List<Connector>(); } }
        public IEnumerable<Pipe> AffectedPipes { get { return _table.Pipes.Values; } }
        public IEnumerable<ProcUnit> AffectedUnits { get { return _table.Units.Values; } }
        WorkingTable _table;
        public EmptyNameChange(WorkingTable table)
        {
            _table = table;
        }
        public override string Message()
        {
            return "";
        }
        public override void Execute()
        { }
        public override void Undo()
        { }
        public override void Redo()
        { }
    }
}
