using System;
using System.Linq;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Listener for XY Plot, to create the needed points in the correct timeline
    /// inside the XYPlot.
    /// </summary>
    class XYListener : IVariablesListener
    {
        private int _setFlags;
        private bool _lastPointPerRun;
        private TimeChart _control;
        private CustomCharts.TimeChart _chart;
        private TimeLine _serie;
        private double _time = -1;
        private PointD _storedPoint = new PointD(0, 0);
        private IAsyncResult _endinvoke;
        private bool ignoreEmpty;

        /// <summary>
        /// Saves the arguments in the local fields
        /// </summary>
        /// <param name="chart">Chart that contains the time diagram</param>
        /// <param name="tl">Timeline</param>
        /// <param name="lsb"></param>
        public XYListener(TimeChart chart, TimeLine tl, ListenerSteadyBehav lsb)
        {
            _serie = tl;
            _chart = chart.Chart;
            _control = chart;
            SteadyBehav = lsb;
        }

        /// <summary>
        /// Loads the system state value
        /// </summary>
        /// <param name="lv">Listened variable</param>
        /// <param name="value">Value to load</param>
        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {
        }

        /// <summary>
        /// Clears the time-diagram
        /// </summary>
        /// <param name="dropData"></param>
        public void Empty(bool dropData)
        {
            // Empty(false) leaves the chart and its data untouched.
            if (!dropData)
                return;

            // Dacă se mai așteaptă un apel asincron - așteaptă-mă să se termine !
            if (_endinvoke != null)
            {
                _control.EndInvoke(_endinvoke);
                _endinvoke = null;
            }

            // Is the function called by (from) an other thread?
            if (_control.InvokeRequired)
            {
                // Call the method "doEmpty" on the control's thread.
                _control.Invoke(new MethodInvoker(() =>
                {
                    doEmpty();
                }));
            }
            else
            {
                // Call the function directly, as no invocation is required
                doEmpty();
            }
        }

        /// <summary>
        /// This procedure adds a richpoint to the plot
        /// </summary>
        /// <param name="lv">ListenedVariable</param>
        /// <param name="time">Timestamp of simulation</param>
        /// <param name="value">Value for plot</param>
        public void SetVariable(ListenedVariable lv, double time, double value)
        {
            // Dynamic mode accumulates one X/Y pair per time step; other modes pair values as they
            // arrive, regardless of time.
            bool dyn = GSE.Engine.RunningMode == "dynamic";

            if (dyn)
            {
                // _time starts at -1 and is reset to -1 on empty, so the first value of a run
                // always opens a new step.
                if (time != _time)
                {
                    _time = time;
                    // Bit 1 marks the X value as received and bit 2 the Y value; 3 means a
                    // complete point.
                    _setFlags = 0;
                }
                else
                {
                    //in dynamic mode, we can have both timelines in one datapoint
                    if (_setFlags == 3)
                        return;
                }
            }
            else
            {
                // Outside dynamic mode, a completed pair is discarded as soon as the next value
                // arrives, so a new point starts.
                if (_setFlags == 3)
                    _setFlags = 0;
            }

            // Compared with the full name here; only the Y match below strips the bracketed
            // suffix.
            if (lv.AskString == _chart.SumoNameXAxle.FullName)
            {
                //outside dynamic mode, time on the XAxle is plotted at zero
                if (!dyn && lv.AskString == "Sumo__Time")
                    _storedPoint = new PointD(0, _storedPoint.Y);
                else
                    _storedPoint = new PointD(value, _storedPoint.Y);
                // If X and Y listen to the same variable, both bits are set by the same call.
                _setFlags |= 1;
            }

            string s = lv.AskString;
            //remove the brackets from the name
            int i = s.IndexOf('(');
            // "a(b)" becomes "a"; a name without '(' is kept unchanged.
            if (i >= 0) s = s.Substring(0, i);

            if (s == _serie.Reference.FullName)
            {
                _storedPoint = new PointD(_storedPoint.X, value);
                _setFlags |= 2;
            }
            //we have both timelines in one datapoint
            if (_setFlags == 3)
            {
                // In per-run mode no point is added per step; DrawAllowedNow(true) adds the last
                // stored point once at the end of the run.
                if (_lastPointPerRun)
                {
                    _serie.Parent.FirstPointMode = false;
                    return;
                }
                // Special first-point handling applies only outside dynamic mode.
                _serie.Parent.FirstPointMode = !dyn && (SteadyBehav == ListenerSteadyBehav.FirstPoint); //ADD THE SPECIAL FLAG
                _serie.Parent.AddDataPoint(_serie, _storedPoint, false);
            }
        }

        /// <summary>
        /// Text values are not plotted
        /// </summary>
        /// <param name="lv">ListenedVariable</param>
        /// <param name="time">Timestamp of simulation</param>
        /// <param name="value">Value for plot</param>
        public void SetVariable(ListenedVariable lv, double time, string value)
        {
        }

        /// <summary>
        /// Empties the diagram
        /// </summary>
        private void doEmpty()
        {
            if (ignoreEmpty)
            {
                ignoreEmpty = false;
                return;
            }
            else
            {
                // When the series is not the X axis variable, only every other call to doEmpty
                // takes effect; the call after a processed one is skipped.
                if (_serie.Reference.FullName != _chart.SumoNameXAxle.FullName)
                    ignoreEmpty = true;
            }

            _chart.Fast = false;
            _time = -1;

            if (SteadyBehav == ListenerSteadyBehav.FirstPoint)
            {
                //we do not know if it is a re-simulation - because HighlightedVariable is null when not in GUI testrun

                _lastPointPerRun = (GSE.Engine.CurrentMeta.HighlightedVariable != null);
            }
            else
            {
                _lastPointPerRun = GSE.Simulate.Advanced && (GSE.Simulate.CurrentScenario != null) && GSE.Simulate.CurrentScenario.IsAnalyze;
            }
            // In per-run mode with a nonzero KeepPreviousDataCount, Data is left unchanged.
            if (_lastPointPerRun)
            {
                //clear - no history
                if (GSE.Engine.CurrentMeta.KeepPreviousDataCount == 0)
                {
                    // A count of 0 keeps no history: Data ends with a single, empty entry for the
                    // current run.
                    _serie.Data.Clear();
                    _serie.Data.Add(new ValueTuple<SimRunMeta, PointDList>(GSE.Engine.CurrentMeta, new PointDList()));
                    return;
                }
            }
            else 
            {
                //remove only last if re-simulation - there was no first empty call
                if (GSE.Engine.CurrentMeta.KeepPreviousDataCount == SimRunMeta.KeepLine)
                {
                    // -999 reuses the last run's slot instead of adding one, so Data must already
                    // hold at least one entry.
                    _serie.Points.Clear();
                    _serie.Data[_serie.Data.Count - 1] = new ValueTuple<SimRunMeta, PointDList>(GSE.Engine.CurrentMeta, _serie.Points);
                    return;
                }

                if (_serie.Data.Count > GSE.Engine.CurrentMeta.KeepPreviousDataCount)
                {
                    // Trims the oldest runs so KeepPreviousDataCount remain, then adds the current
                    // one. Example: 5 entries with a count of 2 drops 3, and 3 remain after the
                    // add.
                    _serie.Data.RemoveRange(0, _serie.Data.Count - GSE.Engine.CurrentMeta.KeepPreviousDataCount);
                    _serie.Data.Add(new ValueTuple<SimRunMeta, PointDList>(GSE.Engine.CurrentMeta, new PointDList()));
                    return;
                }

                _serie.Data.Add(new ValueTuple<SimRunMeta, PointDList>(GSE.Engine.CurrentMeta, new PointDList()));
            }
        }


        /// <summary>
        /// This allows the chart to be drawn
        /// </summary>
        /// <param name="final"></param>
        public void DrawAllowedNow(bool final)
        {
            if (final)
            {
                // if a steady is delayed by 1 tick using a unit delay then it may not be captured. Force capturing it here for scenarios analysis 
                if (_lastPointPerRun && !PointD.Equals(_serie.Points.LastAdded, _storedPoint))  //add the old point in the list - it wasn't already add - as per algoritm
                {
                    _serie.Parent.AddDataPoint(_serie, _storedPoint, false);
                }
            }
            _control.Redraw = true;
        }       

        /// <summary>
        /// This instructs the listener to only send the new values
        /// to the subscriber
        /// </summary>
        public ListenerSteadyBehav SteadyBehav { get; set; }

        /// <summary>
        /// If the diagram must be redrawn even if nothing changes
        /// bc not a steady
        /// </summary>
        public bool GetAlways()
        {
            return true;
        }
    }
}
