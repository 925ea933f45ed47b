/*
 * Carries one float value that is fixed when the instance is built.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class FloatEventArgs : EventArgs
    {
        public FloatEventArgs(float v)
        {
            Value = v;
        }

        public float Value { get; private set; }
    }
}
