/*
 * Feeds an SPATab chart from engine variables for one process unit. SetVariable looks up the unit,
 * checks it supports SPA and adds the state point to Line. DrawAllowedNow then rebuilds the
 * Settling, Overflow and Underflow series from four engine arrays named after that unit, so it
 * depends on SetVariable having set _unit. Any missing piece puts a translation key in the
 * parent's Error, and drawing is skipped until SetVariable clears it. Every change to the series
 * happens inside the parent's DrawLock, and Empty opens a new data slot per run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sumo.Logic.Plants;
using Sumo.GUI.Charts.Timecharts;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Engine.Interfaces;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Timecharts
{
   internal class SPAListener : IVariablesListener
   {
      private SPATab _parent;
      private ProcUnit _unit;
      /// <summary>
      /// When false, drawing is skipped while the current horizontal name is "Init".
      /// </summary>
      private bool _instantUpdate;

      public SPAListener(SPATab parent, bool instantUpdate)
      {
         _parent = parent;
         _instantUpdate = instantUpdate;
      }

      public void DrawAllowedNow(bool final)
      {
         if (_parent.Error != "")
            return;
         if (!_instantUpdate && GSE.Engine.CurrentMeta.HorizontalName == "Init")
            return;
         _parent.DrawLock.Protect(() =>
         {
            // The name is built from _unit. The first missing array sets Error and leaves the
            // lambda before the series are cleared, so the previous points stay on screen.
            if (!GetMandatoryArrayValue(Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "XTSS_SPA"), "XTSS_SPA", out var xtss)) return;
            if (!GetMandatoryArrayValue(Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "Js_XTSS_SPA"), "Js_XTSS_SPA", out var jsxtss)) return;
            if (!GetMandatoryArrayValue(Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "OR_SPA"), "OR_SPA", out var or)) return;
            if (!GetMandatoryArrayValue(Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "UR_SPA"), "UR_SPA", out var ur)) return;

            // The shortest array sets the point count; lengths 50, 50, 48 and 50 give 48 points.
            var num = DConv.Min(xtss.Count, jsxtss.Count, or.Count, ur.Count);
            _parent.Settling.Points.Clear();
            _parent.Underflow.Points.Clear();
            _parent.Overflow.Points.Clear();
            for (int i = 0; i < num; i++)
            {
               _parent.Chart.AddDataPoint(_parent.Settling, new PointD(xtss[i], jsxtss[i]), false);
               _parent.Chart.AddDataPoint(_parent.Overflow, new PointD(xtss[i], or[i]), false);
               _parent.Chart.AddDataPoint(_parent.Underflow, new PointD(xtss[i], ur[i]), false);
            }
            // MaxY uses the larger of the converted state point Y and the settling maximum, each
            // scaled by 1.2, then rounded through FirstBiggerRound. MaxX is the last X value.
            if (_parent.Chart.AutoScale)
            {
               _parent.Chart.MaxY = DConv.FirstBiggerRound(Math.Max(_parent.Line.UnitConversion.ConvertFromNative(_Y * 1.2),
                  _parent.Settling.MaxY(_parent.Settling.UnitConversion, _parent.Chart.AlterFunction) * 1.2), 1.2);
               _parent.Chart.MaxX = _parent.Chart.XAxleConversion.ConvertFromNative(xtss[xtss.Count - 1]);
               _parent.Chart.Fast = false;
            }
         });
         // The returns inside the lambda leave only the lambda, so Redraw is set even when an
         // array was missing.
         _parent.Redraw = true;
      }

      /// <summary>
      /// In KeepLine mode the newest slot is reused with the current run meta and emptied points.
      /// Otherwise the oldest slots are trimmed to KeepPreviousDataCount and a fresh slot is
      /// appended. With keep 3 and 5 slots, 2 are removed and one is added, giving 4.
      /// </summary>
      private void ClearLine(TimeLine serie)
      {
         if (GSE.Engine.CurrentMeta.KeepPreviousDataCount == SimRunMeta.KeepLine)
         {
            serie.Points.Clear();
            serie.Data[serie.Data.Count - 1] = (GSE.Engine.CurrentMeta, serie.Points);
         }
         else
         {
            if (serie.Data.Count > GSE.Engine.CurrentMeta.KeepPreviousDataCount)
            {
               serie.Data.RemoveRange(0, serie.Data.Count - GSE.Engine.CurrentMeta.KeepPreviousDataCount);
               serie.Data.Add((GSE.Engine.CurrentMeta, new PointDList()));
            }
            else
               serie.Data.Add((GSE.Engine.CurrentMeta, new PointDList()));
         }
      }

      public void Empty(bool dropData)
      {
         _parent.DrawLock.Protect(() =>
         {
            ClearLine(_parent.Line);
            ClearLine(_parent.Settling);
            ClearLine(_parent.Underflow);
            ClearLine(_parent.Overflow);
         });
      }

      public bool GetAlways()
      {
         return true;
      }

      public void LoadSystemStateValue(ListenedVariable lv, double value)
      {
         // Acts only on a line with at most one point that belongs to the current run, then
         // redraws at once through SetVariable with time 0.
         if (_parent.Line.Points.Count > 1)
            return;
         if (GSE.Engine.CurrentMeta != _parent.Line.Data.Last().Item1)
            return;
         _parent.Line.Points.Clear();
         SetVariable(lv, 0, value);
         DrawAllowedNow(false);
      }

      /// <summary>
      /// Last state point read by SetVariable; _Y also feeds the autoscaled MaxY.
      /// </summary>
      double _Y, _X;

      private bool GetMandatoryValue(string varname, string blame, out double val)
      {
         if (GSE.Engine.Variables.ContainsKey(varname))
         {
            val = GSE.Engine.GetCurrentValue(varname);
            return true;
         }
         val = 0.0;
         // The key comes from blame, so "StatePoint,X" gives
         // "@WARNING_MONITOR_LABEL_SPA_STATEPOINT,X".
         _parent.Error = "@WARNING_MONITOR_LABEL_SPA_" + blame.ToUpperInvariant();
         return false;
      }

      private bool GetMandatoryArrayValue(string varname, string blame, out List<double> val)
      {
         if (GSE.Engine.Variables.ContainsKey(varname))
         {
            val = GSE.Engine.GetCurrentArrayValue(varname);
            return true;
         }
         val = new List<double>();
         _parent.Error = "@WARNING_MONITOR_LABEL_SPA_" + blame.ToUpperInvariant();
         return false;
      }

      public void SetVariable(ListenedVariable lv, double time, double value)
      {
         // Updates are ignored unless the engine's current meta is the one stored in the newest
         // Line slot.
         if (GSE.Engine.CurrentMeta != _parent.Line.Data.Last().Item1)
            return;
         // Clearing Error here is what lets DrawAllowedNow run again after an earlier failure.
         _parent.Error = "";
         _unit = GSE.WorkingTable.GetUnitByID(_parent.ProcessUnitId);
         if (_unit == null)
         {
            _parent.Error = "@WARNING_MONITOR_LABEL_SPA_NOUNIT";
            return;
         }
         if (_unit.Attributes.GetAttributeValue("SPA") != AttributePresent.True)
         {
            _parent.Error = "@WARNING_MONITOR_LABEL_SPA_NOTSUPPORTED";
            return;
         }
         string x = Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "StatePoint,X");
         var y = Support.Conversion.HumanToAsciiConversion.SumoName(_unit, "StatePoint,Y");
         if (!GetMandatoryValue(x, "StatePoint,X", out _X)) return;
         if (!GetMandatoryValue(y, "StatePoint,Y", out _Y)) return;
         _parent.DrawLock.Protect(() =>
         {
            // Outside dynamic mode Line shows only the latest state point; in dynamic mode the
            // points accumulate into a trajectory.
            if (GSE.Engine.RunningMode != "dynamic")
               _parent.Line.Points.Clear();
            _parent.Chart.AddDataPoint(_parent.Line, new PointD(_X, _Y), false);
         });
      }

      public void SetVariable(ListenedVariable lv, double time, string value) { }
   }
}
