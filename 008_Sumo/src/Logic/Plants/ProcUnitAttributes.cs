/*
 * Holds a processing unit's attributes and answers lookups in a fixed order: unit-level boolean
 * attributes first, then attribute groups, then the parent table's global attributes, with the
 * first match deciding. Group entries read a priority out of their rule text when they are built.
 * Cloning builds a fresh holder and fills its empty dictionaries with per-item clones. Each
 * group's selected entry is remapped onto the cloned entry with the same symbol.
 */
using AlriBex.Support;
using System.Collections.Generic;

namespace Sumo.Logic.Plants
{
    class ProcUnitAttributes
    {
        public WorkingTable Table { get; private set; }
        public Dictionary<string, Attribute<string>> CustomSVHandling { get; private set; }
        public Dictionary<string, Attribute<bool>> PULevelAttributes { get; private set; }
        public Dictionary<string, AttributeGroup> AttributeGroups { get; private set; }

        public ProcUnitAttributes(ProcUnit pu)
        {
            this.CustomSVHandling = new Dictionary<string, Attribute<string>>();
            this.PULevelAttributes = new Dictionary<string, Attribute<bool>>();
            this.AttributeGroups = new Dictionary<string, AttributeGroup>();
            // Table comes from pu.Parent and may be null; both lookup methods check it before
            // trying global attributes.
            this.Table = pu.Parent;
        }

        /// <summary>
        /// The new holder starts empty and is bound to the given unit's parent table, not this
        /// holder's table; CloneTo then copies every entry across.
        /// </summary>
        public ProcUnitAttributes Clone(ProcUnit pu)
        {
            ProcUnitAttributes pa = new ProcUnitAttributes(pu);
            this.CloneTo(pa);
            return pa;
        }

        /// <summary>
        /// Reports where a key is found, not its value. If a key sits in several groups, the first
        /// group the dictionary enumeration reaches decides the result.
        /// </summary>
        public AttributePresent IsAttributePresent(string key)
        {
            if (PULevelAttributes.ContainsKey(key))
                return AttributePresent.AsAttribute;

            foreach (AttributeGroup ag in AttributeGroups.Values)
            {
                if (ag.Values.ContainsKey(key))
                    return ag.Rule_GUIGroup ? AttributePresent.InGUIGroup : AttributePresent.InAttributeGroup;
            }
            if (Table != null && Table.GlobalAttributes.ContainsKey(key))
                return AttributePresent.GlobalAttribute;

            return AttributePresent.NotPresent;
        }

        /// <summary>
        /// Returns True or False instead of a bool so that NotPresent stays possible. It uses the
        /// same search order as IsAttributePresent.
        /// </summary>
        public AttributePresent GetAttributeValue(string key)
        {
            if (PULevelAttributes.ContainsKey(key))
                return PULevelAttributes[key].Value ? AttributePresent.True : AttributePresent.False;

            foreach (var ag in AttributeGroups.Values)
            {
                if (ag.Values.ContainsKey(key))
                    return ag.Selected == ag.Values[key] ? AttributePresent.True : AttributePresent.False;
            }
            if (Table != null && Table.GlobalAttributes.ContainsKey(key))
                return Table.GlobalAttributes[key].Value ? AttributePresent.True : AttributePresent.False;

            return AttributePresent.NotPresent;
        }

        /// <summary>
        /// Uses Add, so a key that already exists in pa throws ArgumentException; the target is
        /// expected to be empty, as it is when called from Clone.
        /// </summary>
        public void CloneTo(ProcUnitAttributes pa)
        {
            foreach (KeyValuePair<string, Attribute<string>> attr in CustomSVHandling)
                pa.CustomSVHandling.Add(attr.Key, attr.Value.Clone());

            foreach (KeyValuePair<string, Attribute<bool>> attr in PULevelAttributes)
                pa.PULevelAttributes.Add(attr.Key, attr.Value.Clone());

            foreach (KeyValuePair<string, AttributeGroup> attr in AttributeGroups)
                pa.AttributeGroups.Add(attr.Key, attr.Value.Clone());
        }
    }

