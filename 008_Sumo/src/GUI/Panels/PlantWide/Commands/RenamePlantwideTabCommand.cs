namespace Sumo.GUI.Panels.PlantWide.Commands
{
    #region Imports
    using Sumo.GUI.Basic.EquationDefinitions;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    #endregion

    /// <summary>
    /// Command for renaming a plant-wide equation tab. The schemes of controller and calculation
    /// tabs listen for it and copy the new title to their unit's label.
    /// </summary>
    internal class RenamePlantwideTabCommand : PlantModifyingCommand
    {
        private PlantWideCode _panel;
        private string _newName;
        private string _oldName;

        /// <summary>
        /// The renamed tab
        /// </summary>
        public GeneralEquationTab Tab { get; private set; }

        public RenamePlantwideTabCommand(BasicProject project, PlantWideCode panel, GeneralEquationTab tab, string newName)
            : base(project)
        {
            _panel = panel;
            Tab = tab;
            _newName = newName;
            _oldName = tab.Title;
        }

        public override void Execute()
        {
            Tab.Title = _newName;
            _panel.Refresh();
        }

        public override void Undo()
        {
            Tab.Title = _oldName;
            _panel.Refresh();
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_RENAME_TAB", Tab.Title);
        }
    }
}
