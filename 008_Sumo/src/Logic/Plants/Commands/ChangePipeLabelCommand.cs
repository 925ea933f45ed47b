/*
 * Undoable command that sets a pipe's Label. It lists the pipe and both its end connectors as
 * affected, and it derives from ProjectModifyingCommand, unlike the pipe rename command.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	internal class ChangePipeLabelCommand : Projects.ProjectModifyingCommand, INameManipulatingCommand
	{
		private Pipe _pipe;
		private string _oldname;
		private string _newname;
		private List<Connector> _affectedconnectors = new List<Connector>();
		private List<Pipe> _affectedpipes = new List<Pipe>();
		private List<ProcUnit> _affectedunits = new List<ProcUnit>();

		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

		public ChangePipeLabelCommand(BasicProject project, Pipe pipe, string name) : base(project)
		{
			_pipe = pipe;
			// The old label is read at construction, so Undo returns to the label the pipe had
			// when the command was built, not when it ran.
			_oldname = _pipe.Label;
			_newname = name;
			_affectedconnectors.Add(pipe.Input);
			_affectedconnectors.Add(pipe.Output);
			_affectedpipes.Add(pipe);
		}

		public override void Execute()
		{
			_pipe.Label = _newname;
		}

		public override void Redo()
		{
			_pipe.Label = _newname;
		}

		public override void Undo()
		{
			_pipe.Label = _oldname;
		}

		public override string Message()
		{
			// The message shows the pipe's Name, with the new label as the second argument.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RELABELPIPE", _pipe.Name, _newname);
		}
	}
}
