using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Tracks ownership conflicts in control systems.
    /// Keeps a dictionary of symbol names and the owners that are claiming
    /// to own it.  Also keeps track of the number of errors based on the presence of 2
    /// or more owners for the same symbol with one or more of those
    /// owners reporting itself as unique.
    /// </summary>
    class ControlData
    {
        private int _errors;
        public bool Conflicted { get { return _errors > 0; } }

        private Dictionary<string, List<IEqMarkOwner>> _data = new Dictionary<string, List<IEqMarkOwner>>();
        public Dictionary<string, List<IEqMarkOwner>> Data { get { return _data; } }

        /// <summary>
        /// Symbols are compared after the same translation used in Add.
        /// </summary>
        public ControlOwnership Owned(string symbol)
        {
            string name = HumanToAsciiConversion.Translate(symbol, "_");
            bool actives = false;
            if (_data.ContainsKey(name))
            {
                foreach (IEqMarkOwner ownerOfEqMark in _data[name])
                {
                    // Any unique owner wins at once, whatever the active flags of the others.
                    if (ownerOfEqMark.IsUnique())
                    {
                        return ControlOwnership.Unique;
                    }

                    actives |= ownerOfEqMark.GetActive();
                }

                if (!actives)
                {
                    return ControlOwnership.Owned;
                }

                return ControlOwnership.Active;
            }

            return ControlOwnership.NotOwned;
        }

        /// <summary>
        /// Lists each symbol that has more than one owner, together with the names of its owners.
        /// </summary>
        /// <returns></returns>
        public string GetErrorText()
        {
            StringBuilder errorText = new StringBuilder();
            bool firstPass = true;
            foreach (KeyValuePair<string, List<IEqMarkOwner>> entry in _data)
            {
                if (entry.Value.Count > 1) //selects those symbols with a conflict
                {
                    if (!firstPass)
                    {
                        errorText.Append(" | ");
                    }

                    errorText.Append(entry.Key);
                    errorText.Append(" - ");

                    bool firstOwner = true;

                    foreach (IEqMarkOwner ownerWithConflict in entry.Value)
                    {
                        if (!firstOwner)
                        {
                            errorText.Append(", ");
                        }
                        errorText.Append(ownerWithConflict.GetBlameName());
                        firstOwner = false;
                    }
                    firstPass = false;
                }
            }

            string errors = errorText.ToString();
            return errors;
        }

        public List<IEqMarkOwner> Get(string symbol)
        {
            string name = HumanToAsciiConversion.Translate(symbol, "_");
            if (_data.ContainsKey(name))
            {
                return _data[name];
            }
            else
            {
                return new List<IEqMarkOwner>(); // So that the _data dictionary does not grow to have entries that have no owners.
            }
        }

        /// <summary>
        /// Counts a conflict when a unique owner joins an existing symbol, or the second owner
        /// joins a sole unique one; several plain owners never count.
        /// </summary>
        public void Add(string symbol, IEqMarkOwner owner)
        {
            string name = HumanToAsciiConversion.Translate(symbol, "_");
            if (_data.ContainsKey(name))
            {
                if (owner.IsUnique() || (_data[name].Count == 1 && _data[name][0].IsUnique()))
                {
                    _errors += 1;
                }
            }
            else
            {
                _data[name] = new List<IEqMarkOwner>();
            }

            _data[name].Add(owner);
        }

        /// <summary>
        /// What Add counts for these owners when added in this order.
        /// </summary>
        private static int CountErrors(List<IEqMarkOwner> owners)
        {
            int errors = 0;
            for (int i = 1; i < owners.Count; i++)
            {
                if (owners[i].IsUnique() || (i == 1 && owners[0].IsUnique()))
                {
                    errors += 1;
                }
            }
            return errors;
        }

        /// <summary>
        /// Returns false when the symbol or owner is not present; otherwise reduces the error count
        /// by the conflicts the removal ends.
        /// </summary>
        public bool Remove(string symbol, IEqMarkOwner owner)
        {
            string name = HumanToAsciiConversion.Translate(symbol, "_");
            if (!_data.ContainsKey(name))
            {
                return false;
            }

            if (!_data[name].Contains(owner))
            {
                return false;
            }

            // The count goes back by what Add counted for this symbol, less what the remaining
            // owners would count in the same order.
            int errors = CountErrors(_data[name]);
            _data[name].Remove(owner);
            _errors -= errors - CountErrors(_data[name]);
            if (_data[name].Count <= 0)
            {
                _data.Remove(name);
            }

            return true;
        }

        public List<string> RemoveOwner(IEqMarkOwner owner)
        {
            List<string> removed = new List<string>();
            // Copies the keys because Remove can delete entries from _data during the loop.
            foreach (string key in _data.Keys.ToList())
            {
                if (Remove(key, owner))
                {
                    removed.Add(key);
                }
            }

            return removed;
        }

        /// <summary>
        /// Active if any owner of any symbol is unique or active; otherwise Owned if any owner
        /// exists, NotOwned when empty.
        /// </summary>
        public ControlOwnership IsControlled()
        {
            ControlOwnership ownership = ControlOwnership.NotOwned;
            foreach (KeyValuePair<string, List<IEqMarkOwner>> entry in _data)
            {
                foreach (IEqMarkOwner owner in entry.Value)
                {
                    if (owner.IsUnique() || owner.GetActive())
                    {
                        ownership = ControlOwnership.Active;
                    }
                    else if (ownership == ControlOwnership.NotOwned)
                    {
                        ownership = ControlOwnership.Owned;
                    }
                }
            }
            return ownership;
        }
    }
}
