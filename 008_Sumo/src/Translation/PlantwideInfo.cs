/*
 * Collects plant-wide code and control variables during a build. AddControlVar records a control
 * parameter under its unit and, when the connector is piped, also under the unit at the other end
 * and under the pipe.
 */
using System;
using Sumo.GUI;
using Sumo.Logic.Plants;
using ProcessCodeReader;
using System.Collections.Generic;

namespace Sumo.Translation
{
    /// <summary>
    /// This class stores the information that is needed to generate plantwide specific code
    /// </summary>
    class PlantwideInfo
    {
        public Dictionary<string, ISet<string>> ControlVars { get; private set; } = new Dictionary<string, ISet<string>>();
        public List<SumoCode> PlantwideParam { get; private set; } = new List<SumoCode>();
        public List<SumoCode> PlantwideCode { get; private set; } = new List<SumoCode>();

        /// <summary>
        /// Example: unit R1, connector out and parameter Q, piped by P1 to connector in of C1, give
        /// R1 {out..Q}, C1 {in..Q} and P1 {Q}. Only the first pipe counts, and the sets drop
        /// duplicates.
        /// </summary>
        public void AddControlVar(ProcUnit pu, string con, string param)
        {
            string pun = pu.Name;
            if (!ControlVars.ContainsKey(pun))
            {
                ControlVars[pun] = new HashSet<String>();
            }
            Connector c = pu.GetConnector(con);
            ControlVars[pun].Add(con + ".." + param);
            if (c != null && c.Pipes.Count > 0)
            {
                Connector other = c.Pipes[0].OtherConnector(c);
                pun = other.Owner.Name;
                if (!ControlVars.ContainsKey(pun))
                {
                    ControlVars[pun] = new HashSet<String>();
                }
                ControlVars[pun].Add(other.OriginalName + ".." + param);
                pun = c.Pipes[0].Name;
                if (!ControlVars.ContainsKey(pun))
                {
                    ControlVars[pun] = new HashSet<String>();
                }
                ControlVars[pun].Add(param);

            }
        }
    }
}
