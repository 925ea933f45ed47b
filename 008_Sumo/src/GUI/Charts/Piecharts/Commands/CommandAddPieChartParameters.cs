/*
 * Undoable command that adds variables to a pie chart as simulated parameters, skipping any that
 * the chart already holds under the same name. The chart's data list is copied at construction and
 * again at the end of Execute. Undo and Redo swap those whole snapshots into the chart instead of
 * replaying the additions, so Redo relies on Execute having run first.
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using VariableItem = Sumo.Engine.VariableItem;

namespace Sumo.GUI.Charts.Piecharts.Commands {
	internal class CommandAddPieChartParameters : ProjectModifyingCommand {
		private PieChartContainer _chart;
		private List<VariableItem> _variables;
		private List<PieData> _oldLines = new List<PieData>();
		private List<PieData> _newLines = new List<PieData>();

		public CommandAddPieChartParameters(Logic.Projects.V1.BasicProject project, PieChartContainer chart, List<VariableItem> variables):base (project) {
			_chart = chart;
			_variables = variables;

			_oldLines.AddRange(chart.Chart.Data);
		}

		public override void Execute() {
			foreach (VariableItem variable in _variables) {
				// With several variables, any whose rule text contains "notonpiechartgroup" in any
				// letter case is skipped; a lone variable is always taken.
				if (_variables.Count <= 1 || !variable.Rule.OriginalText.ToLowerInvariant().Contains("notonpiechartgroup")) {
					// A REALARRAY variable with ArrayIndex -1 is split into one parameter per
					// element, named like "v(0)", "v(1)", each a fresh VariableItem with its
					// ArrayIndex set.
					if (variable.ReferredVariable != null && variable.ReferredVariable.Type == Sumo.Engine.CType_e.REALARRAY && variable.ArrayIndex == -1) {
						for (int i = 0; i < variable.ReferredVariable.GetCurrentSize(); i++) {
							string s = variable.FullName + "(" + i.ToString() + ")";
							if (_chart.ContainsParameter(s) == null) {
								var x = VariableItem.Create(GSE.Engine, GSE.WorkingTable, variable.FullName, variable.PreferredDecimals, variable.Context);
								x.ArrayIndex = i;
								_chart.AddSimulatedParameter(x, 0);
							}
						}
					} else if (_chart.ContainsParameter(variable.FullName) == null) {
						_chart.AddSimulatedParameter(variable, 0);
					}
				}
			}
			_newLines.Clear();
			_newLines.AddRange(_chart.Chart.Data);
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
			return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_PIECHART");
		}
	}
}
