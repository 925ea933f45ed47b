/*
 * Picks, for a process unit with several prototypes, which of its owner's ProcUnit prototypes fits
 * the current global model and the options chosen in its GUI attribute groups, and saves and
 * restores those options as XML. IsValidModelForUnit_String checks one prototype against the
 * model's global attributes, state-variable handling and valid or invalid model lists.
 * ChoosePrototype runs that check over every prototype, narrows the valid ones group by group in
 * OrderedGroupKeys order and scores the survivors. GUIGroups is shared state: ChoosePrototype
 * resets and sets the Used flags of its entries and may change a group's Selected entry, which
 * FromXML and ObjectXML also read and write.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Logic.Models;
using Sumo.Plugins;
using System.Windows.Forms;
using System.Xml;
using static Sumo.GSE;
using AlriBex.Support;

namespace Sumo.Logic.Plants
{
    class ModelBasedProcUnit
    {
        public MultiProcessUnit Owner { get; set; }
        public Dictionary<string, AttributeGroup> GUIGroups { get; private set; }

        /// <summary>
        /// Fallback unit that ChoosePrototype returns when no prototype survives.
        /// </summary>
        public ProcUnit BlackSheep { get; set; }

        /// <summary>
        /// Group keys in the order ChoosePrototype filters by; the first one is the head group.
        /// </summary>
        public List<string> OrderedGroupKeys { get; private set; }

        public ModelBasedProcUnit(MultiProcessUnit owner)
        {
            Owner = owner;
            GUIGroups = new Dictionary<string, AttributeGroup>();
            OrderedGroupKeys = new List<string>();
        }

        /// <summary>
        /// True when the string check returns null or empty text; expandedHandling is filled as a
        /// side effect.
        /// </summary>
        public bool IsValidModelForUnit(WorkingTable table, ProcUnit pu, out Dictionary<string, Attribute<string>> expandedHandling)
        {
            if(string.IsNullOrEmpty(IsValidModelForUnit_String(table, pu, out expandedHandling)))
                return true;
            return false;
        }
        
        /// <summary>
        /// Returns null when pu fits the global model, otherwise a message naming the first failed
        /// rule. Checks run in order: required PU-level flags against global attributes, expanded
        /// state-variable handling against the model, then the model lists.
        /// </summary>
        public string IsValidModelForUnit_String(WorkingTable table, ProcUnit pu, out Dictionary<string, Attribute<string>> expandedHandling)
        {
            expandedHandling = new Dictionary<string,Attribute<string>>();
            Logic.Models.Model m = table.GlobalModel;            
            foreach (KeyValuePair<string, Attribute<bool>> pair in pu.Attributes.PULevelAttributes)
            {
                if (pair.Value.Rule_Required)
                {
                    // A required flag must equal the global one when the model defines it; when
                    // the model does not, the flag fails unless marked IfExists.
                    if (table.GlobalAttributes.ContainsKey(pair.Key))
                    {
                        if (pair.Value.Value != table.GlobalAttributes[pair.Key].Value)
                        {
                            return string.Format("PU select '{0}' for '{1}' is invalid: {2} is required to be {3} not {4}", pu.Shared.CompName, m.Name, pair.Key, pair.Value.Value, table.GlobalAttributes[pair.Key].Value);
                        }
                    }
                    else if (!pair.Value.Rule_IfExists)
                    {
                        return string.Format("PU select '{0}' for '{1}' is invalid: {2} is not present in model", pu.Shared.CompName, m.Name, pair.Key);
                    }
                }
            }

            // Each custom handling expression is expanded into concrete symbols. A symbol that
            // differs from the written expression is made IfExists, so only the literal symbol is
            // mandatory; a later expression yielding the same symbol replaces the earlier entry.
            foreach (KeyValuePair<string, Attribute<string>> pair in pu.Attributes.CustomSVHandling)
            {
                IEnumerable<ProcessCodeReader.SumoCode> list = UnitExpander.ExpandExpression(pair.Value.Symbol, table, pu);
                foreach (ProcessCodeReader.SumoCode code in list)
                {
                    string Symbol = code.GetProperty("Symbol");
                    expandedHandling[Symbol] = new Attribute<string>(Symbol, pair.Value.Name, pair.Value.Value);
                    expandedHandling[Symbol].Rule_Constant = pair.Value.Rule_Constant;
                    expandedHandling[Symbol].Rule_IfExists = (pair.Value.Symbol != Symbol) || pair.Value.Rule_IfExists;
                    expandedHandling[Symbol].Rule_Required = pair.Value.Rule_Required;
                }
            }

            foreach (KeyValuePair<string, Attribute<string>> pair in expandedHandling)
            {
                bool Exists = m.StateVariables.Table.ContainsKey(pair.Key);
                
                if(!pair.Value.Rule_IfExists && !Exists)
                {
                    return string.Format("PU select '{0}' for '{1}' is invalid: {2} is not present in model", pu.Shared.CompName, m.Name, pair.Key);
                }

                // Required handling must match the model's current handling exactly, case
                // included, whereas ChoosePrototype's later penalty compares without case.
                if (Exists && pair.Value.Rule_Required)
                {
                    string state = m.StateVariables.Table[pair.Key].CurrentHandling(table);
                    if (state != pair.Value.Value)
                    {
                        return string.Format("PU select '{0}' for '{1}' is invalid: {2} is required from model to be {3}, but it's {4}", pu.Shared.CompName, m.Name, pair.Key, pair.Value.Value, state);
                    }
                }                
            }

            // A non-empty valid-model list decides alone; the invalid-model list is consulted only
            // when the valid-model list is empty.
            if (pu.Shared.ValidModels.Count > 0)
            {
                if (pu.Shared.ValidModels.Contains(m.Name))
                {
                    return null;
                }
                return string.Format("PU select '{0}' for '{1}' is invalid: Valid model cell", pu.Shared.CompName, m.Name);
            }
            
            if (pu.Shared.InvalidModels.Contains(m.Name))
            {
                return string.Format("PU select '{0}' for '{1}' is invalid: Invalid model cell", pu.Shared.CompName, m.Name);
            }

            return null;
        }

        /// <summary>
        /// Without GUI groups, the default prototype is used and marked with its validity.
        /// Otherwise every valid prototype with attribute groups starts at rating 0. Each group in
        /// order then keeps only prototypes offering its selected entry and adds that entry's
        /// Priority, and the survivor with the highest adjusted rating wins, with earlier ones
        /// winning ties.
        /// </summary>
        public ProcUnit ChoosePrototype(WorkingTable table, out Dictionary<string, Attribute<string>> expandedHandling)
        {
            if (GUIGroups.Count < 1)
            {
                Owner.DefaultPrototype.IsValidForModel = IsValidModelForUnit(table, Owner.DefaultPrototype, out expandedHandling);
                return Owner.DefaultPrototype;
            }

            Logic.Models.Model m = table.GlobalModel;

            Dictionary<ProcUnit, int> rating = new Dictionary<ProcUnit,int>();
            List<ProcUnit> score = new List<ProcUnit>();
            List<ProcUnit> temp = new List<ProcUnit>();
            expandedHandling = new Dictionary<string, Attribute<string>>();
            Dictionary<ProcUnit, Dictionary<string, Attribute<string>>> handlings = new Dictionary<ProcUnit, Dictionary<string, Attribute<string>>>();
           
            // Used flags are cleared first so they describe only options offered by the current
            // candidates.
            foreach (string group in OrderedGroupKeys)
            {
                foreach (KeyValuePair<string, AttributeGroupEntry> pair in GUIGroups[group].Values)
                {
                    pair.Value.Used = false;
                }
            }

            AttributeGroup gui_head_group = GUIGroups[OrderedGroupKeys[0]];
            
            foreach (ProcUnit pu in Owner.ProcessUnits)
            {
                Dictionary<string, Attribute<string>> tempHandling = null;
                if (IsValidModelForUnit(table, pu, out tempHandling) && pu.Attributes.AttributeGroups.Count > 0)
                {
                    handlings[pu] = tempHandling;
                    score.Add(pu);
                    rating[pu] = 0;

                    // Marks the head-group entries this prototype offers, which lets the selection
                    // step below see which options are available; every such prototype must have
                    // the head group.
                    foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[OrderedGroupKeys[0]].Values)
                    {
                        gui_head_group.Values[pair.Key].Used = true;
                    }
                }
            }
                        
            if (score.Count == 0)
            {
                return BlackSheep;
            }

            if (OrderedGroupKeys.Count > 0)
            {
                string nextGroupKey = OrderedGroupKeys[0];
                foreach (ProcUnit pu in score)
                {
                    AttributeGroup tempGroup = GUIGroups[nextGroupKey];
                    foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[nextGroupKey].Values)
                    {
                        tempGroup.Values[pair.Key].Used = true;
                    } 
                }                                
                                
                for (int i = 0; i < OrderedGroupKeys.Count; ++i)
                {
                    string key = OrderedGroupKeys[i];
                    nextGroupKey = (i < OrderedGroupKeys.Count - 1) ? OrderedGroupKeys[i + 1] : null;

                    AttributeGroup gui_group = GUIGroups[key];
                    // If no remaining candidate offers the selected option, the first offered
                    // entry in the group's enumeration order becomes the selection; this changes
                    // GUIGroups state seen by the caller.
                    if (!gui_group.Selected.Used)
                    {
                        foreach (KeyValuePair<string, AttributeGroupEntry> pair in gui_group.Values)
                        {
                            if (pair.Value.Used)
                            {
                                gui_group.Selected = pair.Value;
                                break;
                            }
                        }
                    }
 
                    foreach (ProcUnit pu in score)
                    {
                        if (pu.Attributes.AttributeGroups.ContainsKey(key) && pu.Attributes.AttributeGroups[key].Values.ContainsKey(gui_group.Selected.Symbol))
                        {
                            temp.Add(pu);
                            rating[pu] += pu.Attributes.AttributeGroups[key].Values[gui_group.Selected.Symbol].Priority;

                            // Survivors mark the options they offer in the next group, so that
                            // group's selection check sees only reachable entries.
                            if (nextGroupKey != null)
                            {
                                AttributeGroup tempGroup = GUIGroups[nextGroupKey];
                                foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[nextGroupKey].Values)
                                {
                                    tempGroup.Values[pair.Key].Used = true;
                                }
                            }
                        }
                    }
                    
                    score = temp;
                    temp = new List<ProcUnit>();
                }
            }
                        
            // Each mismatch between a survivor's expanded handling and the model's current
            // handling costs 1/n of a point, where n is the count of its handlings, so the penalty
            // never exceeds 1: rating 3 with 2 of 4 mismatching scores 2.5. Since max starts at
            // double.MinValue, the first survivor is always picked over BlackSheep.
            ProcUnit bestPU = BlackSheep;
            double max = double.MinValue;
            foreach (ProcUnit pu in score)
            {
                double value = rating[pu];
                
                foreach (KeyValuePair<string,Attribute<string>> pair in handlings[pu])
                {
                    if (m.StateVariables.Table.ContainsKey(pair.Key) && (m.StateVariables.Table[pair.Key].CurrentHandling(table).ToLowerInvariant() != pair.Value.Value.ToLowerInvariant()))
                    {
                        value -= 1.0 / handlings[pu].Count;
                    }
                }

                if (value > max)
                {
                    max = value;
                    bestPU = pu;
                }
            }

            // When BlackSheep wins, expandedHandling stays empty unless BlackSheep is itself among
            // the scored prototypes.
            if (handlings.ContainsKey(bestPU))
            {
                expandedHandling = handlings[bestPU];
            }
            return bestPU;
        }

        /// <summary>
        /// Restores each group's selection from 'group' nodes with a 'name' attribute and nested
        /// nodes with 'key' attributes, as written by ObjectXML. Names and keys go through
        /// PUConverter.ResolveKey, and group names that still fail are matched without case.
        /// Missing groups or keys are logged and skipped, the group keeps its selection, and the
        /// last valid key in a group wins.
        /// </summary>
        public bool FromXML(XmlNode node)
        {
            bool retVal = true;
            foreach(XmlNode child in node.ChildNodes)
            {
                string groupName = ProjectXmlHelper.ReadParamString(child, "name", "");
                groupName = PluginList.PUConverter.ResolveKey(groupName, GUIGroups.Keys);
                if (!GUIGroups.ContainsKey(groupName))
                {
                    retVal = false;
                    groupName = groupName.ToLowerInvariant();
                    foreach (string s in GUIGroups.Keys)
                    {
                        if (s.ToLowerInvariant() == groupName)
                        {
                            groupName = s;
                            retVal = true;
                            break;
                        }
                    }

                    if (!retVal)
                    {
                        GSE.Logger.LogDebug("PROJECT", "PU group missing: '" + groupName + "'");
                        continue;
                    }
                }

                AttributeGroup group = GUIGroups[groupName];
                foreach (XmlNode _child in child.ChildNodes)
                {
                    string aKey = ProjectXmlHelper.ReadParamString(_child, "key", "");
                    aKey = PluginList.PUConverter.ResolveKey(aKey, group.Values.Keys);
                    if (!group.Values.ContainsKey(aKey))
                    {
                        GSE.Logger.LogDebug("PROJECT", "PU option missing from '" + groupName + "': '" + aKey + "'");
                        retVal = false;
                    }
                    else
                    {
                        group.Selected = group.Values[aKey];
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes an 'options' element with one 'group' per GUI group in dictionary order, each
        /// holding an 'active' element with the selected entry's symbol.
        /// </summary>
        public void ObjectXML(Support.DataManipulation.IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "options");
            sbuilder.Append(">\n");
            foreach (KeyValuePair<string, AttributeGroup> pair in GUIGroups)
            {
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "group");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", pair.Key);
                sbuilder.Append(">\n");
                sbuilder.Append(tab + "    ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "active");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", pair.Value.Selected.Symbol);
                sbuilder.Append("/>\n");                                
                                
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.CloseXmlTag(sbuilder, "group");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "options");
        }

        /// <summary>
        /// Groups are copied through AttributeGroup.Clone and keys are re-added in the same order;
        /// Owner and BlackSheep refer to the same objects as the source.
        /// </summary>
        public ModelBasedProcUnit Clone()
        {
            ModelBasedProcUnit mbpu = new ModelBasedProcUnit(Owner);
            foreach (KeyValuePair<string, AttributeGroup> pair in GUIGroups)
            {
                mbpu.GUIGroups.Add(pair.Key, pair.Value.Clone());
            }

            foreach (string group in OrderedGroupKeys)
            {
                mbpu.OrderedGroupKeys.Add(group);
            }
                
            mbpu.BlackSheep = BlackSheep;
            return mbpu;
        }
    }    
}
