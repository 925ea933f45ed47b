/*
 * Event data carrying a parameter of type P together with an IFormatter for it, both set once in
 * the constructor and read-only afterwards.
 */
using System;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    internal class EventArgsFormatChanged<P> : EventArgs
    {
        public EventArgsFormatChanged(P parameter, IFormatter format) : base()
        {
            Parameter = parameter;
            Format = format;
        }

        public P Parameter { get; private set; }

        public IFormatter Format { get; private set; }
    }
}
