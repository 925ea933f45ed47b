/*
 * Undoable command that removes a range of columns from a table. The full column list is saved at
 * construction, Execute builds the reduced list, and Undo and Redo swap the table between the two
 * saved lists.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    /// <summary>
    /// Command Remove Table Column
    /// </summary>
    class CommandRemoveTableColumn : ProjectModifyingCommand
    {
        TableContainer _table;
        /// <summary>
        /// Index of the first column removed (inclusive).
        /// </summary>
        int _start;
        /// <summary>
        /// Index one past the last column removed (exclusive); when it is not greater than _start,
        /// nothing is removed.
        /// </summary>
        int _end;
        List<ColumnDescriptor> _oldcolumns = new List<ColumnDescriptor>();
        List<ColumnDescriptor> _newcolumns = new List<ColumnDescriptor>();

        public CommandRemoveTableColumn(BasicProject project, TableContainer table, int start, int end)
            : base(project)
        {
            _table = table;
            // Snapshot of every column before removal, used by Undo.
            _oldcolumns.AddRange(_table.Columns);
            _start = start;
            _end = end;
        }

        public override void Execute()
        {
            _newcolumns.Clear();
            int i = 0;
            foreach (ColumnDescriptor cd in _table.Columns)
            {
                // Keeps columns outside the half-open range [start, end): with five columns, start
                // 1 and end 3, columns 0, 3 and 4 are kept and 1 and 2 are removed.
                if (i < _start || i >= _end)
                {
                    _newcolumns.Add(cd);
                }
                i++;
            }
            _table.Columns.Clear();
            _table.Columns.AddRange(_newcolumns);
            _table.RefreshColumns();
        }

        public override void Undo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_oldcolumns);
            _table.RefreshColumns();
            // Undo also raises the table's system-state-loaded handler with "addparameter" after
            // restoring the columns; Redo does not.
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override void Redo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_newcolumns);
            _table.RefreshColumns();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_COLUMNS_FROM_TABLE");
        }
    }
}
