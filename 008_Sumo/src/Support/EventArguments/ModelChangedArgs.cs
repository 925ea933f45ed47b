/*
 * Carries a WorkingTable together with the model it had before a change and the model it has after
 * it.
 */
using System;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class ModelChangedArgs : EventArgs
    {
        public ModelChangedArgs(WorkingTable table, Model oldModel, Model newModel)
        {
            Table = table;
            OldModel = oldModel;
            NewModel = newModel;
        }

        public WorkingTable Table { get; private set; }
        public Model OldModel { get; private set; }
        public Model NewModel { get; private set; }
    }
}
