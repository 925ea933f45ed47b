/*
 * Event data carrying only a parameter of type P, set once at construction.
 */
using System;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    internal class EventArgsTableParameterArgs<P> : EventArgs
    {
        public EventArgsTableParameterArgs(P parameter)
        {
            Parameter = parameter;
        }

        public P Parameter { get; private set; }
    }
}
