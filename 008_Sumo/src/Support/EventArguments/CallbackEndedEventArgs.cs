/*
 * Carries the current time and the stop time as doubles when a callback ends.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class CallbackEndedEventArgs : EventArgs
    {
        public CallbackEndedEventArgs(double time, double stopTime)
        {
            Time = time;
            StopTime = stopTime;
        }

        public double Time { get; private set; }
        public double StopTime { get; private set; }
    }
}
