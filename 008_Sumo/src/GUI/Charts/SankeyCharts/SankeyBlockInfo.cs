/*
 * Plain data holders: a value-type entry whose constructor sets all six public fields, and a class
 * that groups such entries into three separate lists.
 */
using System.Collections.Generic;

namespace Sumo.GUI.Charts.SankeyCharts
{
    /// <summary>
    /// Being a struct, an entry read from a List is a copy, so assigning a field of Input[i]
    /// directly does not compile; replace the whole element instead.
    /// </summary>
    struct SankeyBlockInfoEntry
    {
        public string OtherBlock;
        public string Symbol;
        public string Name;
        public double ConvertedValue;
        public string Unit;
        public double Fraction;

        public SankeyBlockInfoEntry(string other, string symbol, string name, double convertedValue, string unit, double fraction)
        {
            OtherBlock = other;
            Symbol = symbol;
            Name = name;
            ConvertedValue = convertedValue;
            Unit = unit;
            Fraction = fraction;
        }
    }

    class SankeyBlockInfo
    {
        /// <summary>
        /// Each list starts empty rather than null, with a new instance per object.
        /// </summary>
        public List<SankeyBlockInfoEntry> Input = new List<SankeyBlockInfoEntry>();
        public List<SankeyBlockInfoEntry> Output = new List<SankeyBlockInfoEntry>();
        public List<SankeyBlockInfoEntry> Balance = new List<SankeyBlockInfoEntry>();
    }
}
