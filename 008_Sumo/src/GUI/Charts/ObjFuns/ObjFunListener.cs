/*
 * Passes engine variable updates to one objective-function entry and signals its tab to repaint.
 * Each numeric update overwrites the entry's Value. Permission to draw only sets the tab's Redraw
 * flag and does not paint. Emptying with data dropped first finishes any pending asynchronous call
 * on the tab, then clears.
 */
using System;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.Support.Conversion;

using AlriBex;

namespace Sumo.GUI.Charts.ObjFuns
{
    class ObjFunListener : IVariablesListener
    {
        #region Fields

        public ObjFunEntry Serie { get; set; }

        private ObjFunTab _chart;
        /// <summary>
        /// Handle of a pending asynchronous call on the chart. Empty waits on it through EndInvoke
        /// and then resets it to null.
        /// </summary>
        private IAsyncResult _endinvoke;

        #endregion Fields

        #region Construction

        public ObjFunListener(ObjFunTab chart, ObjFunEntry tl)
        {
            Serie = tl;
            _chart = chart;
        }

        #endregion Construction

        #region IVariablesListener

        #region LoadSystemStateValue

        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {

        }

        #endregion LoadSystemStateValue

        #region Empty

        public void Empty(bool dropData)
        {
            // When data is kept, nothing is cleared, and any pending call is left alone.
            if (!dropData)
                return;
            if (_endinvoke != null)
            {
                _chart.EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            doEmpty();
        }

        #endregion Empty

        #region SetVariable

        #region SetVariable (double)

        public void SetVariable(ListenedVariable lv, double time, double value)
        {
            // Only the latest value is kept, and the time argument is ignored.
            Serie.Value = value;
        }

        #endregion SetVariable (double)

        #region SetVariable (string)

        public void SetVariable(ListenedVariable lv, double time, string value)
        {
        }

        #endregion SetVariable (string)

        #endregion SetVariable
        private void doEmpty()
        {
        }


        #region DrawAllowedNow

        public void DrawAllowedNow(bool final)
        {
            _chart.Redraw = true;
        }

        #endregion DrawAllowedNow

        #region GetAlways

        public bool GetAlways()
        {
            return true;
        }

        #endregion GetAlways

        #endregion IVariablesListener
    }
}
