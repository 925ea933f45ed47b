/*
 * Undoable command that adds a process unit to a working table's Units, keyed by the unit's
 * Identifier.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class AddUnitCommand : Projects.PlantModifyingCommand
	{
		private ProcUnit _procunit;
		private WorkingTable _table;

		public AddUnitCommand(BasicProject project, WorkingTable table, ProcUnit procunit) : base(project)
		{
			_procunit = procunit;
			_table = table;
		}

		public override void Execute()
		{
			_table.Units.Add(_procunit.Identifier, _procunit);
			// Parent is set only here; Undo and Redo change only the Units entry and leave Parent
			// as set.
			_procunit.Parent = _table;
		}

		public override void Undo()
		{
			_table.Units.Remove(_procunit.Identifier);
		}

		public override void Redo()
		{
			_table.Units.Add(_procunit.Identifier, _procunit);
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_ADDUNIT", _procunit.Name);
		}
	}
}
