/*
 * Undoable command that sets a process unit's Left and Top to a new point and restores the given
 * start point on Undo.
 */
using System.Drawing;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class MoveUnitCommand : Projects.ProjectModifyingCommand
	{
		/// <summary>
		/// Undo writes this caller-supplied point back to Left and Top, whatever the unit held
		/// before Execute.
		/// </summary>
		public PointF _from;
		public PointF _to;
		public ProcUnit _unit;

		public MoveUnitCommand(BasicProject project, ProcUnit unit, PointF from, PointF to) : base(project)
		{
			_unit = unit;
			_from = from;
			_to = to;
		}

		public override void Execute()
		{
			_unit.Left = _to.X;
			_unit.Top = _to.Y;
		}

		public override void Undo()
		{
			_unit.Left = _from.X;
			_unit.Top = _from.Y;
		}

		public override void Redo()
		{
			_unit.Left = _to.X;
			_unit.Top = _to.Y;
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MOVEUNIT", _unit.Name);
		}
	}
}
