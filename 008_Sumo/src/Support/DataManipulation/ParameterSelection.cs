/*
 * Keeps the user's chosen parameters as entries, each optionally tied to a process unit and a
 * model, and re-raises every add, remove and clear on Entries as CollectionModified.
 * UpdateSelection re-resolves each entry against the current GSE.WorkingTable and swaps in the
 * matching Parameter object. When no match is found, the entry is disabled and keeps its old
 * parameter. The AvailableOnSimulateTab flag moves from the old object to the new one.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Plants;
using Sumo.Logic.Models;
using AlriBex.Support;

namespace Sumo.Support.DataManipulation {
    class ParameterSelection {
        public EventfulList<ParameterSelectionEntry> Entries { get; private set; } = new EventfulList<ParameterSelectionEntry>();
        public Event CollectionModified = new Event(true);

        public ParameterSelection() {
            // Registered in the constructor, so every ParameterSelection raises CollectionModified
            // from the start; the registrations are permanent for the list's lifetime.
            Entries.Event_Add.RegisterPermanent(EV_CollectionModified);
            Entries.Event_Remove.RegisterPermanent(EV_CollectionModified);
            Entries.Event_Clear.RegisterPermanent(EV_CollectionModified);
        }

        private void EV_CollectionModified(object sender, EventArgs e) {
            CollectionModified.Invoke(this, e);
        }

        public void Add(ProcUnit pu, Model m, Parameter p) {
            Entries.Add(new ParameterSelectionEntry(p, pu, m));
        }

        public void Clear() {
            Entries.Clear();
        }

        /// <summary>
        /// Compares with == against each entry's current Parameter, so after UpdateSelection has
        /// swapped objects, only the new object matches.
        /// </summary>
        public bool Contains(Parameter p) {
            foreach(ParameterSelectionEntry entry in Entries)
                if(entry.Parameter == p)
                    return true;
            return false;
        }

        public void Remove(Parameter p) {
            // Matches are collected first so that Entries is not changed while it is being
            // enumerated; each removal raises CollectionModified. The engine command below is sent
            // even when no entry matched.
            List<ParameterSelectionEntry> ps = new List<ParameterSelectionEntry>(1);
            foreach(ParameterSelectionEntry entry in Entries)
                if(entry.Parameter == p)
                    ps.Add(entry);
            foreach(ParameterSelectionEntry entry in ps)
                Entries.Remove(entry);
            //turn manipulator on
            if(GSE.Engine.IsModelLoaded == true)
                GSE.Engine.SendCommand(p.GetCoreCommand(true));

        }

        public void UpdateSelection(WorkingTable table) {
            var set = new HashSet<Parameter>();
            
            // Exactly one of three lookups applies per entry, chosen by HasModel and HasProcUnit:
            // a unit's parameter by symbol, a global-model parameter by symbol, or a unit's custom
            // parameter keyed by the original the entry's parameter was cloned from.
            foreach(var entry in Entries) {
                //!entry.HasModel implies entry.HasProcUnit
                if(!entry.HasModel) { //global parameter
                    ProcUnit pu;
                    Parameter par;
                    // Disabled when the unit no longer exists or has no parameter with this
                    // symbol.
                    if(!GSE.WorkingTable.Units.TryGetValue(entry.ProcessUnitID, out pu) ||
                         (!pu.Parameters.ParameterBySymbol.TryGetValue(entry.Parameter.Symbol, out par) || set.Contains(par))) {
                        entry.Enabled = false;
                        continue;
                    }
                    entry.Parameter.AvailableOnSimulateTab = false;
                    entry.Enabled = true;
                    entry.Parameter = par;
                    par.AvailableOnSimulateTab = true;
                    continue;
                }
                //entry.HasModel

                if(!entry.HasProcUnit) { // general model parameter
                    Parameter par;
                    // Model without a unit: the lookup uses the working table's global model, not
                    // the entry's Model field.
                    if(GSE.WorkingTable.GlobalModel.Parameters.ParameterBySymbol.TryGetValue(entry.Parameter.Symbol, out par) && !set.Contains(par)) {
                        entry.Parameter.AvailableOnSimulateTab = false;
                        entry.Enabled = true;
                        entry.Parameter = par;
                        par.AvailableOnSimulateTab = true;
                    } else
                        entry.Enabled = false;
                    continue;

                }

                // parameter of unit's model
                ProcUnit u;
                // Unit and model: the key is entry.Parameter.ClonedFrom.Parameter, so this branch
                // relies on the stored parameter being a clone.
                Parameter p;
                //entry.HasProcUnit && entry.HasModel
                if(GSE.WorkingTable.Units.TryGetValue(entry.ProcessUnitID, out u) && u.CustomParameters.TryGetValue(entry.Parameter.ClonedFrom.Parameter, out p) && !set.Contains(p)) {
                    //replace parameter with the new object (the old was perhaps removed from the model)
                    entry.Parameter.AvailableOnSimulateTab = false;
                    entry.Enabled = true;
                    entry.Parameter = p;
                    p.AvailableOnSimulateTab = true;

                } else
                    entry.Enabled = false;
            }
        }
    }
}
