/*
 * Undoable command that adds variables to a time chart as simulated series. The chart's TimeLines
 * list is copied once in the constructor and again at the end of Execute. Undo and Redo then only
 * swap the list contents, and nothing is added a second time. A whole real array (ArrayIndex -1)
 * is expanded into one series per element. A parameter the chart already contains is skipped.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    internal class CommandAddTimeChartParameters : ProjectModifyingCommand
    {                       
        private TimeChart _chart;
        private List<VariableItem> _variables;
        private List<TimeLine> _oldLines = new List<TimeLine>();
        private List<TimeLine> _newLines = new List<TimeLine>();
        
        public CommandAddTimeChartParameters(BasicProject project, TimeChart chart, List<VariableItem> variables) : base(project)
        {
      
            _chart = chart;
            _variables = variables;
            // The undo state is taken at construction. The command must therefore be built just
            // before Execute, or line changes made in between would be undone too.
            _oldLines.AddRange(_chart.Chart.TimeLines);

        }

        public override void Execute()
        {
            foreach (VariableItem var in _variables)
            {
                // Example: a REALARRAY named x whose current size is 3 yields "x(0)", "x(1)" and
                // "x(2)". Each gets a new VariableItem with its ArrayIndex set.
                if (var.ReferredVariable != null && var.ReferredVariable.Type == CType_e.REALARRAY && var.ArrayIndex == -1)
                {
                    for (int i = 0; i < var.ReferredVariable.GetCurrentSize(); i++)
                    {
                        string newvarname = var.FullName + "(" + i.ToString()+")";

                        // A null result is what this code treats as "not yet in the chart".
                        if (_chart.ContainsParameter(newvarname) == null)
                        {
                            VariableItem vi = VariableItem.Create(GSE.Engine, GSE.WorkingTable, var.FullName, var.PreferredDecimals, var.Context);
                            vi.ArrayIndex = i;
                            _chart.AddSimulatedParameter(vi);
                        }
                    }
                }
                else
                {

                    if (_chart.ContainsParameter(var.FullName) == null)
                    {
                        _chart.AddSimulatedParameter(var);
                    }
                }
            }
            // Captured after the additions, so Redo puts back exactly these TimeLine objects.
            _newLines.Clear();
            _newLines.AddRange(_chart.Chart.TimeLines);
        }

        public override void Undo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_oldLines);
        }

        public override void Redo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TIMECHART");
        }

        /// <summary>
        /// Claims the command for this chart and leaves other contexts to the base class.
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
