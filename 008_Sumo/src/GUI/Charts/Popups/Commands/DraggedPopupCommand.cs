/*
 * Records a popup drag for undo without moving anything itself. The constructor captures the
 * board's popup list and the popup's position before the drag, and Execute captures them after it.
 * So the command must be created when the drag starts and executed once it has finished. Undo and
 * Redo then restore one snapshot or the other.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class DraggedPopupCommand : ProjectModifyingCommand
    {
        private BasicDrawingBoard _bdboard;
        private float _newx;
        private float _newy;
        private List<Popup> _newpopups = new List<Popup>();
        private List<Popup> _oldpopups = new List<Popup>();
        private float _oldx;
        private float _oldy;
        private Popup _draggedpopup;

        public DraggedPopupCommand(BasicProject project, BasicDrawingBoard bdboard, Popup draggedpopup) : base(project)
        {
            _bdboard = bdboard;
            _draggedpopup = draggedpopup;
            _oldpopups.AddRange(bdboard.Popups);
            _oldx = draggedpopup.X;
            _oldy = draggedpopup.Y;
        }

        /// <summary>
        /// Clearing first keeps repeated Execute calls from piling up duplicate entries in the
        /// snapshot.
        /// </summary>
        public override void Execute()
        {
            _newpopups.Clear();
            _newpopups.AddRange(_bdboard.Popups);
            _newx = _draggedpopup.X;
            _newy = _draggedpopup.Y;
        }

        /// <summary>
        /// For example, after a drag from (10, 20) to (50, 80), Undo puts the popup back at (10,
        /// 20) and Redo moves it to (50, 80).
        /// </summary>
        public override void Undo()
        {
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_oldpopups);
            _draggedpopup.X = _oldx;
            _draggedpopup.Y = _oldy;
        }

        public override void Redo()
        {
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_newpopups);
            _draggedpopup.X = _newx;
            _draggedpopup.Y = _newy;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_DRAGPOPUP");
        }
    }
}