    class AttributeGroup
    {
        public string Name { get; set; }
        public bool Rule_GUIGroup { get; set; }
        public Dictionary<string, bool> Rule_Attributes { get; private set; } = new Dictionary<string, bool>();
        public Dictionary<string, AttributeGroupEntry> Values { get; private set; }
        public AttributeGroupEntry Selected { get; set; }

        public AttributeGroup(string name)
        {
            this.Name = name;
            this.Values = new Dictionary<string, AttributeGroupEntry>();
        }

        public AttributeGroup Clone()
        {
            AttributeGroup ag = new AttributeGroup(Name);
            ag.Rule_GUIGroup = Rule_GUIGroup;
            foreach (var attr in Rule_Attributes)
                ag.Rule_Attributes[attr.Key] = attr.Value;
            foreach (var attr in Values)
                ag.Values[attr.Key] = attr.Value.Clone();
            // Remaps Selected by its Symbol into the cloned Values. This needs the selected entry
            // to be stored under a key equal to its Symbol, otherwise the indexer throws
            // KeyNotFoundException.
            ag.Selected = this.Selected == null ? null : ag.Values[Selected.Symbol];
            return ag;
        }
    }

    class AttributeGroupEntry
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; } = 0;
        public bool Used { get; set; }
        public string Rule { get; set; }

        public AttributeGroupEntry(string symbol, string name, string rule)
        {
            Symbol = symbol;
            Name = name;
            Rule = rule;

            // Example: rule "Priority( High )" leaves " High )" after skipping the 9 characters of
            // "Priority(". Cutting at ')' and trimming gives "High", so Priority is 100. Names
            // other than the four listed go to SumoConverter.ToInt with 0 as the fallback. Without
            // "Priority(" or a closing ')' the priority stays 0. A null rule throws here.
            int index = rule.IndexOf("Priority(");
            if (index >= 0)
            {
                rule = rule.Substring(index + 9);
                index = rule.IndexOf(')');
                if (index >= 0)
                {
                    rule = rule.Substring(0, index).Trim();
                    switch (rule.ToLowerInvariant())
                    {
                        case "normal":
                            Priority = 0;
                            break;
                        case "high":
                            Priority = 100;
                            break;
                        case "low":
                            Priority = -100;
                            break;
                        case "fallback":
                            Priority = -1000;
                            break;
                        default:
                            Priority = SumoConverter.ToInt(rule, 0);
                            break;
                    }
                }
            }

            // Every new entry starts as used; Clone then overwrites this with the source entry's
            // flag.
            Used = true;
        }

        public AttributeGroupEntry Clone()
            => new AttributeGroupEntry(Symbol, Name, Rule) { Used = this.Used };

        public override string ToString()
            => Name;
    }

    class Attribute<T>
    {
        public T Value { get; set; }
        public bool Rule_Constant { get; set; }
        public bool Rule_Inherit { get; set; }
        public bool Rule_Required { get; set; }
        public bool Rule_IfExists { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Rule_Required and Rule_IfExists keep their default false, and Value its type default.
        /// </summary>
        public Attribute()
        {
            Rule_Constant = false;
            Rule_Inherit = false;
        }

        public Attribute(string symbol, string name, T value)
        {
            Rule_Constant = false;
            Rule_Inherit = false;
            this.Value = value;
            this.Name = name;
            this.Symbol = symbol;
        }

        /// <summary>
        /// Value is copied by assignment, so for a reference type T the original and the clone
        /// share the same object.
        /// </summary>
        public Attribute<T> Clone()
        {
            return new Attribute<T>()
            {
                Rule_Constant = this.Rule_Constant,
                Rule_Inherit = this.Rule_Inherit,
                Rule_Required = this.Rule_Required,
                Rule_IfExists = this.Rule_IfExists,
                Name = this.Name,
                Symbol = this.Symbol,
                Value = this.Value
            };
        }
    }
}
