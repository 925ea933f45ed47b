/*
 * Draws a pipe whose thickness scales with a flow value. Two Sankey layers are added, the border
 * first and the normal layer second. Before each finish-drawing call, both widths are recomputed
 * from Value relative to MaxValue. Grab points are not drawn for this style.
 */
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.Plants
{
    class BlockSankeyPipeStyle : PipeStyle
    {
        public float MaxValue { get; set; }
        public float Value { get; set; }

        private SankeyPipeStyleLayer _border = new SankeyPipeStyleLayer(SumoSettings.SankeySettings.SankeyPipeBorder);
        private SankeyPipeStyleLayer _normal = new SankeyPipeStyleLayer(SumoSettings.SankeySettings.SankeyPipeColor);
        public BlockSankeyPipeStyle(string name)
            : base(name)
        {
            _layers.Add(_border);
            _layers.Add(_normal);
            _drawArrow = true;
        }
        public override void DrawPipeFinish(Graphics gr, bool selected)
        {
            // A non-finite Value cannot be scaled, so the pipe gets half the maximum width and is
            // passed on as selected, which gives it the layers' selection colour.
            if (float.IsNaN(Value) || float.IsInfinity(Value))
            {
                _border.Width = SumoSettings.SankeySettings.SankeyPipeMaxWidth * 0.5f;
                _normal.Width = _border.Width - 2;
                base.DrawPipeFinish(gr, true);
                return;
            }
            //border is at true width
            _border.Width = (Value * (SumoSettings.SankeySettings.SankeyPipeMaxWidth)) / MaxValue;

            //normal is 2 less in width
            _normal.Width = _border.Width - 2;
            base.DrawPipeFinish(gr, selected);
        }

        public override void DrawGrabPoint(Graphics gr, PointF p, float multi, bool selected)
        {
        }
    }
}
