/*
 * Records a column reordering in a table so it can be undone and redone. The constructor snapshots
 * the current column order, and Execute later snapshots the order again as the redo state; Undo
 * and Redo swap the table's column list between these two copies.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class ColumnsReorderedCommand : ProjectModifyingCommand
    {
        TableContainer _table;
        List<ColumnDescriptor> _old = new List<ColumnDescriptor>();
        List<ColumnDescriptor> _new = new List<ColumnDescriptor>();

        public ColumnsReorderedCommand(BasicProject project, TableContainer table)
            : base(project)
        {
            _table = table;
            // Snapshot of the order before the move; the command has to be constructed before the
            // columns are rearranged.
            _old.AddRange(_table.Columns);
        }

        #region ProjectModifyingCommand Members

        public override void Execute()
        {
            // Execute does not move anything; it records the table's current order, so it gives a
            // useful redo state only when called after the columns have been moved.
            _new.Clear();
            _new.AddRange(_table.Columns);
        }

        public override void Undo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_old);
            _table.RefreshColumns();
        }

        public override void Redo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_new);
            _table.RefreshColumns();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_REORDER_COLUMNS");
        }

        #endregion ProjectModifyingCommand Members
    }
}
