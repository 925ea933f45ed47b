/*
 * An undoable command that removes a popup from the drawing board's popup list. When the popup is
 * a pipe's data popup, the command also clears that pipe's ShowData flag. Both lists are captured
 * in the constructor, Undo restores the old list and sets ShowData back to true, and Redo repeats
 * Execute.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class CommandClosePopup : ProjectModifyingCommand
    {
        private List<Popup> _newpopups;

        private List<Popup> _oldpopups = new List<Popup>();
        private Popup _popup;

        public CommandClosePopup(Popup popup) : base(GSE.Project)
        {
            _popup = popup;
            _oldpopups.AddRange(GSE.DrawingBoard.Popups);
            _newpopups = new List<Popup>(_oldpopups.Count);
            // Every entry equal to the popup is dropped and the rest keep their order; for
            // example, [A, B, C] closing B gives [A, C].
            foreach (Popup pop in _oldpopups)
            {
                if (pop != popup)
                {
                    _newpopups.Add(pop);
                }
            }
        }

        public override void Execute()
        {

            var pipeFiller = _popup.PopupFiller;
            // The filler is identified by comparing its GetTypeId string with the PipePopupFiller
            // class name before casting. A filler of any other kind, or a null pipe, leaves every
            // flag untouched.
            if (pipeFiller.GetTypeId() == nameof(PipePopupFiller))
            {
                var pipeFillerTyped = pipeFiller as PipePopupFiller;
                var pipe = pipeFillerTyped.GetPipe();
                if (pipe != null)
                {
                    pipe.ShowData = false;
                }
            }

            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_newpopups);
            GSE.DrawingBoard.PleaseRefresh();

        }

        public override void Undo()
        {
            var pipeFiller = _popup.PopupFiller;
            if (pipeFiller.GetTypeId() == nameof(PipePopupFiller))
            {
                var pipeFillerTyped = pipeFiller as PipePopupFiller;
                var pipe = pipeFillerTyped.GetPipe();
                if (pipe != null)
                {
                    // Undo sets ShowData to true whatever its value was before the close.
                    pipe.ShowData = true;
                }
            }

            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_oldpopups);
            GSE.DrawingBoard.PleaseRefresh();
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CLOSEPOPUP");
        }
    }
}
