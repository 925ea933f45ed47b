/*
 * Undoable command that removes series from a time chart. The constructor builds two lists: the
 * chart's current lines, and the same lines without those to remove. Execute and Redo install the
 * shorter list and Undo installs the full one. Each of these three methods also sets the chart's
 * Fast flag to false after changing the list.
 */
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    internal class CommandRemoveTimeChartParameters : ProjectModifyingCommand
    {
        private TimeChart _chart;
        private List<TimeLine> _oldLines = new List<TimeLine>();
        private List<TimeLine> _newLines = new List<TimeLine>();
        private bool _removeone;

        public CommandRemoveTimeChartParameters(BasicProject project, TimeChart chart, List<TimeLine> linesToRemove) : base(project)
        {
            _chart = chart;
            _removeone = linesToRemove.Count == 1;
            _oldLines.AddRange(_chart.Chart.TimeLines);
            foreach (TimeLine tl in _oldLines)
            {
                // The lines that are kept stay in their original order.
                if (!linesToRemove.Contains(tl))
                {
                    _newLines.Add(tl);
                }
            }
        }

        public override void Execute()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
            _chart.Chart.Fast = false;
        }

        public override void Undo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_oldLines);
            _chart.Chart.Fast = false;
        }

        public override void Redo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
            _chart.Chart.Fast = false;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_removeone ? "@TR_MONITOR_LABEL_COMMAND_REMOVE_TIMECHART_PARAMETERS" : "@TR_MONITOR_LABEL_COMMAND_REMOVE_TIMECHART_PARAMETERS");
        }

        /// <summary>
        /// Claims the command for this chart.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == _chart)
            {
                return true;
            }
            return base.InContext(context);
        }





    }
}
