/*
 * Keeps one shared registry of which UI listeners watch which engine variables, and pushes current
 * values to them after each data step. A model-load event supplies the core variable table that
 * ListenToVariable checks names against, and unload clears it. NotifyVariables pushes values, then
 * starts a short background thread that holds a delay flag for RefreshTime milliseconds. While
 * that flag is set, only listeners asking for every value receive data and none is told to draw.
 * SimulationFinished closes a run with either a final push or a final draw call. The listener map
 * is only touched inside its lock, and the delay flags under a second lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Engine;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;
using Sumo.Engine.Interfaces;
using AlriBex.Support;

namespace Sumo.Engine
{
    class RunTimeVariablesPool
    {
        /// <summary>
        /// Milliseconds the delay thread sleeps before pushes may draw again; it is read each time
        /// a new thread starts.
        /// </summary>
        public static int RefreshTime = 200;

        /// <summary>
        /// Set by NotifyVariables and SimulationFinished; NotifyVariable reads values through it,
        /// so one of those calls must come first.
        /// </summary>
        ProtoEngine _engine;

        /// <summary>
        /// A failed load returns early and keeps whatever variable table was loaded before.
        /// </summary>
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "CoreVariablesLoaded");
            if (!e.Success)
                return;
            coreVariables = e.Core.Variables;
        }

        /// <summary>
        /// After unload, ListenToVariable logs an error and registers nothing until the next
        /// successful load.
        /// </summary>
        public void OnModelUnloaded(object sender, EventArgs e)
        {
            coreVariables = null;
        }

        /// <summary>
        /// True when the latest NotifyVariables ran while the delay was active, so listeners missed
        /// its draw; _lastDataTime holds that push's time, with -1 meaning none since Reset.
        /// </summary>
        bool _lastdatacomdelayed = false;
        double _lastDataTime = -1;
        /// <summary>
        /// Ends a run. If the last push was throttled or the finish time lies beyond it, every
        /// variable is pushed again undelayed with final set; otherwise listeners already hold the
        /// latest values and are only told they may draw. Example: a last push at t=10 while
        /// delaying, with finish at 10, gives a full push; a last push at 10 undelayed, with finish
        /// at 10, gives only DrawAllowedNow(true).
        /// </summary>
        public void SimulationFinished(ProtoEngine engine, double time)
        {
            _engine = engine;
            if(_lastdatacomdelayed || time > _lastDataTime)
            {
                _delaying = false;
                _lastdatacomdelayed = false;
                _listeners.Protect(ld => {
                    foreach (var g in ld)
                    {
                        NotifyVariable(g.Key, time, false, true);
                    }
                });
            }
            else
            {
                _listeners.Protect(ld => {
                    foreach (var g in ld)
                    {
                        foreach(var ii in g.Value.Listeners)
                        {
                            ii.DrawAllowedNow(true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Registers a listener for a name, optionally suffixed with an array index. Names not in
        /// the loaded table are ignored, and so are indexed names whose variable is not a real
        /// array. A listener is added once per name.
        /// </summary>
        public void ListenToVariable(string sumoName, IVariablesListener listener)
        {
            if (coreVariables == null)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Call to ListenToVariable when core variables are not loaded\n" + Environment.StackTrace);
                return;
            }
            String trimmedName;
            int arrayindex = -1;
            // Example: "Conc(3)" gives trimmedName "Conc" and arrayindex 3, while a suffix that is
            // not a number makes Convert.ToInt32 throw. Without a bracket the index stays -1.
            int po = sumoName.IndexOf('(');
            if (po >= 0)
            {
                trimmedName = sumoName.Substring(0, po);
                arrayindex = Convert.ToInt32(sumoName.Substring(po + 1).Replace(")", ""));
            } else
            {
                trimmedName = sumoName;
            }
            if (coreVariables.ContainsKey(trimmedName))
            {
                if (po >= 0)
                {
                    if (coreVariables[trimmedName].Type == CType_e.REALARRAY)
                    {
                        _listeners.Protect(ld => {
                            // The key is a struct, so default value equality over name, host and
                            // index finds the entry made by an earlier call with the same name.
                            ListenedVariable lv = new ListenedVariable(sumoName, coreVariables[trimmedName], arrayindex);
                            if (!ld.ContainsKey(lv))
                                ld.Add(lv, new ListenerData(sumoName));
                            if (!ld[lv].Listeners.Contains(listener))
                            {
                                ld[lv].Listeners.Add(listener);
                                // Counts listeners that wanted every value when they registered; a
                                // count above zero keeps the variable pushed during the delay.
                                if (listener.GetAlways())
                                    ld[lv].AlwaysCounter++;
                            }
                        });
                    }
                } else
                {
                    _listeners.Protect(ld => {
                        ListenedVariable lv = new ListenedVariable(sumoName, coreVariables[trimmedName], arrayindex);
                        if (!ld.ContainsKey(lv))
                            ld.Add(lv, new ListenerData(sumoName));
                        if (!ld[lv].Listeners.Contains(listener))
                        {
                            ld[lv].Listeners.Add(listener);
                            if (listener.GetAlways())
                                ld[lv].AlwaysCounter++;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Default struct returned by LookForVar when no key has the asked name.
        /// </summary>
        static public ListenedVariable _novar;
        ListenedVariable LookForVar(string sumoName)
        {
            ListenedVariable ret = _novar;
            _listeners.Protect(ld =>
            {
                foreach(ListenedVariable key in ld.Keys)
                {
                    if (key.AskString == sumoName)
                    {
                        ret = key;
                        break;
                    }
                }
            });
            return ret;
        }

        /// <summary>
        /// Unknown names are ignored. The entry is dropped with its last listener, so the variable
        /// stops being read on later pushes.
        /// </summary>
        public void UnlistenToVariable(string sumoName, IVariablesListener listener)
        {
            _listeners.Protect(ld =>
            {
                var lv = LookForVar(sumoName);
                if (lv.Equals(_novar))
                    return;

                if (ld[lv].Listeners.Contains(listener))
                {
                    if (listener.GetAlways())
                        ld[lv].AlwaysCounter--;
                    ld[lv].Listeners.Remove(listener);
                    if(ld[lv].Listeners.Count == 0)
                    {
                        ld.Remove(lv);
                    }
                }
            });
        }

        /// <summary>
        /// Copy of the keys taken under the lock, so callers can enumerate it freely.
        /// </summary>
        public List<ListenedVariable> ListenedVariables
        {
            get
            {
                return _listeners.Protect(ld => {
                    return ld.Keys.ToList<ListenedVariable>();
                });
            }
        }

        /// <summary>
        /// Forwards a loaded state value to the listeners of one variable; an unregistered variable
        /// does nothing.
        /// </summary>
        public void OnSystemStateLoad(ListenedVariable lv, double value)
        {
            _listeners.Protect(l =>
            {
                if (l.ContainsKey(lv))
                {
                    foreach (var listener in l[lv].Listeners)
                    {
                        if (listener != null)
                            listener.LoadSystemStateValue(lv, value);
                    }
                }
            });
        }


        public void NotifyVariables(ProtoEngine engine, double time, bool forceRefresh = false)
        {
            _lastDataTime = time;
            // While the delay is active and no refresh is forced, only variables with
            // always-listeners are pushed, and no draw is allowed. A forced refresh
            // therefore behaves like the undelayed case.
            bool delaying = _delaying && !forceRefresh;
            _engine = engine;
            _listeners.Protect(ld => {
                foreach (var g in ld)
                {
                    if(!delaying || g.Value.AlwaysCounter > 0)
                        NotifyVariable(g.Key, time, delaying, false);
                }
            });

            // Records whether this push was delayed, and if no delay is running starts one. The
            // flag is set at once and a thread clears it after RefreshTime, so the first push in
            // each window draws and later ones within it do not.
            _delayLock.Protect(() => {
                _lastdatacomdelayed = _delaying;
                if (!_delaying)
                {
                    _delaying = true;
                    _lastRefreshTime = time;
                    _thread = new System.Threading.Thread(timer_Tick);
                    _thread.Name = @"Chart Delay";
                    _thread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    _thread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    _thread.Start();
                }
            });
        }

        /// <summary>
        /// Reads the value once per variable, as a string or a number by host type, then hands it
        /// to each listener. Listeners wanting every value get it even while delaying, but draw
        /// permission, with the final flag, goes out only when not delaying. Unregistered variables
        /// are skipped.
        /// </summary>
        public void NotifyVariable(ListenedVariable lv, double time, bool delaying, bool final)
        {
            _listeners.Protect(l =>
            {
                if (l.ContainsKey(lv))
                {
                    string value1;
                    double value;
                    if (lv.Host.Type == CType_e.STRING)
                    {
                        value1 = _engine.GetCurrentStringValue(lv);
                        foreach(var listener in l[lv].Listeners)
                        {
                            if (listener != null)
                            {
                                if (listener.GetAlways() || !delaying)
                                    listener.SetVariable(lv, time, value1);
                                if(!delaying)
                                    listener.DrawAllowedNow(final);
                            }
                        }
                    }
                    else
                    {
                        value = _engine.GetCurrentValue(lv);
                        foreach (var listener in l[lv].Listeners)
                        {
                            if (listener != null)
                            {
                                if (listener.GetAlways() || !delaying)
                                    listener.SetVariable(lv, time, value);
                                if (!delaying)
                                    listener.DrawAllowedNow(final);
                            }
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Empties every listener, calling Empty outside the lock and over copied lists, so a
        /// listener that changes the pool during Empty does not alter the loop.
        /// </summary>
        public void Reset(bool dropData)
        {
            var fc = new List<ListenerData>();
            var times = new Dictionary<string, long>();
            System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
            _listeners.Protect(ld => {
                fc.AddRange(ld.Values);
            });
            foreach (var l in fc)
            {
                w.Restart();
                var ofc = new List<IVariablesListener>();
                ofc.AddRange(l.Listeners);
                foreach (var ff in ofc)
                {
                    if (ff != null)
                    {
                        w.Restart();
                        ff.Empty(dropData);
                        w.Stop();
                        times[l.Name + " - " + ff.ToString()] = w.ElapsedMilliseconds;
                    }

                }
            }
            // Stops a running delay and resets both times, so the next SimulationFinished treats
            // any time as new data.
            _delayLock.Protect(() =>
            {
                if (_delaying)
                {
                    _delaying = false;
                    _thread.Abort();
                }
            });
            _lastRefreshTime = -1;
            _lastDataTime = -1;
        }

        /// <summary>
        /// Drops all registrations without calling Empty on any listener.
        /// </summary>
        public void Clear()
        {
            _listeners.Protect(l =>
            {
                l.Clear();
            });
        }

        LockedType<Dictionary<ListenedVariable, ListenerData>> _listeners = new LockedType<Dictionary<ListenedVariable, ListenerData>>(new Dictionary<ListenedVariable, ListenerData>());
        double _lastRefreshTime = -1;
        System.Threading.Thread _thread;
        readonly AlriBex.Support.Lock _delayLock = new AlriBex.Support.Lock();
        bool _delaying = false;

        private RunTimeVariablesPool()
        { }

        /// <summary>
        /// Body of the delay thread; the next NotifyVariables after it finishes starts a new one.
        /// </summary>
        private void timer_Tick()
        {
            System.Threading.Thread.Sleep(RefreshTime);
            _delaying = false;
        }

        static RunTimeVariablesPool _instance = new RunTimeVariablesPool();
        public static RunTimeVariablesPool Instance {
            get
            {
                return _instance;
            }
        }

        Dictionary<string, Variable> coreVariables;
    }

    /// <summary>
    /// Registry key: AskString is the name as requested with any index suffix, Host is the core
    /// variable, and ArrayIndex is -1 for an unindexed name.
    /// </summary>
    struct ListenedVariable
    {
        public string AskString;
        public Variable Host;
        public int ArrayIndex;
        public ListenedVariable(string askstring, Variable host, int arrayindex)
        {
            AskString = askstring;
            Host = host;
            ArrayIndex = arrayindex;
        }
    }

    class ListenerData
    {
        public string Name
        {
            get;
            set;
        }
        public List<IVariablesListener> Listeners
            = new List<IVariablesListener>();
        public int AlwaysCounter = 0;
        public ListenerData(string name)
        {
            Name = name;
        }
    }
}
