/*
 * A layer with no state of its own: its colour comes from the style's Values and its width from
 * the selection state alone.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    class LiquidPipeStyleLayer : IPipeStyleLayer
    {
        #region interface methods

        public IPipeStyleLayer Clone()
        {
            return new LiquidPipeStyleLayer();
        }

        public Color GetColor(PipeStyle p, bool selected)
        {
            // The palette colour is used only when the style holds a PipeVar entry; otherwise the
            // default colour is returned.
            if (p.Values.ContainsKey(PipeColorPalette.PipeVar) == true)
                return PipeColorPalette.GetColorFromXTSS(p.Values[PipeColorPalette.PipeVar]);
            else
                return PipeColorPalette.DefaultColor;
        }

        public float GetWidth(PipeStyle p, bool selected)
        {
            // The width doubles from 5 to 10 when the pipe is selected.
            return (selected == true ? 10 : 5);
        }

        #endregion
    }

}
