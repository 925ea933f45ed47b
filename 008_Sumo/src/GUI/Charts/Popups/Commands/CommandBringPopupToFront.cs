/*
 * An undoable command that moves one popup to the end of the drawing board's popup list while
 * keeping the others in order. The constructor builds both lists once, and each command method
 * replaces the board's list with one of them and asks the board to repaint.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class CommandBringPopupToFront : ProjectModifyingCommand
    {
        private List<Popup> _newpopups;
        private List<Popup> _oldpopups = new List<Popup>();
        private Popup _popup;

        public CommandBringPopupToFront(Popup popup) : base(GSE.Project)
        {
            _popup = popup;
            _oldpopups.AddRange(GSE.DrawingBoard.Popups);

            _newpopups = new List<Popup>(_oldpopups.Count);
            // For example, [A, B, C] with B yields [A, C, B]. A popup that was not in the list is
            // still appended, so the new list is one entry longer.
            foreach (Popup pop in _oldpopups)
            {
                if (pop != popup)
                {
                    _newpopups.Add(pop);
                }
            }
            _newpopups.Add(popup);
        }

        public override void Execute()
        {
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_newpopups);
            GSE.DrawingBoard.PleaseRefresh();
        }

        public override void Undo()
        {
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_oldpopups);
            GSE.DrawingBoard.PleaseRefresh();
        }

        /// <summary>
        /// Both lists are fixed at construction, so redoing is the same as executing.
        /// </summary>
        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_POPUPTOFOREGROUND");
        }
    }
}
