/*
 * A layer whose Width is set from outside and returned unchanged whether or not the pipe is
 * selected. Only the colour reacts to selection, switching to a fixed colour.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    class SankeyPipeStyleLayer : IPipeStyleLayer
    {
        #region Plumbing
        private Color _color;
        public float Width { get; set; }
        #endregion
        #region Interface methods

        public IPipeStyleLayer Clone()
        {
            // Only the colour is carried over, so the clone's Width starts at 0 until it is
            // assigned.
            return new SankeyPipeStyleLayer(_color);
        }

        public Color GetColor(PipeStyle p, bool selected)
        {
            if (selected)
                return Color.FromArgb(247, 179, 9);
            return _color;
        }

        public float GetWidth(PipeStyle p, bool selected)
        {
            return Width;
        }
        #endregion

        public SankeyPipeStyleLayer(Color c)
        {
            _color = c;
        }
    }
}
