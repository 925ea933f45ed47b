/*
 * Undoable command that puts the process units and connectors of a drop onto a bar chart. Each
 * unit is added with its display port, and each connector is added under its owning unit. Only the
 * column list is saved: the before state in the constructor and the after state in Execute. Undo
 * and Redo swap that list in and request a repaint through PleaseRefresh.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.Support.EventArguments;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    internal class CommandAddBarChartUnits : ProjectModifyingCommand
    {
        private BarChartContainer _table;
        private DropDrawingboardObjectArgs _ddoa;
        private List<HistoColumn> _oldcolumns = new List<HistoColumn>();
        private List<HistoColumn> _newcolumns = new List<HistoColumn>();

        public CommandAddBarChartUnits(BasicProject project, BarChartContainer table, DropDrawingboardObjectArgs ddoa)
            : base(project)
        {
            _table = table;
            _ddoa = ddoa;
            _oldcolumns.AddRange(table.Chart.Columns);
        }

        public override void Execute()
        {
            foreach (ProcUnit pu in _ddoa.ProcUnits)
            {
                if (pu.DisplayPort != null)
                {
                    _table.AddUnit(pu, pu.DisplayPort);
                }
                else
                {
                    _table.AddUnit(pu, null);
                }
            }
            foreach (Connector c in _ddoa.Connectors)
            {
                // A connector is passed in the slot where a unit passes its display port, with the
                // connector's owner as the unit.
                _table.AddUnit(c.Owner, c);
            }
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);
            // Execute calls the table's system-state-loaded handler with the tag "addparameter"
            // only while GSE.Engine.Initialized is true; Redo calls it every time, after the
            // refresh request.
            if (GSE.Engine.Initialized) _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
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
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_UNITS_TO_TABLE");
        }
    }
}
