/*
 * Adds an integer progress value to the message inherited from StringEventArgs.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class ProgressEventArgs : StringEventArgs
    {
        public ProgressEventArgs(string message, int progress) : base(message)
        {
            Progress = progress;
        }

        public int Progress { get; set; }
    }
}
