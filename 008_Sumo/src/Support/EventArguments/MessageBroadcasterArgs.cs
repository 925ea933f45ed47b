/*
 * Carries one SumoMessage that is fixed when the instance is built.
 */
using System;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.EventArguments
{
    class MessageBroadcasterArgs : EventArgs
    {
        public MessageBroadcasterArgs(SumoMessage msg)
        {
            Message = msg;
        }

        public SumoMessage Message { get; private set; }
    }
}
