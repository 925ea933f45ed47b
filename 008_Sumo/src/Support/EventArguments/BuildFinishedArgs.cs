/*
 * Carries the model file path and the WorkingTable of a finished build, both set once in the
 * constructor.
 */
using System;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class BuildFinishedArgs : EventArgs
    {
        public BuildFinishedArgs(string modelFilePath, WorkingTable plant)
        {
            ModelFilePath = modelFilePath;
            Plant = plant;
        }

        public string ModelFilePath { get; private set; }
        public WorkingTable Plant { get; private set; }
    }
}
