/*
 * Undoable command that sets whether a unit shows its name and keeps the previous ShowName value
 * for Undo.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class ShowUnitNameCommand : Projects.ProjectModifyingCommand
	{
		private ProcUnit _unit;
		private bool _show;
		private bool _old;

		public ShowUnitNameCommand(BasicProject project, ProcUnit unit, bool show) : base(project)
		{
			_unit = unit;
			_show = show;
			// Read at construction, so Undo restores the setting from when the command was built.
			_old = unit.ShowName;
		}

		public override void Execute()
		{
			_unit.ShowName = _show;
		}

		public override void Redo()
		{
			_unit.ShowName = _show;
		}

		public override void Undo()
		{
			_unit.ShowName = _old;
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SHOWNAME", _unit.Name);
		}
	}
}
