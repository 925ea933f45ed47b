/*
 * Carries a message string that receivers can also change.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class StringEventArgs : EventArgs
    {
        public StringEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set;  }
    }
}
