/*
 * Connects one table cell, identified by its row and column, to a listened variable. Incoming
 * values are written straight into that cell, and the owning TableContainer is flagged for a
 * redraw. The listener never draws anything itself; it only sets the Redraw flag, which code
 * elsewhere acts on.
 */
using System;
using System.Drawing.Drawing2D;
using Sumo.Engine.Interfaces;
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;

namespace Sumo.GUI.Charts.Tables
{
    #region class TableChartVariableListener
    // ** CLASS TableChartVariableListener **************************************
    /// <summary>
    /// Helper class, in order to retain needed info (and to properly 
    /// observe a variable).
    /// </summary>
    internal class TableChartVariableListener : IVariablesListener
    {
        private OutputRow _row;
        private ColumnDescriptor _col;
        private TableContainer _chart;

        public TableChartVariableListener(
            TableContainer table,
            OutputRow row,
            ColumnDescriptor column)
        {
            _col = column;
            _row = row;
            _chart = table;
        }

        /// <summary>
        /// Writes the value without changing the cell's Type and requests a redraw at once; the
        /// SetVariable overloads set the Type but do not request a redraw.
        /// </summary>
        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {
            _row.Cells[_col].Value = value;
            DrawAllowedNow(false);
        }

        public void SetVariable(ListenedVariable lv, double time, double value)
        {
            _row.Cells[_col].Value = value;
            _row.Cells[_col].Type = CType_e.REAL;
        }

        public void SetVariable(ListenedVariable lv, double time, string value)
        {
            _row.Cells[_col].StringValue = value;
            _row.Cells[_col].Type = CType_e.STRING;
        }

        /// <summary>
        /// Clears the cell only when data is to be dropped, by setting Type to NumOfTypes.
        /// </summary>
        public void Empty(bool dropData)
        {
            if (!dropData)
                return;
            _row.Cells[_col].Type = CType_e.NumOfTypes;
        }

        public void DrawAllowedNow(bool final)
        {
            _chart.Redraw = true;
        }

        public bool GetAlways()
        {
            return false;
        }
    }
    #endregion
}
