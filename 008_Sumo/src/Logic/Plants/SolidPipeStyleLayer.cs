/*
 * A layer with a fixed colour and base width, where selection doubles only the width. Clone copies
 * both values, so the copy draws the same way.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    class SolidPipeStyleLayer : IPipeStyleLayer
    {
        #region member variables
        Color _color;
        float _width;
        #endregion
        #region interface methods

        public Color GetColor(PipeStyle p, bool selected)
        {
            return _color;
        }

        public float GetWidth(PipeStyle p, bool selected)
        { 
            // For example, a base width of 7 is drawn at 14 when selected. The colour stays the
            // same in both states.
            if(selected == false)
                return _width;
            else
                return 2 * _width;
        }

        public IPipeStyleLayer Clone()
        {
            return new SolidPipeStyleLayer(_color, _width);
        }

        #endregion
        #region Plumbing

        public SolidPipeStyleLayer(Color c, float w)
        {
            _color = c;
            _width = w;
        }

        #endregion
    }
}
