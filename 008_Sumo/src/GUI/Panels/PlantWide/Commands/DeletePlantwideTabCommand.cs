namespace Sumo.GUI.Panels.PlantWide.Commands
{
    #region Imports
    using Sumo.GUI.Basic.EquationDefinitions;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    #endregion

    /// <summary>
    /// Command for deleting a plant-wide equation tab. Undo puts the tab back at its old place.
    /// </summary>
    internal class DeletePlantwideTabCommand : PlantModifyingCommand
    {
        private PlantWideCode _panel;
        private GeneralEquationTab _tab;
        private int _index;

        public DeletePlantwideTabCommand(BasicProject project, PlantWideCode panel, GeneralEquationTab tab)
            : base(project)
        {
            _panel = panel;
            _tab = tab;
        }

        public override void Execute()
        {
            var pages = _panel.GetEquationPages();
            _index = pages.IndexOf(_tab);
            pages.Remove(_tab);
            _panel.SetEquationPages(pages);
        }

        public override void Undo()
        {
            // A tab that was not shown when the command ran is not put back.
            if (_index < 0)
                return;
            var pages = _panel.GetEquationPages();
            pages.Insert(_index, _tab);
            _panel.SetEquationPages(pages);
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_DELETE_TAB", _tab.Title);
        }
    }
}
