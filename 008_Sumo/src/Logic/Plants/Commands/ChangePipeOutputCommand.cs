/*
 * Undoable command that moves a pipe's output end to another connector. It removes the pipe from
 * the old connector's Pipes list and adds it to the new one's. Like the input-changing command, it
 * lists the pipe, both current end connectors and the new connector as affected.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	class ChangePipeOutputCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
	{
		private Pipe _pipe;
		private Connector _conn;
		private Connector _old;
		private List<Connector> _affectedconnectors = new List<Connector>();
		private List<Pipe> _affectedpipes = new List<Pipe>();
		private List<ProcUnit> _affectedunits = new List<ProcUnit>();

		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

		public ChangePipeOutputCommand(BasicProject project, Pipe pipe, Connector conn) : base(project)
		{
			_pipe = pipe;
			_conn = conn;
			// Recorded at construction; Undo puts the pipe back onto this connector.
			_old = pipe.Output;
			_affectedconnectors.Add(pipe.Input);
			_affectedconnectors.Add(pipe.Output);
			_affectedconnectors.Add(conn);
			_affectedpipes.Add(pipe);
		}

		public override void Execute()
		{
			_pipe.Output = _conn;
			_old.Pipes.Remove(_pipe);
			_conn.Pipes.Add(_pipe);
		}

		public override void Redo()
		{
			_pipe.Output = _conn;
			_old.Pipes.Remove(_pipe);
			_conn.Pipes.Add(_pipe);
		}

		public override void Undo()
		{
			_pipe.Output = _old;
			_old.Pipes.Add(_pipe);
			// Undo reverses Execute: Output is restored first, then the pipe moves back between
			// the two Pipes lists.
			_conn.Pipes.Remove(_pipe);
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPIPEOUTPUT", _pipe.Name);
		}
	}
}
