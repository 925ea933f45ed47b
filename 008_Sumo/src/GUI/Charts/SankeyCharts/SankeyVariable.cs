/*
 * Describes one variable shown in the Sankey chart and its legend row: symbol, fill color, unit
 * conversion, display name and number formatter, plus the legend rectangles and visibility state
 * that ILegendRow exposes.
 */
using Sumo.Support.Conversion;
using System.Drawing;

namespace Sumo.GUI.Charts.SankeyCharts
{
    class SankeyVariable : ILegendRow
    {
        public string Symbol;
        public Color Color;
        public UnitConverter.Conversion UnitConversion { get; set; }
        public string FormattedName { get; set; }
        public DecimalFormatter Formatter;
        public bool Visible { get; set; }
        public System.Drawing.RectangleF LegendPosition { get; set; }
        public System.Drawing.RectangleF LegendCheckbox { get; set; }
        public System.Drawing.RectangleF LegendSwitchbox { get; set; }
        public bool DrawCheckBox { get; set; }
        /// <summary>
        /// Always false for this type, whatever the other settings.
        /// </summary>
        public bool IsRight { get { return false; } }

        /// <summary>
        /// A new variable starts visible with its legend checkbox drawn; the formatter is built
        /// from the given decimal count.
        /// </summary>
        public SankeyVariable(string symbol, Color color, UnitConverter.Conversion conv, string formattedname, int decimals)
        {
            Symbol = symbol;
            Color = color;
            UnitConversion = conv;
            FormattedName = formattedname;
            Visible = true;
            DrawCheckBox = true;
            Formatter = new DecimalFormatter(decimals);
        }

        /// <summary>
        /// Fills the given rectangle with the variable's color as its legend swatch; the brush is
        /// disposed as soon as the fill is done.
        /// </summary>
        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            using (SolidBrush brush = new SolidBrush(Color)) { gr.FillRectangle(brush, x, y, w, h); }
        }
    }
}
