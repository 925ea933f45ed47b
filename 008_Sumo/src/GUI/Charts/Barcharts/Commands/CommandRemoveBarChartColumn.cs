/*
 * Undoable command that removes a set of columns from a bar chart. The constructor fixes both the
 * full column list and the list of columns to keep. Execute and Redo write the kept list into the
 * chart and Undo writes the full list back, both in place through Clear and AddRange, so the
 * original column order is restored exactly.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandRemoveBarChartColumn : ProjectModifyingCommand
    {
        private BarChartContainer _chart;
        private List<HistoColumn> _new = new List<HistoColumn>();
        private List<HistoColumn> _old = new List<HistoColumn>();

        public CommandRemoveBarChartColumn(BasicProject project, BarChartContainer table, List<HistoColumn> remove)
            : base(project)
        {
            _chart = table;

            _old.AddRange(_chart.Chart.Columns);

            // Kept columns stay in their chart order; entries of remove that are not on the chart
            // have no effect.
            foreach (HistoColumn hc in _old)
            {
                if (!remove.Contains(hc))
                {
                    _new.Add(hc);
                }
            }

        }

        public override void Execute()
        {
            _chart.Chart.Columns.Clear();
            _chart.Chart.Columns.AddRange(_new);
        }

        public override void Undo()
        {
            _chart.Chart.Columns.Clear();
            _chart.Chart.Columns.AddRange(_old);
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TABLE_COLUMN");
        }
    }
}
