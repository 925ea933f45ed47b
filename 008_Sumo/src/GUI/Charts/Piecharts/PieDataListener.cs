/*
 * Feeds engine values for one variable into one pie slice. Each value overwrites the slice's
 * Value. DrawAllowedNow only sets the container's Redraw flag, and StopUpdate does the repaint.
 */
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.Support;
using System;
using System.Windows.Forms;

namespace Sumo.GUI.Charts.Piecharts
{
  internal class PieDataListener : IVariablesListener
  {
    PieChartContainer chart;
    Sumo.GUI.Charts.Piecharts.CustomCharts.PieData serie;
    public Sumo.GUI.Charts.Piecharts.CustomCharts.PieData Serie { get { return serie; } }
    IAsyncResult _endinvoke = null;
    public PieDataListener(PieChartContainer chart, Sumo.GUI.Charts.Piecharts.CustomCharts.PieData tl)
    {
      serie = tl;
      this.chart = chart;
    }

    public void LoadSystemStateValue(ListenedVariable lv, double value)
    {
      // Unlike SetVariable, a loaded state value also flags a redraw.
      this.serie.Value = value;
      DrawAllowedNow(false);
    }
    /// <summary>
    /// Resets the slice to zero only when dropData is true. If the call comes from another thread,
    /// the reset runs on the control's thread through Invoke.
    /// </summary>
    public void Empty(bool dropData)
    {
      if (!dropData)
      {
        return;
      }
      if (_endinvoke != null)
      {
        chart.EndInvoke(_endinvoke);
        _endinvoke = null;
      }
      if (chart.InvokeRequired)
      {
        chart.Invoke(new MethodInvoker(delegate
        {
          doEmpty();
        }));
      }
      else
      {
        doEmpty();
      }
    }

    public void SetVariable(ListenedVariable lv, double time, double value)
    {
      this.serie.Value = value;
    }

    public void SetVariable(ListenedVariable lv, double time, string value)
    {
    }

    private void doEmpty()
    {
      this.serie.Value = 0;

    }

    public void DrawAllowedNow(bool final)
    {
      chart.Redraw = true;
    }

    /// <summary>
    /// Returns false.
    /// </summary>
    public bool GetAlways() { return false; }
  }
}
