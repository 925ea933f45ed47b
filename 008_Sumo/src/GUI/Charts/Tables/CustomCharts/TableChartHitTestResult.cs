/*
 * Reports what was hit in a table chart: the kind of hit plus the column and row indexes, which
 * only this class and its subclasses can set.
 */
using System;

namespace Sumo.GUI.Charts.Tables.CustomCharts
{
    class TableChartHitTestResult
    {
        public TableChartHitEnum Type { get; protected set; }
        public int ColumnIndex { get; protected set; }
        public int RowIndex { get; protected set; }

        public TableChartHitTestResult(TableChartHitEnum type, int col, int row)
        {
            Type = type;
            ColumnIndex = col;
            RowIndex = row;
        }
    }
}
