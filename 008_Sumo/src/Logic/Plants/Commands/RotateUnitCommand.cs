/*
 * Undoable command that changes a unit's Rotates by a signed amount: it adds the amount on Execute
 * and Redo and subtracts it on Undo.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class RotateUnitCommand : Projects.ProjectModifyingCommand
	{
		private ProcUnit _unit;
		private int _val;

		public RotateUnitCommand(BasicProject project, ProcUnit unit, int val) : base(project)
		{
			_unit = unit;
			_val = val;
		}

		public override void Execute()
		{
			// The change is relative, so Undo restores the old value only if nothing else changed
			// Rotates in between.
			_unit.Rotates += _val;
		}

		public override void Redo()
		{
			_unit.Rotates += _val;
		}

		public override void Undo()
		{
			_unit.Rotates -= _val;
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_ROTATE", _unit.Name);
		}
	}
}
