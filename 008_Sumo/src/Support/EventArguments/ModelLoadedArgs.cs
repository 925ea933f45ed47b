/*
 * Carries the SumoCore and whether loading the model succeeded.
 */
using System;
using Sumo.Engine;

namespace Sumo.Support.EventArguments
{
    class ModelLoadedArgs : EventArgs
    {
        public ModelLoadedArgs(SumoCore core, bool success)
        {
            Core = core;
            Success = success;
        }

        public SumoCore Core { get; private set; }
        public bool Success { get; private set; }
    }
}
