/*
 * Undoable command that sets a process unit's Label and restores the label captured at
 * construction on Undo. Only the unit is reported as affected, and the connector and pipe lists
 * stay empty.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	internal class ChangeUnitLabelCommand : Projects.ProjectModifyingCommand, INameManipulatingCommand
	{
		private ProcUnit _unit;
		private string _oldname;
		private string _newname;
		private List<Connector> _affectedconnectors = new List<Connector>();
		private List<Pipe> _affectedpipes = new List<Pipe>();
		private List<ProcUnit> _affectedunits = new List<ProcUnit>();

		public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
		public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
		public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }


		public ChangeUnitLabelCommand(BasicProject project, ProcUnit unit, string name) : base(project)
		{
			_unit = unit;
			// Read now rather than in Execute, so Undo returns to the label the unit held when the
			// command was built.
			_oldname = _unit.Label;
			_newname = name;
			_affectedunits.Add(unit);
		}

		public override void Execute()
		{
			_unit.Label = _newname;
		}

		public override void Redo()
		{
			_unit.Label = _newname;
		}

		public override void Undo()
		{
			_unit.Label = _oldname;
		}

		public override string Message()
		{
			// The message shows the unit's Name together with the new label.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RELABELUNIT", _unit.Name, _newname);
		}
	}
}
