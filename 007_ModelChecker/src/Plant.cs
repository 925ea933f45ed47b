/*
 * Describes one test plant: a model, two process units with their ports, a gas phase, and a table
 * of every true/false combination of four global attributes, of which GlobalAttrIndex selects one.
 * The constructor fills the table with 2^4 = 16 entries by recursing through MakeCombinaitions.
 * Each level of that recursion sets one key in a shared scratch dictionary, and the bottom level
 * stores a copy.
 */
using System;
using System.Collections.Generic;

namespace ModelChecker
{
    class Plant
    {
        public string ProcessCodePath { get; set; }
        public Model Model { get; set; }

        public Dictionary<string, bool>[] GlobalAttributes{ get; set; }
        public string GasPhase { get; set; }

        public ProcUnit FirstUnit { get; set; }
        public ProcUnit SecondUnit { get; set; }

        public Port FirstPort { get; set; }
        public Port SecondPort { get; set; }

        public int GlobalAttrIndex { get; set; }

        public Plant()
        {
            List<string> keys = new List<string>() { "pH", "Precipitation", "Energy", "IS" };
            List<bool>values = new List<bool>() { true, false };
            int size = (int)Math.Pow(values.Count, keys.Count);
            GlobalAttributes = new Dictionary<string, bool>[size];

            int index = 0;

            int depth = keys.Count - 1;
            Dictionary<string, bool> tempValues = new Dictionary<string, bool>();
            foreach (var value in values)
            {
                // Keys are assigned from the last (IS) down to the first (pH), and true comes
                // before false, so pH varies fastest: index 0 is all true, index 5 is IS true,
                // Energy false, Precipitation true, pH false, and index 15 is all false.
                MakeCombinaitions(GlobalAttributes, depth, value, tempValues, keys, values, ref index);
            }
        }

        public void MakeCombinaitions(Dictionary<string, bool>[] dictionnary, int depth, bool value, Dictionary<string, bool> tempValues, List<string> keys, List<bool> values, ref int index)
        {
            var key = keys[depth];
            tempValues[key] = value;

            if (depth==0)
            {
                // The copy is needed because tempValues is reused and overwritten on every path;
                // storing it directly would leave every entry pointing at one dictionary.
                Dictionary<string, bool> copy = new Dictionary<string, bool>();
                foreach (var key2 in keys)
                {
                    copy[key2]=tempValues[key2];
                }

                dictionnary[index]= copy;
                index++;
                return;
            }

            foreach (var newvalue in values)
            {
                MakeCombinaitions(dictionnary, depth - 1, newvalue, tempValues, keys, values, ref index);
            }
        }


    }
}
