/*
 * Runs a steady simulation and then a dynamic one. The first call starts the steady run. The
 * second starts the dynamic run only if the steady run had no errors, marking the current metadata
 * unfinished and set to KeepLine. Any other call returns false.
 */
using Sumo.Engine;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Panels.Simulation
{
    class SteadyPlusDynamicSimulation : ISimulationControl
    {
        /// <summary>
        /// Never reset, so an instance runs the sequence only once.
        /// </summary>
        int _simcount = 0; 
        public bool NextSimulation()
        {
            if (_simcount == 0)
                GSE.Simulate.StartSteadySimulation();
            else if(_simcount == 1 && !GSE.Engine.ErrorousRun)
            {
                GSE.Engine.CurrentMeta.Finished = false;
                GSE.Engine.CurrentMeta.KeepPreviousDataCount = SimRunMeta.KeepLine;
                GSE.Simulate.StartDynamicSimulation();
            }
            else
                return false;
            _simcount++;
            return true;
        }

        public void DatacommEnd(CallbackEndedEventArgs e)
        { }
    }
}
