/*
 * Undoable command that renames a process unit. Undo and Redo switch between the name read at
 * construction and the new one, and only the unit itself is reported as affected.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Plants.Commands
{
	internal class ChangeUnitNameCommand : Projects.PlantModifyingCommand, INameManipulatingCommand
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


		public ChangeUnitNameCommand(BasicProject project, ProcUnit unit, string name) : base(project)
		{
			_unit = unit;
			// Captured at construction, so a command built after the rename already happened would
			// make Undo restore the new name.
			_oldname = _unit.Name;
			_newname = name;
			_affectedunits.Add(unit);
		}

		public override void Execute()
		{
			_unit.Name = _newname;
		}

		public override void Redo()
		{
			_unit.Name = _newname;
		}

		public override void Undo()
		{
			_unit.Name = _oldname;
		}

		public override string Message()
		{
			// The message shows both the old and the new names.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RENAMEUNIT", _oldname, _newname);
		}
	}
}
