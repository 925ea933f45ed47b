/*
 * Describes one flow between two Sankey blocks: the two blocks it joins, its total, a value array
 * that starts with one element, the pipes it covers and a SankeyData entry created with it.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Plants;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.SankeyCharts
{
    class SankeyConnection
    {
        public double Total;
        public SankeyBlock InputBlock;
        public SankeyBlock OutputBlock;
        public double[] Values = new double[1];
        public List<Pipe> Pipes = new List<Pipe>();
        public SankeyData GeneratedPipe = new SankeyData();

        public SankeyConnection(SankeyBlock inp, SankeyBlock outp)
        {
            InputBlock = inp;
            OutputBlock = outp;
        }
    }
}
