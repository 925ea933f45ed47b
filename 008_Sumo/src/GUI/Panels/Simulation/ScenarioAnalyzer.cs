/*
 * Runs every selected scenario one after another. Init collects scenarios marked for analysis from
 * GSE.Simulate.Scenarios, skipping the "+" tab, and resets the run index. The caller then calls
 * NextSimulation repeatedly; each call advances the index and starts that scenario on the UI
 * thread, until it returns false.
 */
using Sumo.Support.EventArguments;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.Simulation
{
    class ScenarioAnalyzer : ISimulationControl
    {
        List<Scenario> _scenarios = new List<Scenario>();
        /// <summary>
        /// -1 before any run, so the first NextSimulation moves to index 0.
        /// </summary>
        int _currentRun = -1;
        public bool Init(Scenario s)
        {
            _scenarios.Clear();
            _currentRun = -1;
            foreach (var p in GSE.Simulate.Scenarios)
            {
                if (p.Value.SelectedForAnalysis&&p.Key.Text!="+")
                    _scenarios.Add(p.Value);
            }

            // false when no scenario is selected, so there is nothing to run.
            return _scenarios.Count > 0;
        }

        private int FindScenarioIndex(Scenario s)
        {
            // Each tab's control is mapped back through Scenarios to find the scenario's tab
            // index; -1 means it was not found.
            for(int i = 0; i < GSE.Simulate.tc_scenarios.TabPages.Count; i++)
            {
                if (GSE.Simulate.Scenarios[GSE.Simulate.tc_scenarios.TabPages[i].ITCPage_Control] == s)
                    return i;

            }
            return -1;
        }
        private void Start()
        { 
            // Invoke runs the block on the Simulate panel's thread because it touches controls; a
            // rethrown exception reaches the caller of Invoke.
            GSE.Simulate.Invoke(new MethodInvoker(() => {
                try
                { 
                    var scenariotext = new List<string>();
                    scenariotext.Add(_scenarios[_currentRun].Layout.Text);


                    GSE.Engine.CurrentMeta = new Engine.SimRunMeta(scenariotext, 
                        _currentRun == 0 ? 0 : int.MaxValue); //Keep the previously stored data in the diagrams unless it's the first run
                    // For example, the second of three runs shows " 2 / 3".
                    GSE.Engine.CurrentMeta.StatusText = $" {_currentRun + 1} / {_scenarios.Count}";


                    GSE.Engine.SendCommand("restore startbutton");

                    // Selecting the tab first makes this scenario the selected one for
                    // StartSelectedSimulation.
                    GSE.Simulate.tc_scenarios.SelectTab(FindScenarioIndex(_scenarios[_currentRun]), false);
                    GSE.Simulate.StartSelectedSimulation(); 
                } 
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    throw;
                }

            }));
        }
        public  bool NextSimulation()
        {
            // With 3 scenarios, calls run indexes 0, 1 and 2; the fourth call returns false.
            if (_currentRun >= _scenarios.Count-1) 
            return false;

            _currentRun++;
            Start();
             
            return true;
        }

        public void DatacommEnd(CallbackEndedEventArgs e)
        {
             
        }
    }
}
