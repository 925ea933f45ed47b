/*
 * Carries one Pipe that is fixed when the instance is built.
 */
using System;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class PipeEventArgs : EventArgs
    {
        public Pipe Pipe { get; private set; }

        public PipeEventArgs(Pipe p)
        {
            Pipe = p;
        }
    }
}
