/*
 * Undoable command that disconnects a pipe. Execute removes the pipe from both end connectors'
 * Pipes lists and from the table's Pipes, removes a unit found under the pipe's Identifier from
 * the table's Units, and disposes the pipe. Undo adds all of these back.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	class PipeDisconnectCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
	{
		private ProcUnit _innerUnit;
		private Pipe _pipe;
		private WorkingTable _table;
		private List<Connector> _affectedconnectors = new List<Connector>();
		private List<Pipe> _affectedpipes = new List<Pipe>();
		private List<ProcUnit> _affectedunits = new List<ProcUnit>();
		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

		public PipeDisconnectCommand(BasicProject project, WorkingTable table, Pipe pipe) : base(project)
		{
			_pipe = pipe;
			_table = table;
			_affectedpipes.Add(pipe);
			_affectedconnectors.Add(pipe.Input);
			_affectedconnectors.Add(pipe.Output);
			// Looked up in Units by the pipe's own Identifier at construction, before Execute
			// removes anything from the table.
			_innerUnit = table.Units[pipe.Identifier];
		}

		public override void Execute()
		{
			_pipe.Input.Pipes.Remove(_pipe);
			_pipe.Output.Pipes.Remove(_pipe);
			_table.Pipes.Remove(_pipe.Identifier);
			_table.Units.Remove(_innerUnit.Identifier);
			_pipe.Dispose();
		}

		public override void Undo()
		{
			_pipe.Input.Pipes.Add(_pipe);
			_pipe.Output.Pipes.Add(_pipe);
			_table.Pipes.Add(_pipe.Identifier, _pipe);
			_table.Units.Add(_innerUnit.Identifier, _innerUnit);
		}

		public override void Redo()
		{
			// Redo repeats Execute in full, including Dispose, on the same pipe object that Undo
			// put back.
			Execute();
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PIPEDISCONNECT", _pipe.Input.Owner.Name, _pipe.Output.Owner.Name);
		}
	}
}
