/*
 * Undoable command that connects a pipe. Execute and Redo register it in both end connectors'
 * Pipes lists and in the table's Pipes under its Identifier. Undo takes it out of the table and
 * disposes it.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	class PipeConnectCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
	{
		private Pipe _pipe;
		private WorkingTable _table;
		private List<Connector> _affectedconnectors = new List<Connector>();
		private List<Pipe> _affectedpipes = new List<Pipe>();
		private List<ProcUnit> _affectedunits = new List<ProcUnit>();
		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

		public PipeConnectCommand(BasicProject project, WorkingTable table, Pipe pipe) : base(project)
		{
			_pipe = pipe;
			_table = table;
			_affectedconnectors.Add(pipe.Input);
			// Only the two end connectors are listed as affected; the pipe itself is not.
			_affectedconnectors.Add(pipe.Output);
		}

		public override void Execute()
		{
			_pipe.Input.Pipes.Add(_pipe);
			_pipe.Output.Pipes.Add(_pipe);
			_table.Pipes.Add(_pipe.Identifier, _pipe);
		}

		public override void Undo()
		{
			_table.Pipes.Remove(_pipe.Identifier);
			_pipe.Dispose();
		}

		public override void Redo()
		{
			_pipe.Input.Pipes.Add(_pipe);
			_pipe.Output.Pipes.Add(_pipe);
			_table.Pipes.Add(_pipe.Identifier, _pipe);
		}

		public override string Message()
		{
			// The message names the units that own the input and output connectors.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PIPECONNECT", _pipe.Input.Owner.Name, _pipe.Output.Owner.Name);
		}
	}
}
