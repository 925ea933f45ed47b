/*
 * Provides events with two handler lifetimes: permanent handlers survive a project reset and
 * project handlers do not. When an Event<T> is constructed, it adds a weak reference to itself to
 * one of two static lists, so ClearProject can reach every live event without keeping it alive.
 * ClearProject removes project handlers from permanent events and all handlers from project
 * events. Free detaches a single event by clearing it and dropping it from both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriBex.Support
{
    /// <summary>
    /// A fast and brief way to handle simple events with clear and unregister functionality.
    /// </summary>
    public static class EventHandling
    {
        /// <summary>
        /// Weak references to events created as permanent. Entries whose target has been collected
        /// are pruned by ClearProject and DestroyEvent.
        /// </summary>
        private static List<WeakReference<AEvent>> _permanent = new List<WeakReference<AEvent>>();
        private static List<WeakReference<AEvent>> _project = new List<WeakReference<AEvent>>();

        public abstract class AEvent
        {
            protected AEvent(bool permanent)
            {
                EventHandling.RegisterEvent(this, permanent);
            }

            public abstract void Clear(bool projectOnly);

            protected void Destroy()
            {
                EventHandling.DestroyEvent(this);
            }
        }

        private static void RegisterEvent(AEvent e, bool permanent)
        {
            // trackResurrection is false, so the reference stops resolving as soon as the event is
            // collected.
            WeakReference<AEvent> reference = new WeakReference<AEvent>(e, false);
            if (permanent)
                _permanent.Add(reference);
            else
                _project.Add(reference);
        }

        /// <summary>
        /// Builds a fresh list instead of editing in place. It drops the entry for e and every
        /// entry whose target is already gone.
        /// </summary>
        internal static List<WeakReference<T>> RemoveFromList<T>(List<WeakReference<T>> events, T e) where T : class
        {
            List<WeakReference<T>> newlist = new List<WeakReference<T>>();
            foreach (var wref in events)
            {
                T e2;
                if (wref.TryGetTarget(out e2))
                {
                    if (object.ReferenceEquals(e2, e))
                        continue;
                    newlist.Add(wref);
                }
            }

            return newlist;
        }

        private static void DestroyEvent(AEvent e)
        {
            _permanent = RemoveFromList(_permanent, e);
            _project = RemoveFromList(_project, e);
        }

        public static void ClearProject()
        {
            // Rebuilt from live references only, so collected permanent events fall out of the
            // list here.
            List<WeakReference<AEvent>> test = new List<WeakReference<AEvent>>();
            foreach (var wref in _permanent)
            {
                AEvent e;
                if (wref.TryGetTarget(out e))
                {
                    test.Add(wref);
                    e.Clear(true);
                }
            }
            _permanent = test;

            foreach (var wref in _project)
            {
                AEvent e;
                if (wref.TryGetTarget(out e))
                    e.Clear(false);
            }
            // Project events are forgotten after being cleared. They stay usable, but a later
            // ClearProject no longer reaches them.
            _project.Clear();
        }
    }

    public class Event<T> : EventHandling.AEvent
    {
        private List<EventHandler<T>> _permanent = new List<EventHandler<T>>();
        private List<EventHandler<T>> _project = new List<EventHandler<T>>();

        public Event(bool permanent) : base(permanent)
        {

        }

        public override void Clear(bool projectonly)
        {
            _project.Clear();
            if (!projectonly)
                _permanent.Clear();
        }

        public void Invoke(object sender, T e)
        {
            // The snapshots let a handler register or unregister during Invoke without disturbing
            // the loops. Permanent handlers always run before project handlers, each group in
            // registration order.
            var permclone = _permanent.ToList();
            var projclone = _project.ToList();

            foreach (var item in permclone)
                item.Invoke(sender, e);

            foreach (var item in projclone)
                item.Invoke(sender, e);
        }

        public void RegisterPermanent(EventHandler<T> handler)
        {
            // Delegate equality makes registering the same method on the same target a second time
            // a no-op.
            if (_permanent.Contains(handler))
                return;

            _permanent.Add(handler);
        }

        public void RegisterProject(EventHandler<T> handler)
        {
            if (_project.Contains(handler))
                return;

            _project.Add(handler);
        }

        public void Unregister(EventHandler<T> handler)
        {
            _permanent.Remove(handler);
            _project.Remove(handler);
        }

        public void Free()
        {
            _permanent.Clear();
            _project.Clear();
            // Removes this event from the static lists, so ClearProject no longer touches it.
            Destroy();
        }
    }

    public class Event : Event<EventArgs>
    {
        public Event(bool permanent) : base(permanent)
        {

        }
    }
}
