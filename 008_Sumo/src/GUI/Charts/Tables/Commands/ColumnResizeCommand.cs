/*
 * Undoable command that changes the width of one table column, remembering the width it had before
 * so the resize can be undone and redone.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class ColumnResizeCommand : ProjectModifyingCommand
    {
        int _colix;
        float _new;
        float _old;
        TableContainer _table;

        public ColumnResizeCommand(BasicProject project, TableContainer table, int colix, float newwidth)
            : base(project)
        {
            _table = table;
            _colix = colix;
            // The previous width is captured at construction, so the command must be built before
            // the column is resized.
            _old = _table.GetColumnWidth(_colix);
            _new = newwidth;
        }

        #region ProjectModifyingCommand Members

        public override void Execute()
        {
            // Execute only sets the width; Undo and Redo also call RefreshColumns after setting
            // it.
            _table.SetColumnWidth(_colix, _new);
        }

        public override void Undo()
        {
            _table.SetColumnWidth(_colix, _old);
            _table.RefreshColumns();
        }

        public override void Redo()
        {
            _table.SetColumnWidth(_colix, _new);
            _table.RefreshColumns();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_RESIZE_COLUMNS");
        }

        #endregion ProjectModifyingCommand Members
    }
}
