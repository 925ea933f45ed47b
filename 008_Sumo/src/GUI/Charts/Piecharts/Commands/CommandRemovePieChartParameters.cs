/*
 * Undoable command that removes the given PieData entries from a pie chart. The list before
 * removal and the list kept after it are both built once in the constructor, so Execute and Redo
 * install the same kept list and Undo restores the original entries in their original order.
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Piecharts.Commands {
	internal class CommandRemovePieChartParameters : ProjectModifyingCommand {
		private PieChartContainer _chart;
		private bool _removeone;
		private List<PieData> _oldLines = new List<PieData>();
		private List<PieData> _newLines = new List<PieData>();

		public CommandRemovePieChartParameters(Logic.Projects.V1.BasicProject project, PieChartContainer chart, List<PieData> linesToRemove) : base (project) {
			_chart = chart;
			// Only chooses between the singular and the plural message.
			_removeone = linesToRemove.Count == 1;
			
			_oldLines.AddRange(chart.Chart.Data);

			foreach (PieData plev in _oldLines) {
				// PieData does not override Equals, so an entry is dropped only if that same
				// object is in linesToRemove.
				if (!linesToRemove.Contains(plev)) {
					_newLines.Add(plev);
				}
			}
		}

		public override void Execute() {
			_chart.Chart.Data.Clear();
			_chart.Chart.Data.AddRange(_newLines);
		}


		public override void Undo() {
			_chart.Chart.Data.Clear();
			_chart.Chart.Data.AddRange(_oldLines);
		}

		public override void Redo() {
			_chart.Chart.Data.Clear();
			_chart.Chart.Data.AddRange(_newLines);
		}

		public override string Message() {
			return LanguageSupport.Instance().Translate(_removeone ? "@TR_MONITOR_LABEL_COMMAND_REMOVE_PIECHART_PARAMETER" : "@TR_MONITOR_LABEL_COMMAND_REMOVE_PIECHART_PARAMETERS");
		}
	}
}
