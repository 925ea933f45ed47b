/*
 * Event data pairing a parameter of type P with the column descriptor involved; both are set once
 * in the constructor.
 */
using System;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    internal class EventArgsTableGeneralArgs<P> : EventArgs
    {
        public EventArgsTableGeneralArgs(P parameter, IColumnDescriptor<P> column)
        {
            Parameter = parameter;
            Column = column;
        }

        public P Parameter { get; private set; }

        public IColumnDescriptor<P> Column { get; private set; }

    }
}
