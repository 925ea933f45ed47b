/*
 * Records a row reordering in a table tab so it can be undone and redone. The constructor
 * snapshots the current row order of the tab's chart, and Execute snapshots the order again as the
 * redo state; Undo and Redo swap the chart's row list between the two copies and refresh its
 * columns.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class RowsReorderedCommand : OutputTabModifyingCommand
    {
        TableContainer _table;
        List<OutputRow> _old = new List<OutputRow>();
        List<OutputRow> _new = new List<OutputRow>();

        public RowsReorderedCommand(BasicProject project, TableTab tab)
            : base(tab)
        {
            TableContainer table = tab.Chart;
            _table = table;
            // Snapshot of the row order before the move; the command has to be constructed before
            // rows are rearranged.
            _old.AddRange(_table.Rows);
        }

        #region ProjectModifyingCommand Members

        /// <summary>
        /// Execute moves nothing; it records the rows as they are now, so it gives a useful redo
        /// state only when called after the rows have been moved.
        /// </summary>
        public override void Execute()
        {
            _new.Clear();
            _new.AddRange(_table.Rows);
        }

        public override void Undo()
        {
            _table.Rows.Clear();
            _table.Rows.AddRange(_old);
            _table.RefreshColumns();
        }

        public override void Redo()
        {
            _table.Rows.Clear();
            _table.Rows.AddRange(_new);
            _table.RefreshColumns();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_REORDER_ROWS");
        }

        #endregion ProjectModifyingCommand Members
    }
}
