/*
 * Carries an identifying object, a broadcast type and a message string, all fixed when the
 * instance is built.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class TextBroadcasterArgs : EventArgs
    {
        public TextBroadcasterArgs(object id, BroadCastType t, string m)
        {
            Message = m;
            IDobject = id;
            BroadCastType = t;
        }

        public object IDobject { get; private set; }

        public BroadCastType BroadCastType { get; private set; }

        public string Message { get; private set; }
    }
}
