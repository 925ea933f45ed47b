/*
 * Undoable commands for the simulation scenario tabs: deleting, renaming and adding a scenario,
 * and recording a stop-time change. Each command captures the state it needs in its constructor or
 * in Execute, restores it in Undo and reapplies it in Redo. The delete and add commands keep the
 * tab pages of a DyPanelTC in step with the GSE.Simulate.Scenarios map, which is keyed by control.
 * The stop-time command does nothing in Execute and only writes its values back to the given text
 * box and combo box on Undo and Redo.
 */
namespace Sumo.GUI.Panels.Simulation.Commands
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Sumo.GUI.Basic.Panels;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;

    /// <summary>
    /// Removes one scenario tab. All page lists are computed once at construction, so every
    /// Execute, Undo and Redo swaps between the same two snapshots.
    /// </summary>
    internal class CommandDeleteScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;

        private Scenario _scenario;

        private Control _key;

        /// <summary>
        /// Every page as it was before deletion, re-added whole on Undo.
        /// </summary>
        private List<ITCPage> _old = new List<ITCPage>();

        /// <summary>
        /// The pages that remain after deletion. The list is empty when the deletion would leave a
        /// single page.
        /// </summary>
        private List<ITCPage> _new = new List<ITCPage>();

        public CommandDeleteScenario(DyPanelTC scenarios, Control key, Scenario s)
            : base(GSE.Project)
        {
            _scenario = s;
            _scenarios = scenarios;
            _key = key;
            _old.AddRange(scenarios.TabPages);
            _new.AddRange(scenarios.TabPages);

            _new.Remove(s.Layout);
            // For example, pages [S, P] minus S leaves [P], which has a count of 1, so the list is
            // cleared. Execute then removes every tab and takes the no-scenario branch.
            if (_new.Count == 1)
            {
                _new.Clear();
            }
        }

        /// <summary>
        /// Sets the AvailableOnSimulateTab flag on every selected parameter. It also sets the AOST
        /// flag on each parameter view that exists.
        /// </summary>
        private void UpdateAOST(bool on)
        {
            // Removing a non-default scenario when there are no default scenarios left
            // require resetting the aost properties.
            foreach (var e in GSE.Simulate.ParameterSelection.Entries)
            {
                e.Parameter.AvailableOnSimulateTab = on;
                if (e.Parameter.View != null)
                {
                    e.Parameter.View.AOST = on;
                }
            }
        }

        public override void Execute()
        {
            GSE.Simulate.Scenarios.Remove(_key);
            _scenarios.TabPages.Clear();
            _scenarios.TabPages.AddRange(_new);

            if (_new.Count > 0)
            {
                // If the selection still points at the deleted layout, the first tab is selected.
                // Its Enabled state is saved on the deleted layout before that tab is enabled.
                if (_scenarios.SelectedTab == _scenario.Layout)
                {
                    _scenarios.SelectTab(0, true);
                    _scenario.Layout.Enabled = _scenarios.SelectedTab.Enabled;
                    _scenarios.SelectedTab.Enabled = true;
                }
            }
            else
            {
                // With no pages left, the parameters are no longer marked for the simulate tab.
                // The selection is cleared and no tab is selected.
                UpdateAOST(false);
                GSE.Simulate.ParameterSelection.Clear();

                _scenarios.SelectTab(-1, false);
            }
        }

        public override void Undo()
        {
            // Puts the scenario back under its original control key.
            GSE.Simulate.Scenarios[_key] = _scenario;
            _scenarios.TabPages.Clear();

            // The flags are restored before the pages are re-added, and only when Execute had
            // emptied the tabs.
            if (_new.Count == 0)
            {
                UpdateAOST(true);
            }

            _scenarios.TabPages.AddRange(_old);

            if (_new.Count == 0)
            {
                _scenarios.SelectTab(0, true);
            }
        }

        /// <summary>
        /// Repeats Execute for the map and pages, but in the non-empty case it does not adjust the
        /// selected tab.
        /// </summary>
        public override void Redo()
        {
            GSE.Simulate.Scenarios.Remove(_key);
            _scenarios.TabPages.Clear();
            _scenarios.TabPages.AddRange(_new);

            if (_new.Count == 0)
            {
                UpdateAOST(false);
                GSE.Simulate.ParameterSelection.Clear();

                _scenarios.SelectTab(-1, false);
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_REMOVE_COMMAND");
        }
    }

    /// <summary>
    /// Changes the text of one scenario tab.
    /// </summary>
    internal class CommandRenameScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;

        private DyVerticalLayout _tab;

        private string _newname;

        private string _oldname;

        public CommandRenameScenario(BasicProject project, DyPanelTC scenarios, DyVerticalLayout tab, string name)
            : base(project)
        {
            _scenarios = scenarios;
            _tab = tab;
            // The old name is read when the command is built, so it must be constructed before the
            // tab text changes.
            _oldname = _tab.Text;
            _newname = name;
        }

        public override void Execute()
        {
            _tab.Text = _newname;
        }

        public override void Undo()
        {
            _tab.Text = _oldname;
        }

        public override void Redo()
        {
            _tab.Text = _newname;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_RENAME_COMMAND");
        }
    }

   /// <summary>
   /// Turns the current tab into a named scenario and appends a fresh "+" tab after it. Undo turns
   /// the tab back into "+".
   /// </summary>
   internal class CommandAddScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;

        private DyVerticalLayout _tab;

        private DyVerticalLayout _plustab;

        private Scenario _scenario;
        public CommandAddScenario(BasicProject project, DyPanelTC  scenarios, DyVerticalLayout tab, Scenario scenario) : base(project)
        {
            _scenarios = scenarios;
            _tab = tab;
            _scenario = scenario;
        }
        /// <summary>
        /// Tries i = 1, 2, ... and returns the first candidate that matches no existing tab text.
        /// If the translation gives a name already tried in this call, it falls back to "scenario"
        /// plus i. Each pass adds the candidate to the set, so a repeated translation cannot be
        /// accepted twice.
        /// </summary>
        private string GetNewScenarioName()
        {
            int i = 0;
            bool ok = false;
            string newname = "";
            HashSet<string> names = new HashSet<string>();
            while (!ok)
            {
                i++;
                newname = LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TITLE_SCENARIO", i.ToString());
                if (names.Contains(newname))
                {
                    // repetition in the laguage file?
                    newname = string.Format("scenario{0}", i);
                }
                ok = true;
                foreach (ITCPage page in _scenarios.TabPages)
                {
                    if (page.ITCPage_Text == newname)
                    {
                        ok = false;
                        break;
                    }
                }
                names.Add(newname);
            }
            return newname;
        }
        public override void Execute()
        {
            _tab.Text = GetNewScenarioName();

            // add new plus tab
            Scenario plustab = new Scenario(Scenario.GetId());
            plustab.Layout.Text = "+";
            _scenarios.TabPages.Add(plustab.Layout);
            GSE.Simulate.Scenarios[plustab.Layout] = plustab;

            plustab.RefreshIcon();
            _scenarios.RefreshButtons();

            plustab.UpdateLayout(true);

            // Kept so that Undo and Redo remove and re-add this same layout instead of creating
            // another.
            _plustab = plustab.Layout;

            _scenario.RefreshIcon();
        }

        public override void Undo()
        {
            _scenarios.TabPages.Remove(_plustab);
            _tab.Text = "+";
            if ((_scenarios.SelectedTab == _plustab) || (_scenarios.SelectedTab == _tab))
            {
                for (int i = 0; i < _scenarios.TabPages.Count; i++)
                {
                    // The cast expects every page examined to carry an int in its control's Tag.
                    // The first page with Tag 0 gets the selection.
                    if ((int)_scenarios.TabPages[i].ITCPage_Control.Tag == 0) // default scenario
                    {
                        _scenarios.SelectTab(i, true);
                        _tab.Enabled = _scenarios.SelectedTab.Enabled;
                        _scenarios.SelectedTab.Enabled = true;
                        break;
                    }
                }
            }
            _scenarios.RefreshButtons();
        }

        public override void Redo()
        {
            _tab.Text = GetNewScenarioName();
            // The re-added "+" tab takes over the Enabled state of the renamed tab.
            _plustab.Enabled = _tab.Enabled;
            _scenarios.TabPages.Add(_plustab);
            _scenarios.RefreshButtons();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_ADD_COMMAND");
        }
    }

    /// <summary>
    /// Records a stop-time value and unit change for undo only.
    /// </summary>
    internal class CommandChangeStopTime : ProjectModifyingCommand
    {
        private string _oldvalue;
        private int _oldunit;
        private string _newvalue;
        private int _newunit;
        private TextBox tb_parent;
        private ComboBox cb_parent;
        private string _msg;

        public CommandChangeStopTime(BasicProject project, string oldvalue, int oldunit, string newvalue, int newunit, TextBox tb, ComboBox cb, string msg) : base(project)
        {
            _newvalue = newvalue;
            _newunit = newunit;
            _oldvalue = oldvalue;
            _oldunit = oldunit;
            tb_parent = tb;
            cb_parent = cb;
            _msg = msg;
        }

        /// <summary>
        /// Empty because the controls already show the new value when the command is created.
        /// </summary>
        public override void Execute()
        {
        }

        public override void Undo()
        {
            // The unit index is set before the text on both Undo and Redo.
            cb_parent.SelectedIndex = _oldunit;
            tb_parent.Text = _oldvalue;
        }

        public override void Redo()
        {
            cb_parent.SelectedIndex = _newunit;
            tb_parent.Text = _newvalue;
        }

        public override string Message()
        {
            // The stored message is treated as a translation key.
            return LanguageSupport.Instance().Translate(_msg);
        }
    }
}
