/*
 * Finds places where more than one enabled input data table writes to the same parameter at the
 * same array index, and reports them as text. Check walks every process unit of the working table
 * and hands each enabled table to AddTable. AddTable files the table under the host parameter and
 * array index of each of its columns. Check then writes one line for each parameter and index slot
 * that holds more than one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.Plants
{
    static class DynamicInputChecker
    {
        /// <summary>
        /// Register the table under every host parameter and array index its columns write to.
        /// </summary>
        /// <param name="idt"></param>
        /// <param name="dict"></param>
        private static void AddTable(InputDataTable idt, Dictionary<Parameter, Dictionary<int, List<InputDataTable>>> dict)
        {
            // Each column is handled separately, so one table gets one entry per column that has a
            // host parameter; columns whose GetHostParameter returns null are skipped.
            foreach (InputDataColumn idc in idt.Columns)
            {
                Parameter p = idc.GetHostParameter();
                if (p != null)
                {
                    if (!dict.ContainsKey(p))
                    {
                        // Both nested levels are created on first use, so a parameter or index
                        // only shows up in the map once some column writes to it.
                        dict[p] = new Dictionary<int, List<InputDataTable>>();
                    }
                    if (!dict[p].ContainsKey(idc.ArrayIndex))
                    {
                        dict[p][idc.ArrayIndex] = new List<InputDataTable>();
                    }
                    dict[p][idc.ArrayIndex].Add(idt);
                }
            }
        }

        /// <summary>
        /// Check what DynamicInput Tables that has overlapping groups
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string Check(WorkingTable table)
        {
            // Keyed first by parameter, then by array index, each list collects the tables seen
            // for that slot.
            Dictionary<Parameter,Dictionary<int, List<InputDataTable>>> dict = new Dictionary<Parameter, Dictionary<int, List<InputDataTable>>>();
            foreach (ProcUnit unit in table.Units.Values)
            {
                foreach (InputDataTable idt in unit.InputData)
                {
                    // Disabled tables are left out, so they never take part in an overlap.
                    if (idt.Enabled)
                    {
                        AddTable(idt, dict);
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            foreach (var repeatFound in dict)
            {
                foreach (var arrayIndexFound in repeatFound.Value)
                {
                    // A slot is reported only when its list holds more than one entry; an empty
                    // result string means no slot had more than one.
                    if (arrayIndexFound.Value.Count > 1)
                    {
                        sb.Append(repeatFound.Key.Name);
                        sb.Append(" (");
                        // Array symbols get the index filled in: symbol "Q[]" at index 2 prints
                        // "Q[2]". Other symbols print unchanged, so a line reads like "Name (Q[2])
                        // - A, B", where A and B are the tables' Fullname values.
                        if (repeatFound.Key.Symbol.EndsWith("[]"))
                        {
                            sb.Append(repeatFound.Key.Symbol.Replace("[]", string.Format("[{0}]", arrayIndexFound.Key)));
                        }
                        else
                        {
                            sb.Append(repeatFound.Key.Symbol);
                        }
                        sb.Append(") - ");
                        // The flag puts ", " between names but not before the first one.
                        bool first = true;
                        foreach (InputDataTable idt in arrayIndexFound.Value)
                        {
                            if (!first) 
                            { 
                                sb.Append(", "); 
                            }
                            else
                            {
                                first = false;
                            }

                            sb.Append(idt.Fullname);
                        }
                        sb.Append("\n");
                    }
                }
            }

            return sb.ToString();
        }
    }
}
