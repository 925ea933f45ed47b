/*
 * Keeps a lock-guarded map from variable name to the listeners for that variable, and attaches or
 * detaches all of them in one pass to RunTimeVariablesPool.Instance. AddListener and
 * RemoveListener only edit the map, so a listener added after RegisterListeners is not attached
 * until RegisterListeners runs again. Every member body runs inside _lock.Protect, so no call
 * through this class changes the map while another one walks it.
 */
using Sumo.Engine.Interfaces;
using AlriBex.Support;
using System.Collections.Generic;

namespace Sumo.Engine
{
    class ListenersPool : IVariablesListenersCollection, IVariablesListenersContainer
    {
        /// <summary>
        /// One name can hold several listeners; its list is created by the first AddListener for
        /// that name.
        /// </summary>
        Dictionary<string, List<IVariablesListener>> _listeners = new Dictionary<string, List<IVariablesListener>>();

        public Lock _lock = new Lock();

        public bool IsRegistered { get; private set; }
        public void AddListener(string name, IVariablesListener listener)
        {
            _lock.Protect( () =>
            {
                if (!_listeners.ContainsKey( name ))
                {
                    _listeners[ name ] = new List<IVariablesListener>();
                }
                _listeners[ name ].Add( listener );
            } );
        }

        /// <summary>
        /// Drops every listener under the name at once, and only from the map; a listener already
        /// attached in the runtime pool stays attached there.
        /// </summary>
        public void RemoveListener( string name)
        {
            _lock.Protect( () =>
            {
                if ( _listeners.ContainsKey(name) )
                {
                    _listeners.Remove( name );
                }
            } );
        }

        public void Clear()
        {
            _lock.Protect( () =>
            {
                // Detaching comes first because once the map is cleared nothing records what was
                // attached in the pool.
                UnregisterListeners();
                _listeners.Clear();
            } );
        }

        public void RegisterListeners( bool simStart )
        {
            _lock.Protect( () =>
            {
                foreach (var nk in _listeners)
                {
                    foreach (var obj in nk.Value)
                    {
                        RunTimeVariablesPool.Instance.ListenToVariable( nk.Key, obj );
                    }
                }
                IsRegistered = true;
            } );
        }

        public void UnregisterListeners()
        {
            _lock.Protect( () =>
            {
                IsRegistered = false;
                foreach (var nk in _listeners)
                {
                    foreach (var obj in nk.Value)
                    {
                        RunTimeVariablesPool.Instance.UnlistenToVariable( nk.Key, obj );
                    }
                }
            } );
        }
        
    }
}
