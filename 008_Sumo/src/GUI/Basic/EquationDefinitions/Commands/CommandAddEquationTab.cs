namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    #region Imports
    using Sumo.GUI.Basic.Panels;
    using Sumo.Logic;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    #endregion

    /// <summary>
    /// Command for adding an equation tab.
    /// </summary>
    internal class CommandAddEquationTab : PlantModifyingCommand
    {
        #region Fields

        /// <summary>
        /// Holds the parent control to add to
        /// </summary>
        private DyPanelTC _parent;

        /// <summary>
        /// The tab to add
        /// </summary>
        private GeneralEquationTab _tab;

        /// <summary>
        /// Holds the previously selected tab of the parent.
        /// </summary>
        private int _fallbackTab = -1;

        #endregion

        /// <summary>
        /// Initializes a new instance of the CommandAddEquationTab class
        /// </summary>
        /// <param name="project">The project</param>
        /// <param name="tab">The tab to add</param>
        /// <param name="parent">The parent control to add to</param>
        public CommandAddEquationTab(BasicProject project, GeneralEquationTab tab, DyPanelTC parent)
            : base(project)
        {
            _tab = tab;
            _parent = parent;
            // The selected index is captured when the command is built, so undo returns to the tab
            // that was selected before the add.
            _fallbackTab = parent.SelectedIndex;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            _parent.TabPages.Add(_tab);
            // Init runs only on the first execute; redo adds the tab again without calling it a
            // second time.
            _tab.Init();
            // The new tab is appended at the end, so the last index is the tab that was just
            // added.
            _parent.SelectTab(_parent.TabPages.Count - 1, true);
        }

        /// <summary>
        /// Undoes the command
        /// </summary>
        public override void Undo()
        {
            _parent.TabPages.Remove(_tab);
            // When no tab was selected at construction time, this passes -1.
            _parent.SelectTab(_fallbackTab, true);
        }

        /// <summary>
        /// Redoes the command
        /// </summary>
        public override void Redo()
        {
            _parent.TabPages.Add(_tab);
            // Redo selects the last tab, which is the tab that was added again.
            _parent.SelectTab(_parent.TabPages.Count - 1, true);
        }

        /// <summary>
        /// Returns the message to present to the user
        /// </summary>
        /// <returns>The message to present to the user</returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_ADD_TAB", _tab.Text);
        }
    }
}
