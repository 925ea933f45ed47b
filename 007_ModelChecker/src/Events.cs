/*
 * Event argument types that carry a message, a message with an integer progress value, or a pair
 * of messages. The progress type inherits its message from the string type.
 */
using System;

namespace ModelChecker
{
    class StringEventArgs : EventArgs 
    {
        public string Message { get; set; }
        public StringEventArgs(string message)
        {
            Message = message;        
        }
    }

    class ProgressEventArgs : StringEventArgs
    {
        public int Progress { get; set; }

        public ProgressEventArgs(string message, int progress) : base(message)
        {
            Progress = progress;
        }
    }

    class DoubleStringEventArgs
    {
        public string Msg1 { get; set; }
        public string Msg2 { get; set; }

        public DoubleStringEventArgs(string msg1, string msg2)
        {
            Msg1 = msg1;
            Msg2 = msg2;
        }
    }
}
