/*
 * Undoable command that mirrors a process unit along the axis chosen by the vertical flag.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class MirrorUnitCommand : Projects.ProjectModifyingCommand
	{
		private ProcUnit _unit;
		private bool _vertical;

		public MirrorUnitCommand(BasicProject project, ProcUnit unit, bool vertical) : base(project)
		{
			_unit = unit;
			_vertical = vertical;
		}

		public override void Execute()
		{
			_unit.Mirror(_vertical);
		}

		public override void Redo()
		{
			_unit.Mirror(_vertical);
		}

		public override void Undo()
		{
			// Undo calls the same Mirror as Execute, relying on a second mirror along the same
			// axis to cancel the first.
			_unit.Mirror(_vertical);
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MIRROR", _unit.Name);
		}
	}
}
