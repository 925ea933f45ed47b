/*
 * Serialises callers on a private monitor, like a lock statement. While an action runs, it records
 * the stack trace and thread that entered, so a blocked thread can see who holds the lock.
 */
using System;
using System.Threading;

namespace AlriBex.Support
{
    /// <summary>
    /// Protects code the same as "lock", but keeps track of what lock point
    /// locks the current thread.
    /// </summary>
    class Lock
    {
        public string LockedFrom { get; private set; } = "";
        public Thread LockingThread { get; private set; }

        private object _lock = new Object();

        public void Protect(Action a)
        {
            lock (_lock)
            {
                // A stack trace string is built on every entry, so each protected call pays that
                // cost.
                LockedFrom = Environment.StackTrace;
                LockingThread = Thread.CurrentThread;
                a();
                LockedFrom = "";
                LockingThread = null;
            }
        }

        public T Protect<T>(Func<T> a)
        {
            lock (_lock)
            {
                LockedFrom = Environment.StackTrace;
                LockingThread = Thread.CurrentThread;
                var ret = a();
                LockedFrom = "";
                LockingThread = null;
                return ret;
            }
        }
    }
}
