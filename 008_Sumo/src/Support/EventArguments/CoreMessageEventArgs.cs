/*
 * Carries a code and a message; ToString joins them with a single space.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class CoreMessageEventArgs : EventArgs
    {
        public string Code { get; private set; }
        public string Message { get; private set; }

        public CoreMessageEventArgs(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            return Code + " " + Message;
        }

    }
}
