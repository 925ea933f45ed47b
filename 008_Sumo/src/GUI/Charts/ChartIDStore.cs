using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.GUI.Charts
{
    /// <summary>
    /// Used to store the ID of charts, so that markers can be connected to charts
    /// between sessions. Can be used to rapidly get hold of chart objects by their
    /// identifying number
    /// </summary>
    class ChartIDStore
    {
        int _nextId = 0;
        Dictionary<int, OutputTab> _charts = new Dictionary<int, OutputTab>();
        /// <summary>
        /// This set holds ids of charts which were found to be errorous,
        /// e.g. ids claimed by more than one chart
        /// </summary>
        HashSet<int> _errorousIds = new HashSet<int>();

        /// <summary>
        /// Claims the next free identifier
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public int ClaimNewIdentifier(OutputTab tab)
        {
            // _nextId never decreases. Freed ids below it are not reissued, and ids marked
            // erroneous are never reissued.
            while (_charts.ContainsKey(_nextId) || _errorousIds.Contains(_nextId))
            {
                _nextId++;
            }

            _charts[_nextId] = tab;
            return _nextId;
        }


        /// <summary>
        /// Switches the tab from its current ID to the given one
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="identifier"></param>
        public bool SwitchIdentifier(OutputTab tab, int identifier)
        {
            OutputTab other;

            // If another tab holds the id, that id is marked erroneous and this tab keeps its
            // current id.
            if (_charts.TryGetValue(identifier, out other))
            {
                //check if equals- if so, everything´s fine
                if (other == tab)
                    return true;

                _errorousIds.Add(identifier);
                GSE.Logger.LogError("PROJECT", $"Errorous chart id: {identifier}");
                return false;
            }

            // Removes the entry keyed by tab.UniqueIdentifier, so that must still be the tab's old
            // id when this is called.
            _charts.Remove(tab.UniqueIdentifier);
            _charts[identifier] = tab;

            return true;
        }

        public OutputTab GetOutputTab(int identifier)
        {
            // Erroneous ids resolve to null even though a tab is still stored under them.
            if (_errorousIds.Contains(identifier))
                return null;

            OutputTab tab;
            if (_charts.TryGetValue(identifier, out tab))
                return tab;
            return null;
        }
    }
}
