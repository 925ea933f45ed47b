/*
 * Event data carrying a parameter of type P and an open-or-closed flag; handlers may change Open,
 * but Parameter is fixed at construction.
 */
using System;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    internal class EventArgsExpansionClicked<P> : EventArgs
    {
        public EventArgsExpansionClicked(P parameter, bool open) : base()
        {
            Open = open;
            Parameter = parameter;
        }

        public bool Open { get; set; }

        public P Parameter { get; private set; }
    }
}
