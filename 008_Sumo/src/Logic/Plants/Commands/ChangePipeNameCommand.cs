/*
 * Undoable command that renames a pipe. It stores the old and new names so that Undo and Redo
 * switch between them, and it reports the pipe and both its end connectors as affected.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	internal class ChangePipeNameCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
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

		private Logic.Models.Model _model;

		public ChangePipeNameCommand(BasicProject project, Pipe pipe, string name, Logic.Models.Model model) : base(project)
		{
			_newname = name;
			_pipe = pipe;
			// Captured before any Execute, so Undo restores the name the pipe had when the command
			// was built.
			_oldname = pipe.Name;
			_model = model;
			_affectedconnectors.Add(pipe.Input);
			_affectedconnectors.Add(pipe.Output);
			_affectedpipes.Add(pipe);
		}

		public override void Execute()
		{
			_pipe.Name = _newname;
		}

		public override void Redo()
		{
			_pipe.Name = _newname;
		}

		public override void Undo()
		{
			_pipe.Name = _oldname;
		}

		public override string Message()
		{
			// The message is built from the stored names, so it reads the same before and after
			// Undo.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RENAMEPIPE", _oldname, _newname);
		}
	}
}
