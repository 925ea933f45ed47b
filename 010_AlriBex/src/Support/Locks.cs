/*
 * Two lock helpers: LockedType runs callbacks on a wrapped value one at a time under a private
 * monitor, recording the holding thread and stack trace. WeakLock never blocks and only counts
 * undisposed LockEntry handles.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;

namespace AlriBex.Support
{
	public class LockedType<BT>
	{
		object _lock = new object();
		BT _data;
		public LockedType(BT data)
		{
			_data = data;
		}
		public Thread LockingThread { get; private set; }
		public string LockedFrom { get; private set; } = "";
		public void Protect(Action<BT> a)
		{
			lock(_lock)
			{
				// Set only while the monitor is held, so it names the current holder.
				LockedFrom = Environment.StackTrace;
				LockingThread = Thread.CurrentThread;
				a(_data);
				LockedFrom = "";
				LockingThread = null;
			}
		}
		public T Protect<T>(Func<BT, T> a)
		{
			lock(_lock)
			{
				LockedFrom = Environment.StackTrace;
				LockingThread = Thread.CurrentThread;
				var ret = a(_data);
				LockedFrom = "";
				LockingThread = null;
				return ret;
			}
		}
	}
	public class WeakLock
	{
		public class LockEntry : IDisposable
		{
			WeakLock _lock;
			internal LockEntry(WeakLock l)
			{
				_lock = l;
				// Each Dispose undoes one increment, so nested entries stack.
				_lock._lockCount++;
			}
			public void Dispose()
			{
				_lock._lockCount--;
			}
		}
		int _lockCount;
		public LockEntry Lock()
		{
			return new LockEntry(this);
		}
		public bool IsLocked { get { return _lockCount > 0; } }
	}
}
