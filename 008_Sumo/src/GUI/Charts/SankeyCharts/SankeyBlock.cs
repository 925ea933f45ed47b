/*
 * Holds one node of a Sankey chart: its relative position, name, the unit IDs it groups, input and
 * output totals, paint offsets, drawn rectangles and its links to other blocks. Connections are
 * stored in two dictionaries keyed by the neighbouring block, so a block holds at most one
 * connection per neighbour in each direction.
 */
using Sumo.Logic.Plants;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.SankeyCharts
{
    class SankeyBlock
    {
        public PointF RelPos;
        public List<int> UnitIDs = new List<int>();
        public string Name;
        public double TotalInput;
        public double TotalOutput;
        public double[] TotalInputs = new double[1];
        public double[] TotalOutputs = new double[1];
        public float PaintInOffset;
        public float PaintOutOffset;
        public float HMirrorState = 1.0f;
        public RectangleF LastDrawRectangle;
        public RectangleF TitleRectangle;
        public Dictionary<SankeyBlock, SankeyConnection> Output = new Dictionary<SankeyBlock, SankeyConnection>();
        public Dictionary<SankeyBlock, SankeyConnection> Input = new Dictionary<SankeyBlock, SankeyConnection>();

        public override string ToString()
        {
            return "SankeyBlock: " + Name;
        }

        /// <summary>
        /// Copies only position, name, unit IDs and mirror state; totals, offsets, rectangles and
        /// both connection dictionaries start at their defaults or empty. UnitIDs is copied element
        /// by element, so the clone's list is independent of this one.
        /// </summary>
        public SankeyBlock Clone()
        {
            SankeyBlock copy = new SankeyBlock
            {
                RelPos = RelPos,
                Name = Name
            };
            copy.UnitIDs.AddRange(UnitIDs);
            copy.HMirrorState = HMirrorState;
            return copy;
        }
    }
}
