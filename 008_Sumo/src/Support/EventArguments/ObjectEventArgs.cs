/*
 * Carries one object of any type, fixed when the instance is built.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(Object o)
        {
            Object = o;
        }

        public Object Object { get; private set; }
    }
}
