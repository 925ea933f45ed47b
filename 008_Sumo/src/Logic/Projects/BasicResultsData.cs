/*
 * Holds a list of output tabs for a result set, created empty so Outputs starts non-null.
 */
using System.Collections.Generic;
using Sumo.GUI.Charts;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     BasicResultsData
    /// </summary>
    internal class BasicResultsData
    {
        public List<OutputTab> Outputs { get; set; }
        public BasicResultsData()
        {
            Outputs = new List<OutputTab>();
        }
    }
}
