/*
 * Contract for one chart legend row. It exposes a name, a visibility flag and a Conversion, the
 * nested type brought in by the static using. It draws its style into a given box and stores
 * rectangles for its position, checkbox and switchbox.
 */
using static Sumo.Support.Conversion.UnitConverter;
using System.Drawing;

namespace Sumo.GUI.Charts
{
    interface ILegendRow
    {
        Conversion UnitConversion { get; }
        string FormattedName { get; }
        bool Visible { get; }
        void DrawStyle(Graphics gr, float x, float y, float w, float h);

        RectangleF LegendPosition { get; set; }
        RectangleF LegendCheckbox { get; set; }
        RectangleF LegendSwitchbox { get; set; }
        bool DrawCheckBox { get; }
        bool IsRight { get; }
    }
}
