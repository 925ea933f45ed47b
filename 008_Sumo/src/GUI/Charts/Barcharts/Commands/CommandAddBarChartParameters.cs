/*
 * Undoable command that adds a list of variables to a bar chart as parameters through
 * BarChartContainer.AddParameter. It saves the chart's column and row lists from before the change
 * in the constructor and from after it at the end of Execute, so Undo and Redo can swap either
 * pair back in. The chart must not change between construction and Execute, and Redo needs Execute
 * to have run first.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    internal class CommandAddBarChartParameters : ProjectModifyingCommand
    {
        private BarChartContainer _table;
        private List<VariableItem> _variables = new List<VariableItem>();
        /// <summary>
        /// The saved lists hold the same HistoColumn and HistoRow objects as the chart, so
        /// restoring them brings back which objects are present and their order, not any state
        /// inside those objects.
        /// </summary>
        private List<HistoColumn> _oldcolumns = new List<HistoColumn>();
        private List<HistoColumn> _newcolumns = new List<HistoColumn>();
        List<HistoRow> _oldrows = new List<HistoRow>();
        List<HistoRow> _newrows = new List<HistoRow>();

        public CommandAddBarChartParameters(BasicProject project, BarChartContainer table, List<VariableItem> variables)
            : base(project)
        {
            _table = table;
            _variables = variables;
            _oldcolumns.AddRange(table.Chart.Columns);
            _oldrows.AddRange(table.Chart.Rows);
        }

        public override void Execute()
        {
            foreach (VariableItem vi in _variables)
            {
                _table.AddParameter(vi);
            }

            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);
            _newrows.Clear();
            _newrows.AddRange(_table.Chart.Rows);
        }

        public override void Undo()
        {
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_oldcolumns);
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_oldrows);
        }

        public override void Redo()
        {
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_newcolumns);
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_newrows);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TABLE");
        }
    }
}
