/*
 * An undoable command that shows a pipe's data popup on the drawing board. The constructor
 * snapshots the board's popup list twice and appends a popup to the second copy: either the pipe's
 * existing data popup or a new one built from a PipePopupFiller. Execute, Undo and Redo swap the
 * board's list between the two snapshots and toggle the pipe's ShowData flag.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using SumoGUITools.Support;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class CommandAddDataPopup : ProjectModifyingCommand
    {
        private List<Popup> _oldPopups = new List<Popup>();
        private List<Popup> _newPopups = new List<Popup>();
        private Popup _popup;
        private Pipe _pipe;

        public CommandAddDataPopup(Pipe pipe, Vector2D mpos) : base(GSE.Project)
        {
            _pipe = pipe;
            _oldPopups.AddRange(GSE.DrawingBoard.Popups);
            _newPopups.AddRange(GSE.DrawingBoard.Popups);
            // The pipe's existing popup is reused. Otherwise a new popup is placed at the mouse
            // position, for example mpos (120, 40) gives X = 120 and Y = 40.
            if (pipe.DataPopup != null)
            {
                _popup = pipe.DataPopup;
            }
            else
            {
                var filler = new PipePopupFiller(_pipe);
                _popup = new Popup(GSE.Engine, filler, "");
                _popup.X = mpos.X;
                _popup.Y = mpos.Y;
            }
            _newPopups.Add(_popup);
        }
        public override void Execute()
        {
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_newPopups);
            _pipe.ShowData = true;
        }

        public override void Undo()
        {
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_oldPopups);
            // Undo also clears the pipe's DataPopup reference and Redo restores it, while Execute
            // leaves that reference as it is.
            _pipe.DataPopup = null;
            _pipe.ShowData = false;
        }

        public override void Redo()
        {
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(_newPopups);

            _pipe.DataPopup = _popup;
            _pipe.ShowData = true;
        }

        /// <summary>
        /// The message passes the current text of the board's VariablesOnPipeLabels label as an
        /// argument to the translation.
        /// </summary>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_SELECTONPIPEVARIABLES", GSE.DrawingBoard.VariablesOnPipeLabels.Text);
        }
    }
}
