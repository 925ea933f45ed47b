/*
 * Holds two undoable commands that add content to tables. CommandAddTableParameters adds variables
 * as parameters to a table tab, may rename the tab, and saves rows and columns before and after so
 * Undo and Redo can swap between them. CommandAddTableUnits adds process units and connectors as
 * columns to a table container and saves the column list before and after the same way. Both call
 * the table's system-state-loaded handler with "addparameter" on Execute and Redo, but not on
 * Undo.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class CommandAddTableParameters : OutputTabModifyingCommand
    {
        string _newname;
        string _oldname;
        TableTab _table;
        List<VariableItem> _variables;
        List<OutputRow> _oldrows = new List<OutputRow>();
        List<OutputRow> _newrows = new List<OutputRow>();
        List<ColumnDescriptor> _oldcolumns = new List<ColumnDescriptor>();
        List<ColumnDescriptor> _newcolumns = new List<ColumnDescriptor>();

        public CommandAddTableParameters(TableTab table, VariableItemsArgs vars)
            : base(table)
        {
            _table = table;
            _variables = vars.Variables;
            _oldname = _table.Text;
            // The new tab name is the suggested name when one is given, otherwise the current
            // name.
            _newname = vars.SuggestedName == null ? _oldname : vars.SuggestedName;
            // A tab is renamed only while it still has the name "Table": a tab called "Table" with
            // suggested name "Flows" becomes "Flows", while a tab already called "Pressures" keeps
            // that name whatever is suggested.
            if (_oldname != "Table") { _newname = _oldname; }
            // Rows and columns are snapshotted here, before Execute changes them, so Undo can
            // restore them.
            _oldrows.AddRange(_table.Chart.Rows);
            _oldcolumns.AddRange(_table.Chart.Columns);
        }

        #region ProjectModifyingCommand Members

        /// <summary>
        /// Adds each variable through the chart's AddParameter, then snapshots the resulting rows
        /// and columns as the redo state, renames the tab and refreshes the display.
        /// </summary>
        public override void Execute()
        {
            foreach (VariableItem item in _variables)
            {
                _table.Chart.AddParameter(item);
            }
            _newrows.Clear();
            _newrows.AddRange(_table.Chart.Rows);
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);

            _table.Text = _newname;

            _table.Chart.RefreshColumns();
            // The tab may not be placed in a parent control, in which case only the chart is
            // refreshed.
            if (_table.Parent != null) { _table.Parent.Refresh(); }
            // Called last, after rows, columns and name are in place, with the "addparameter"
            // argument.
            _table.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        /// <summary>
        /// Puts back the rows, columns and name saved at construction and refreshes the display,
        /// without calling the system-state-loaded handler.
        /// </summary>
        public override void Undo()
        {
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_oldrows);
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_oldcolumns);

            _table.Text = _oldname;

            _table.Chart.RefreshColumns();
            if (_table.Parent != null) { _table.Parent.Refresh(); }
        }

        public override void Redo()
        {
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_newrows);
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_newcolumns);

            _table.Text = _newname;

            _table.Chart.RefreshColumns();
            if (_table.Parent != null) { _table.Parent.Refresh(); }
            _table.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TABLE");
        }

        #endregion ProjectModifyingCommand Members
    }

    class CommandAddTableUnits : ProjectModifyingCommand
    {
        TableContainer _table;
        DropDrawingboardObjectArgs _ddoa;
        List<ColumnDescriptor> _oldcolumns = new List<ColumnDescriptor>();
        List<ColumnDescriptor> _newcolumns = new List<ColumnDescriptor>();

        public CommandAddTableUnits(BasicProject project, TableContainer table, DropDrawingboardObjectArgs ddoa)
            : base(project)
        {
            _ddoa = ddoa;
            _table = table;
            _oldcolumns.AddRange(_table.Columns);
        }

        public override void Execute()
        {
            // Each process unit is added with its display port, which is null when the unit has
            // none.
            foreach (ProcUnit pu in _ddoa.ProcUnits)
            {
                if (pu.DisplayPort != null) { _table.AddUnit(pu, pu.DisplayPort); }
                else { _table.AddUnit(pu, null); }
            }
            // Each dropped connector is added under its owning unit, together with the connector
            // itself.
            foreach (Connector con in _ddoa.Connectors)
            {
                _table.AddUnit(con.Owner, con);
            }
            // Taken after all units and connectors are added, so Redo restores the same column set
            // without adding the units again.
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Columns);
            _table.RefreshColumns();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override void Undo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_oldcolumns);
            _table.RefreshColumns();
        }

        public override void Redo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_newcolumns);
            _table.RefreshColumns();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_UNITS_TO_TABLE");
        }
    }

}
