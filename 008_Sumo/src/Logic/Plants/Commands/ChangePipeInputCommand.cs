/*
 * Undoable command that moves a pipe's input end to another connector and keeps each connector's
 * Pipes list in step with the pipe's Input. It reports the pipe, the old and new input connectors
 * and the output connector as affected, so a group command can collect them.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	class ChangePipeInputCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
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

		public ChangePipeInputCommand(BasicProject project, Pipe pipe, Connector conn) : base(project)
		{
			_pipe = pipe;
			_conn = conn;
			// The old input is captured at construction, so the command must be built before the
			// pipe's Input changes.
			_old = pipe.Input;
			// _pipe.Input is still the old connector here, so both the old and the new connectors
			// end up in the list.
			_affectedconnectors.Add(_pipe.Input);
			_affectedconnectors.Add(_pipe.Output);
			_affectedconnectors.Add(conn);
			_affectedpipes.Add(pipe);
		}

		public override void Execute()
		{
			_pipe.Input = _conn;
			_old.Pipes.Remove(_pipe);
			_conn.Pipes.Add(_pipe);
		}

		public override void Redo()
		{
			_pipe.Input = _conn;
			_old.Pipes.Remove(_pipe);
			_conn.Pipes.Add(_pipe);
		}

		public override void Undo()
		{
			_pipe.Input = _old;
			_old.Pipes.Add(_pipe);
			_conn.Pipes.Remove(_pipe);
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPIPEINPUT", _pipe.Name);
		}
	}
}
