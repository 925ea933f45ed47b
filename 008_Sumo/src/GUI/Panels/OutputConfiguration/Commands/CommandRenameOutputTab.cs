/*
 * Undoable command that renames an output tab. The constructor records the tab's current text as
 * the old name. Execute and Redo apply the new name, Undo restores the old one, and each step
 * refreshes the parent tab control so the header redraws.
 */
using System;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
    internal class CommandRenameOutputTab : AbstractCommandTab
    {
        private string _newname;
        /// <summary>
        /// Captured in the constructor, before any Execute, so Undo can restore the name the tab
        /// had when the command was built.
        /// </summary>
        private string _oldname;

        public CommandRenameOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent, string newname) :
            base(project, tab, parent)
        {
            _newname = newname;
            _oldname = tab.Text;
        }
        public override void Execute()
        {
            tab.Text = _newname;
            parent.Refresh();
        }
        public override void Undo()
        {
            tab.Text = _oldname;
            parent.Refresh();
        }

        public override void Redo()
        {
            tab.Text = _newname;
            parent.Refresh();
        }

        /// <summary>
        /// Reads the tab's live text, so after Execute or Redo the message shows the new name.
        /// </summary>
        public override String Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_RENAME_TAB", tab.Text);
        }
    }
}
