/*
 * An undoable command that switches a popup's selected tab. It remembers the tab selected when it
 * was created so that Undo can restore it.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class SelectPopupTabCommand : ProjectModifyingCommand
    {
        private BasicDrawingBoard _bdboard;
        private int _newt;
        private int _oldt;
        private Popup _popup;

        public SelectPopupTabCommand(BasicProject project, BasicDrawingBoard bdboard, Popup popup, int newtab) : base(project)
        {
            _bdboard = bdboard;
            _popup = popup;
            // The old tab is read here, so the command must be built before the selection changes.
            _oldt = popup.SelectedTab;
            _newt = newtab;
        }

        /// <summary>
        /// Execute only sets the tab, while Undo and Redo also ask the board to repaint.
        /// </summary>
        public override void Execute()
        {
            _popup.SelectedTab = _newt;
        }

        public override void Undo()
        {
            _popup.SelectedTab = _oldt;
            _bdboard.PleaseRefresh();
        }

        public override void Redo()
        {
            _popup.SelectedTab = _newt;
            _bdboard.PleaseRefresh();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SELECTPOPUPTAB");
        }
    }
}
