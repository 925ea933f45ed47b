/*
 * Carries one boolean value that is fixed when the instance is built.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class BoolEventArgs : EventArgs
    {
        public BoolEventArgs(bool v)
        {
            Value = v;
        }

        public bool Value { get; private set; }
    }
}
