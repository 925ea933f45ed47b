/*
 * Contract with a bool-returning NextSimulation and an end callback for datacomm.
 */
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Panels.Simulation
{
    interface ISimulationControl
    {
        bool NextSimulation();

        void DatacommEnd(CallbackEndedEventArgs e);
    }
}
