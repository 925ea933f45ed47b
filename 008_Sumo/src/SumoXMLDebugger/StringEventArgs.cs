/*
 * Event data carrying a single status message string.
 */
using System;

namespace SumoXMLDebugger
{
    class StringEventArgs : EventArgs
    {
        public string Message { get; set; }
        public StringEventArgs(string msg)
        {
            Message = msg;
        }
    }
}
