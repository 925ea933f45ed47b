/*
 * Undoable command that removes a set of rows from a bar chart. The full row list and the rows to
 * keep are both fixed in the constructor, and Execute, Redo and Undo only swap one list or the
 * other into the chart.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandRemoveBarChartRow : ProjectModifyingCommand
    {
        private BarChartContainer _chart;
        private List<HistoRow> _new = new List<HistoRow>();
        private List<HistoRow> _old = new List<HistoRow>();

        public CommandRemoveBarChartRow(BasicProject project, BarChartContainer table, List<HistoRow> remove)
            : base(project)
        {
            _chart = table;

            _old.AddRange(_chart.Chart.Rows);

            foreach (HistoRow hc in _old)
            {
                if (!remove.Contains(hc))
                {
                    _new.Add(hc);
                }
            }

        }

        public override void Execute()
        {
            // Refilling Rows in place keeps the same list object that the Histogram constructor
            // handed to its Legend, rather than replacing it.
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_new);
        }

        public override void Undo()
        {
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_old);
        }

        public override void Redo()
        {
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_new);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TABLE_ROW");
        }
    }
}
