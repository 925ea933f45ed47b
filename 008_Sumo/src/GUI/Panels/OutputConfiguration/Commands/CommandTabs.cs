/*
 * Undoable commands that add, clone and delete output tabs. Each command keeps the tab control and
 * the project's result outputs in step. The shared base stores the tab, the control and the index
 * selected when the command was built. Each command's Execute adds or removes the tab in both
 * places, and its Undo reverses that.
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
    internal abstract class AbstractCommandTab : Logic.Projects.ProjectModifyingCommand
    {
        protected OutputTab tab;
        protected DyPanelTC parent;
        /// <summary>
        /// The selected index at construction time, used by Undo of add and clone to go back to the
        /// tab the user was on.
        /// </summary>
        protected int fallbackTab;

        public AbstractCommandTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project)
        {
            this.tab = tab;
            this.parent = parent;
            _project = project;
            fallbackTab = parent.SelectedIndex;
        }
    }

    /// <summary>
    /// Adds a tab at the end of the control and selects it. The Contains checks keep the project's
    /// output list free of duplicates across repeated Redo and Undo.
    /// </summary>
    internal class CommandAddOutputTab : AbstractCommandTab
    {
        public CommandAddOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project, tab, parent)
        {
        }
        public override void Execute()
        {
            parent.TabPages.Add(tab);
            parent.SelectTab(parent.TabPages.Count-1, true);
            if (!_project.Results.Outputs.Contains(tab))
            {
                _project.Results.Outputs.Add(tab);
            }
        }
        public override void Undo()
        {
            parent.TabPages.Remove(tab);
            parent.SelectTab(fallbackTab, true);
            if (_project.Results.Outputs.Contains(tab))
            {
                _project.Results.Outputs.Remove(tab);
            }
        }

        public override void Redo()
        {
            // Redo repeats Execute, which appends the tab again and selects the last page.
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_TAB", tab.Text);
        }
    }

    internal class CommandCloneOutputTab : AbstractCommandTab
    {
        /// <summary>
        /// The copy is made once, in the constructor, so every Execute and Redo inserts the same
        /// instance and Undo can remove it by reference.
        /// </summary>
        private OutputTab _clone;

        public CommandCloneOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project, tab, parent)
        {
            _clone = (OutputTab) tab.Clone();
        }
        public override void Execute()
        {
            parent.TabPages.Add(_clone);
            parent.SelectTab(parent.TabPages.Count-1, true);
            _project.Results.Outputs.Add(_clone);
            // Refreshed after insertion so the copy draws its content in its new place.
            _clone.Refresh();
        }
        public override void Undo()
        {
            parent.TabPages.Remove(_clone);
            parent.SelectTab(fallbackTab, true);
            _project.Results.Outputs.Remove(_clone);
        }
        public override void Redo()
        {
            if (_clone != null)
            {
                parent.TabPages.Add(_clone);
                parent.SelectTab(parent.TabPages.Count - 1, true);
                // Redo checks Contains before adding the clone to the output list, unlike Execute,
                // so the list gets no second entry for the same copy.
                if (!_project.Results.Outputs.Contains(_clone))
                {
                    _project.Results.Outputs.Add(_clone);
                }
            }
            else
            {
                Execute();
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_CLONE_TAB", tab.Text,_clone.Text);
        }
    }
    
    /// <summary>
    /// Removes a tab from both the control and the output list. It then passes the changed control
    /// to the other of the two chart views, Output Setup or Simulate, depending on which one owns
    /// it.
    /// </summary>
    internal class CommandDeleteOutputTab : AbstractCommandTab
    {
        public CommandDeleteOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project, tab, parent)
        {
        }
        public override void Execute()
        {
            parent.TabPages.Remove(tab);
            _project.Results.Outputs.Remove(tab);
            // When the control is the Simulate view's chart tabs, the Output Setup view gets the
            // update; otherwise Simulate does.
            if (parent == GSE.Simulate.GetChartTabs())
            {
                GSE.OutputSetup.SetCharts(parent);
            }
            else
            {
                GSE.Simulate.SetCharts(parent);
            }
            // After removal the last remaining page is selected, not the neighbour of the deleted
            // one.
            parent.SelectTab(parent.TabPages.Count-1,true);
            parent.Refresh();
        }
        public override void Undo()
        {
            // The restored tab is appended at the end rather than at its former index.
            parent.TabPages.Add(tab);
            parent.SelectTab(parent.TabPages.Count - 1, true);
            _project.Results.Outputs.Add(tab);
            if (parent == GSE.Simulate.GetChartTabs())
            {
                GSE.OutputSetup.SetCharts(parent);
            }
            else
            {
                GSE.Simulate.SetCharts(parent);
            }
        }
        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_DELETE_TAB", tab.Text);
        }
    }
}
