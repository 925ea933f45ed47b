/*
 * Undoable command that moves one bar chart column to another position. The column order before
 * the move is saved in the constructor and the order after it in Execute, and Undo and Redo swap
 * these saved orders in. Execute and Redo also call the table's system-state-loaded handler with
 * the tag "addparameter" and request a repaint.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandReorderBarchartColumns : ProjectModifyingCommand
    {
        private BarChartContainer _table;
        private int _oldindex;
        private int _newindex;
        private List<HistoColumn> _oldcolumns = new List<HistoColumn>();
        private List<HistoColumn> _newcolumns = new List<HistoColumn>();

        public CommandReorderBarchartColumns(BasicProject project, BarChartContainer table, int oldindex, int newindex)
            : base(project)
        {
            _table = table;
            _oldcolumns = new List<HistoColumn>();
            _newcolumns = new List<HistoColumn>();
            _oldcolumns.AddRange(table.Chart.Columns);
            _oldindex = oldindex;
            _newindex = newindex;
        }

        public override void Execute()
        {
            HistoColumn t = _table.Chart.Columns[_oldindex];
            // The new index applies to the list after removal. Example: columns A B C D with old
            // index 0 and new index 2 become B C D, then B C A D. Both indices must lie between 0
            // and Count - 1, or List throws ArgumentOutOfRangeException.
            _table.Chart.Columns.RemoveAt(_oldindex);
            _table.Chart.Columns.Insert(_newindex, t);
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
            _table.PleaseRefresh();
        }

        public override void Undo()
        {
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_oldcolumns);
            _table.PleaseRefresh();
        }

        public override void Redo()
        {
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_newcolumns);
            _table.PleaseRefresh();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_BARCHART_UNDO_REORDERCOLUMNS");
        }
    }
}
