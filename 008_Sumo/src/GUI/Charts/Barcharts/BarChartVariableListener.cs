/*
 * Copies updates of one listened engine variable into a single cell of a bar-chart row, so each
 * listener serves exactly one row and column pair. Numeric updates overwrite the cell. Only state
 * loads and draw permission set the chart's Redraw flag, so plain SetVariable calls wait for the
 * next allowed draw.
 */
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts;

class BarChartVariableListener : IVariablesListener
{
    HistoRow _row;
    HistoColumn _col;
    BarChartContainer _chart;

    public BarChartVariableListener(HistoRow row, HistoColumn column, BarChartContainer barchart)
    {
        _col = column;
        _row = row;
        _chart = barchart;
    }
    public void LoadSystemStateValue(ListenedVariable lv, double value)
    {
        _row.Cells[_col] = value;
        _chart.Redraw = true;
    }
    public void SetVariable(ListenedVariable lv, double time, double value)
    {
        _row.Cells[_col] = value;
    }
    public void SetVariable(ListenedVariable lv, double time, string value)
    {
        //We can't display text on the barchart.
    }
    public void Empty(bool dropData)
    {
        // The last value stays on the bar unless the data is dropped, in which case the cell is
        // reset to 0.
        if (!dropData)
            return;
        _row.Cells[_col] = 0;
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
