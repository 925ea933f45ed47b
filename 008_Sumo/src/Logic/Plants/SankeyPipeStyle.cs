using Sumo.Support.DataManipulation;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    internal class SankeyPipeStyle : PipeStyle
    {
        public float MaxValue { get; set; }
        public float Value { get; set; }

        private SankeyPipeStyleLayer _border = new SankeyPipeStyleLayer(SumoSettings.SankeySettings.SankeyPipeBorder);
        private SankeyPipeStyleLayer _normal = new SankeyPipeStyleLayer(SumoSettings.SankeySettings.SankeyPipeColor);

        public SankeyPipeStyle(string name)
            : base(name)
        {
            _layers.Add(_border);
            _layers.Add(_normal);
            _pullRatio = 0;
        }

        public override void DrawPipeFinish(Graphics gr, bool selected)
        {
            // A NaN or infinite Value is drawn at half the maximum width and as selected.
            if (float.IsNaN(Value) || float.IsInfinity(Value))
            {
                _border.Width = SumoSettings.SankeySettings.SankeyPipeMaxWidth * 0.5f;
                _normal.Width = _border.Width - 2;
                base.DrawPipeFinish(gr, true);
                return;
            }

            // Example: Value 5, MaxValue 10 and a maximum width of 20 give a border of 10 and an
            // inner line of 8.
            _border.Width = Value * SumoSettings.SankeySettings.SankeyPipeMaxWidth / MaxValue;
            _normal.Width = _border.Width - 2;
            base.DrawPipeFinish(gr, selected);
        }

        /// <summary>
        /// Left empty so that Sankey pipes show no grab points.
        /// </summary>
        public override void DrawGrabPoint(System.Drawing.Graphics gr, System.Drawing.PointF p, float multi, bool selected)
        {
        }
    }
}
