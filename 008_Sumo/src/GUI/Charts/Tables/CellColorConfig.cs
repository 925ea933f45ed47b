/*
 * Maps numeric values to colours through a list of colour stops and blends between the two stops
 * around a value. The list is also turned into text and read back from it, as value and hex colour
 * pairs joined by '|'. GetString writes this format and FromString reads it. GetColor expects the
 * stops sorted from the lowest value to the highest.
 */
using Sumo.Support.Conversion;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.Tables
{
    internal class CellColorConfig
    {
        public List<KeyValuePair<double, Color>> Colors { get; private set; } = new List<KeyValuePair<double, Color>>();   // must be sorted from low to high numbers
       
        public static CellColorConfig FromString(string str ) {
            try
            {
                // Even positions hold values and odd positions hold colours. An odd number of
                // elements makes elems[i + 1] throw, which the catch turns into null instead of a
                // partial config.
                var elems = str.Split('|');
                var ret = new CellColorConfig();
                for (int i = 0; i < elems.Length; i += 2) {
                    ret.Colors.Add(new KeyValuePair<double, Color>( SumoConverter.ToDouble(elems[i]), DConv.HexToColor(elems[i + 1])));
                }
                return ret;
            }
            catch (Exception) {
                return null;
            }
            
        }

        public string GetString() {
            List<string> parts = new List<string>();
            foreach (var kvp in Colors) {
                parts.Add(SumoConverter.ToString(kvp.Key));
                parts.Add(DConv.ColorToHex4(kvp.Value));
            }
            return string.Join("|", parts);
        }

        public Color GetColor(double value)
        {
            // With no stops there is nothing to blend, so black is returned.
            if (Colors.Count < 1)
            {
                return Color.Black;
            }
           
            int i = 1;
            if (value <= Colors[0].Key)
            {
                return Colors[0].Value;
            }
            if (value >= Colors[Colors.Count - 1].Key)
            {
                return Colors[Colors.Count - 1].Value;
            }
            // The checks above ensure value is below the last key, so this stops at the first stop
            // that is not lower than value.
            while (Colors[i].Key < value) {
                i++;
            }

            // Example: stops at 0 and 10 with value 2.5 give rel 0.25, and ColorBetween receives
            // (int)(0.25 * 255) = 63.
            double rel = (value - Colors[i - 1].Key) / (Colors[i].Key - Colors[i-1].Key );
            
            return DConv.ColorBetween( Colors[i-1].Value, Colors[i].Value, (int)(rel*255));
        }

        public CellColorConfig()
        {

        }



    }
    
}
