/*
 * Carries one integer value, set only in the constructor.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class IntEventArgs : EventArgs
    {
        public IntEventArgs(int v)
        {
            Value = v;
        }

        public int Value { get; private set; }
    }
}
