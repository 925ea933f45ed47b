/*
 * Undoable command that picks which table tab supplies the variables shown on pipe labels, and
 * rebuilds the drawing board's popup list to match. The constructor takes before and after
 * snapshots of both the selected tab and the popup list. Execute, Undo and Redo all go through Do,
 * which swaps in one snapshot. Choosing no tab removes every pipe popup. Choosing a tab adds one
 * popup per pipe that shows data, but only if no pipe popup is already present.
 */
using System.Collections.Generic;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Charts.Tables;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
    internal class CommandSelectOnPipes : ProjectModifyingCommand
    {
        private TableTab _old;
        private TableTab _new;
        /// <summary>
        /// Copies of the board's popup list, not references to it. Do clears the live list, so
        /// holding the list itself would lose the saved state.
        /// </summary>
        private List<Popup> _oldPopups = new List<Popup>();
        private List<Popup> _newPopups = new List<Popup>();

        public CommandSelectOnPipes(BasicProject project, TableTab tab) : base(project)
        {
            _old = GSE.DrawingBoard.VariablesOnPipeLabels;
            _new = tab;
            _oldPopups.AddRange(GSE.DrawingBoard.Popups);

            // A null tab means deselect. For example, existing popups [pipe A, other B] become
            // [B].
            if (tab == null)
            {
                foreach (var popup in GSE.DrawingBoard.Popups)
                {
                    if (popup.PopupFiller.GetTypeId() != "PipePopupFiller") _newPopups.Add(popup);
                }
            }
            else
            {
                _newPopups.AddRange(GSE.DrawingBoard.Popups);
                // This skips adding pipe popups when some already exist, so selecting a tab while
                // pipe popups are showing keeps the current set and adds none.
                if (ShouldCreatePopups())
                {
                    foreach (Pipe pipe in GSE.WorkingTable.Pipes.Values)
                    {
                        if (pipe.ShowData)
                        {
                            // The pipe's existing DataPopup is reused when present, so undo and
                            // redo work with the same popup object.
                            Popup popup = pipe.DataPopup != null ? pipe.DataPopup :new Popup(GSE.Engine, new PipePopupFiller(pipe), "");
                            _newPopups.Add(popup);
                            // Position and attachment are set here at construction, pinning the
                            // popup to the pipe's midpoint.
                            popup.X = pipe.MidPoint.X;
                            popup.Y = pipe.MidPoint.Y;
                            popup.Attached = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when no popup in the snapshot has the pipe filler's type id.
        /// </summary>
        private bool ShouldCreatePopups()
        {
            foreach (Popup popup in _oldPopups)
            {
                if (popup.PopupFiller.GetTypeId() == "PipePopupFiller")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The previous selection goes back to the normal background colour before the new tab
        /// takes the pressed colour, so at most one tab looks highlighted.
        /// </summary>
        private void Do(TableTab tab, List<Popup> popups)
        {
            if (GSE.DrawingBoard.VariablesOnPipeLabels != null)
            {
                GSE.DrawingBoard.VariablesOnPipeLabels.ITCPage_Color = SumoSettings.CommonColors.Col_Back;
            }
            GSE.DrawingBoard.VariablesOnPipeLabels = tab;
            if (GSE.DrawingBoard.VariablesOnPipeLabels != null)
            {
                GSE.DrawingBoard.VariablesOnPipeLabels.ITCPage_Color = SumoSettings.ButtonColors.Col_Pressed;
            }

            // Clear-then-AddRange replaces the contents in place, keeping the board's list
            // instance.
            GSE.DrawingBoard.Popups.Clear();
            GSE.DrawingBoard.Popups.AddRange(popups);
        }

        public override void Execute()
        {
            Do(_new,_newPopups);
        }

        public override void Undo()
        {
            Do(_old, _oldPopups);
        }

        public override void Redo()
        {
            Do(_new, _newPopups);
        }

        public override string Message()
        {
            if (_new != null)
            {
                return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_SELECTONPIPEVARIABLES", _new.Text);
            }

            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_DESELECTONPIPEVARIABLES");
        }
    }
}
