/*
 * Builds a style with the palette's default color as read at construction, an arrowhead at the
 * input end, white grab points and one liquid layer.
 */
using System.Drawing;

namespace Sumo.Logic.Plants
{
    internal class LiquidPipeStyle : PipeStyle
    {
        public LiquidPipeStyle(string name)
            : base(name)
        {
            this.DefaultColor = PipeColorPalette.DefaultColor;
            this._pn.Color = PipeColorPalette.DefaultColor;
            this._drawArrow = true;
            this._grabColor = Color.White;
            this._layers.Add(new LiquidPipeStyleLayer());
        }
    }
}
