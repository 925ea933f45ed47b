/*
 * Undoable command that moves one end point of a pipe to a new position and keeps the starting
 * position for Undo.
 */
using System.Drawing;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants.Commands
{
	class DragPipePointCommand : Projects.ProjectModifyingCommand
	{
		/// <summary>
		/// _from comes from the caller and is not read from the pipe; Undo moves the point back to
		/// exactly this position.
		/// </summary>
		public PointF _from;
		public PointF _to;
		private Pipe _pipe;
		private PipeSelection _sel;

		public DragPipePointCommand(BasicProject project, Pipe pipe, PipeSelection sel, PointF from, PointF to) : base(project)
		{
			_pipe = pipe;
			_sel = sel;
			_from = from;
			_to = to;
		}

		public override void Execute()
		{
			// Only InputPoint and OutputPoint move anything; any other PipeSelection value makes
			// Execute, Undo and Redo do nothing.
			if (_sel == PipeSelection.InputPoint)
				_pipe.MoveInputPoint(_to);
			else if (_sel == PipeSelection.OutputPoint)
				_pipe.MoveOutputPoint(_to);
		}

		public override void Undo()
		{
			if (_sel == PipeSelection.InputPoint)
				_pipe.MoveInputPoint(_from);
			else if (_sel == PipeSelection.OutputPoint)
				_pipe.MoveOutputPoint(_from);
		}

		public override void Redo()
		{
			if (_sel == PipeSelection.InputPoint)
				_pipe.MoveInputPoint(_to);
			else if (_sel == PipeSelection.OutputPoint)
				_pipe.MoveOutputPoint(_to);
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MOVEPIPEPOINT", _pipe.Name);
		}
	}
}
