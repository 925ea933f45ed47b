/*
 * Undoable command that removes a process unit from a table's Units by Identifier and puts it back
 * on Undo.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class RemoveUnitCommand : Projects.PlantModifyingCommand
	{
		private WorkingTable _table;
		private ProcUnit _unit;

		public RemoveUnitCommand(BasicProject project, WorkingTable table, ProcUnit unit) : base(project)
		{
			_table = table;
			_unit = unit;
		}

		public override void Execute()
		{
			_table.Units.Remove(_unit.Identifier);
		}

		public override void Undo()
		{
			_table.Units[_unit.Identifier] = _unit;
		}

		public override void Redo()
		{
			Execute();
		}

		public override string Message()
		{
			// The message uses VisibleName, whereas the other unit commands here use Name.
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_REMOVEUNIT", _unit.VisibleName);
		}
	}
}
