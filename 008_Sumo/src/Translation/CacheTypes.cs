/*
 * Supporting types for translation: a plain holder for an array element's symbols, index and
 * value, and a comparer that orders parameters by their rule's key parameter in reverse.
 * ExpanderCacheID captures a process unit's attribute and handling settings as SumoCode lists,
 * together with the global model name. Two ids are the same when the model names match and both
 * lists hold equal entries in the same order.
 */
using System;
using System.Collections.Generic;
using ProcessCodeReader;
using Sumo.Logic.Plants;
using Utl;

namespace Sumo.Translation
{
    class ArrayElementProxy
    {
        public string OriginalSymbol { get; set; }
        public string Symbol { get; set; }
        public int Index { get; set; }
        public string Value { get; set; }
    }
    class KeyParameterComparer : IComparer<Support.DataManipulation.Parameter>
    {
        public int Compare(Support.DataManipulation.Parameter x, Support.DataManipulation.Parameter y)
        {
            // The arguments are swapped, so sorting with this comparer puts larger key parameters
            // first: keys 1, 3, 2 sort as 3, 2, 1.
            return y.Rule.KeyParameter.CompareTo(x.Rule.KeyParameter);
        }
    }
    class ExpanderCacheID
    {
        public List<SumoCode> Attributes { get; private set; }
        public GroupedList<SumoCode> Handlings { get; private set; }
        /// <summary>
        /// Holds the global model's name as it was at construction.
        /// </summary>
        public string Model = "";

        /// <summary>
        /// A non-empty inheritOverride replaces the value of unit-level attributes whose
        /// Rule_Inherit is set; a null pu leaves both lists null.
        /// </summary>
        public ExpanderCacheID(WorkingTable table, ProcUnit pu,string inheritOverride=null)
        {
            Attributes = CreateAttributes(table, pu,inheritOverride);
            Handlings = CreateHandlings(table, pu);
            Model = table.GlobalModel.Name;
        }

        public static bool SameId(ExpanderCacheID id1, ExpanderCacheID id2)
        {
            // Reference equality covers the same object and two nulls; after that the model, the
            // attributes and the handlings must all match.
            if (id1 == id2)
                return true;
            if (id1 == null || id2 == null)
                return false;
            if (id1.Model != id2.Model)
                return false;
            if (!SameList(id1.Attributes, id2.Attributes))
                return false;
            if (!SameCode(id1.Handlings, id2.Handlings))
                return false;
            return true;
        }

        private static bool SameCode(GroupedList<SumoCode> lst1, GroupedList<SumoCode> lst2)
        {
            if (lst1 == lst2)
                return true;
            if (lst1 == null || lst2 == null)
                return false;
            // The group counts must match, and each group named in lst1 must match the group of
            // the same name in lst2.
            if (lst1.GroupCount != lst2.GroupCount)
                return false;
            foreach (string s in lst1.GroupNames)
                if (!SameList(lst1.GetRange(s), lst2.GetRange(s)))
                    return false;
            return true;
        }

        private static bool SameList(IList<SumoCode> lst1, IList<SumoCode> lst2)
        {
            if (lst1 == lst2)
                return true;
            if (lst1 == null || lst2 == null)
                return false;
            if (lst1.Count != lst2.Count)
                return false;
            // Entries are compared position by position with SumoCode.Equals, so the same entries
            // in another order count as different.
            for (int i = 0; i < lst1.Count; i++)
                if (!lst1[i].Equals(lst2[i]))
                    return false;
            return true;
        }

        private static GroupedList<SumoCode> CreateHandlings(WorkingTable table, ProcUnit pu)
        {
            if (pu == null)
                return null;
            string Info = "$info";
            string Type = "$type";
            GroupedList<SumoCode> lst = new GroupedList<SumoCode>();
            // Each custom handling becomes a Handling entry in the Scope(MODEL) group, with its
            // value passed through TranslatorWrapper.ToUpperFirst as the default.
            foreach (KeyValuePair<string, Attribute<string>> srss in pu.Attributes.CustomSVHandling)
            {
                SumoCode srs = new SumoCode();
                srs.SetProperty("Symbol", srss.Key);
                srs.SetProperty(Type, "Handling");
                srs.SetProperty(Info, "Scope(MODEL)");
                srs.SetProperty("Default", TranslatorWrapper.ToUpperFirst(srss.Value.Value));
                lst.Add("Scope(MODEL)", srs);
            }
            // Adds an entry from the table's gas phase when the unit has no custom G.SV handling,
            // so the Scope(MODEL) group always contains G.SV.
            if (!pu.Attributes.CustomSVHandling.ContainsKey("G.SV"))
            {
                SumoCode srs = new SumoCode();
                srs.SetProperty("Symbol", "G.SV");
                srs.SetProperty(Type, "Handling");
                srs.SetProperty(Info, "Scope(MODEL)");
                srs.SetProperty("Default", TranslatorWrapper.ToUpperFirst(table.GasPhase));
                lst.Add("Scope(MODEL)", srs);
            }
            return lst;
        }

        private static List<SumoCode> CreateAttributes(WorkingTable table, ProcUnit pu, string inheritOverride = null)
        {
            if (pu == null)
                return null;
            string Type = "$type";
            List<SumoCode> lst = new List<SumoCode>();
            // Global attributes come first, built with SumoCode(2) and no $type. Unit-level
            // attributes follow, then one entry per attribute group member. This order matters
            // because SameList compares by position.
            foreach (KeyValuePair<string, Attribute<bool>> a in table.GlobalAttributes)
            {
                SumoCode sr = new SumoCode(2);
                sr.SetProperty("Symbol", a.Key);
                sr.SetProperty("Default", a.Value.Value.ToString());
                lst.Add(sr);
            }
            foreach (KeyValuePair<string, Attribute<bool>> a in pu.Attributes.PULevelAttributes)
            {
                SumoCode sr = new SumoCode();
                sr.SetProperty("Symbol", a.Key);
                sr.SetProperty(Type, "Attribute");
                // Example: with inheritOverride "False", a unit attribute whose Rule_Inherit is
                // set gets Default "False", whatever its own value is.
                if (!String.IsNullOrEmpty(inheritOverride) && a.Value.Rule_Inherit)
                    sr.SetProperty("Default", inheritOverride);
                else
                    sr.SetProperty("Default", a.Value.Value.ToString());
                lst.Add(sr);
            }
            foreach (KeyValuePair<string, AttributeGroup> ag in pu.Attributes.AttributeGroups)
                foreach (KeyValuePair<string, AttributeGroupEntry> a in ag.Value.Values)
                {
                    SumoCode sr = new SumoCode();
                    sr.SetProperty("Symbol", a.Key);
                    sr.SetProperty(Type, "AttributeGroup");
                    sr.SetProperty("$name", ag.Value.Name);
                    // Default is "True" only for the member equal under == to the group's Selected
                    // entry, and "False" for the rest.
                    sr.SetProperty("Default", (ag.Value.Selected == a.Value).ToString());
                    lst.Add(sr);
                }
            return lst;
        }
    }
}
