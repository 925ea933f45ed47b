/*
 * Connects the Nelder–Mead optimiser to the simulation GUI. Init turns the selected variable
 * setters of a scenario into the start point and bounds. Start writes the next trial point into
 * those setters and launches a simulation. After each run, NextSimulation reports the accumulated
 * objective value and starts the next run. Once the optimiser returns null, one last run uses the
 * best point found, and NextSimulation then returns false.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.GUI.Basic.InputFields;
using Sumo.GUI.Charts.ObjFuns;
using Sumo.GUI.Panels.Simulation;
using Sumo.Support.EventArguments;

namespace Sumo.Logic.Optimization
{
    class SimulationOptimizer : ISimulationControl
    {
        public SimulationOptimizer()
        {
            // Settings override the tolerance and iteration limit, with the same defaults
            // NelderMead uses itself.
            _nm.RelXTol = GSE.Settings.INI.GetDouble("NelderMead_RelXTol", 0.0001);
            _nm.MaxIter = GSE.Settings.INI.GetInteger("NelderMead_MaxIter", 200);
        }

        public bool Init(Scenario s, ObjFunTab oft)
        {
            if (_initialized)
            {
                Clean();
            }
            _final = false;
            _objfun = oft;
            _firstRun = true;
            _setters.Clear();
            var init = new List<double>();
            var bounds = new List<Bounds>();
            foreach (var c in s.Layout.Controls)
            {
                if (c is VariableSetter)
                {
                    var vs = c as VariableSetter;
                    if (vs.Selected)
                    {
                        _setters.Add(vs);
                        init.Add(vs.Value);
                        bounds.Add(new Bounds(vs.MinValue, vs.MaxValue));
                    }
                }
            }
            // With no selected setter, the optimiser is left untouched and false tells the caller
            // nothing can run.
            if (_setters.Count == 0)
            {
                return false;
            }
            _initialized = true;
            _nm.Init(init, bounds);
            return true;
        }

        private bool _initialized = false;


        private bool _final = false;
        public void Start()
        {
            _objfun.ResetObjectiveFunction();
            GSE.Simulate.Invoke(new MethodInvoker(
                () =>
                {
                    GSE.Engine.SendCommand("restore startbutton");

                    // Each call consumes one optimiser step, so the value of this run must be
                    // reported through NextSimulation before Start runs again.
                    var parameters = _nm.NextRun();
                    if (parameters == null) //finished
                    {
                        _final = true;
                        parameters = _nm.GetBestGuess();
                    }
                    GSE.Engine.CurrentMeta.ChangeToOld();
                    GSE.Simulate.Runs.Clear();
                    // The second argument is 0 for the first and the final run, and 1 for all
                    // others.
                    GSE.Engine.CurrentMeta = new Sumo.Engine.SimRunMeta(new List<string>(), (_final || _firstRun) ? 0 : 1, null, 0, 0);
                    GSE.Engine.CurrentMeta.StatusText = $" #{_nm.IterationCount}";
                    _firstRun = false;

                    // Parameter i goes to setter i because Init collected the bounds in the same
                    // order.
                    for (var i = 0; i < _setters.Count; i++)
                    {
                        GSE.Logger.LogDebug("OPTIMIZER", $"Set parameter {_setters[i].GetString()}: {parameters[i]}");

                        _setters[i].Value = parameters[i];
                        _setters[i].UpdateFields();
                    }
                    GSE.Simulate.StartSelectedSimulation();
                }
            ));
        }

        public bool NextSimulation()
        {
            if (_final) return false;
            var result = _objfun.GetAccumulatedValue();
            GSE.Logger.LogDebug("OPTIMIZER", $"Objective function value: {result}");
            _nm.SetObjFunValue(result);
            Start();
            return true;
        }

        public void Clean()
        {
            _initialized = false;
        }

        public void DatacommEnd(CallbackEndedEventArgs e)
        {
            // In dynamic mode, data points after time zero accumulate over a run; otherwise each
            // callback resets the objective so only the latest point counts.
            if (e.Time != 0 && GSE.Engine.RunningMode == "dynamic")
            {
                _objfun.AddCurrentDatapoint();
            }
            else
            {
                _objfun.ResetObjectiveFunction();
                _objfun.AddCurrentDatapoint();
            }
        }

        private NelderMead _nm = new NelderMead();
        private bool _firstRun = true;
        private List<VariableSetter> _setters = new List<VariableSetter>();
        private ObjFunTab _objfun;
    }
}
