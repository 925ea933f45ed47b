using System;
using System.Collections.Generic;
using System.Drawing;
using static Sumo.GSE;
using Sumo.Support.DataManipulation;
using SumoGUITools;

namespace Sumo.GUI.Charts
{
    /// <summary>
    /// This class provides a legend structure for a ChartControl. 
    /// </summary>
    internal class Legend
    {
        /// <summary>
        /// The shared static brush and pen are recoloured during Paint, so only one paint may use
        /// them at a time.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(Color.White);

        private static Pen _pn = new Pen(Color.Black);

        /// <summary>
        /// Weither the legend is open or closed. If it is closed, it only shows a triangle pointing down. The button area is defined by <see cref="P:Sumo.GUI.Charts.Legend.OpenClose" />.
        /// </summary>
        public bool Open { get; set; } = true;

        /// <summary>
        /// Returns the button area.
        /// </summary>
        public RectangleF OpenClose { get; private set; }

        /// <summary>
        /// This method is called by the Legend class to get all Legend rows that should be displayed. This can be a list of <see cref="T:Sumo.GUI.Charts.Timeplot" />s or <see cref="T:Sumo.GUI.Charts.Histogram" />s.
        /// </summary>
        public Func<List<ILegendRow>> GetRows { get; private set; }

        /// <summary>
        /// Creates a Legend instance.
        /// </summary>
        /// <param name="rows">The function used to get the Legend rows being displayed.</param>
        public Legend(Func<List<ILegendRow>> rows)
        {
            GetRows = rows;
        }

        /// <summary>
        /// Computes the size of the legend and its button.
        /// </summary>
        public SizeF Size(Graphics gr, List<ILegendRow> rows = null)
        {
            // A closed legend takes no space; Paint then draws only the button.
            if (!Open)
            {
                return new Size(0, 0);
            }
            if (rows == null)
            {
                rows = GetRows();
            }
            SizeF result = new SizeF(0f, 0f);
            foreach (ILegendRow row in rows)
            {
                // A unit of "?" means no unit is shown. This text must match the one built in
                // Paint so measured and painted widths agree.
                string text = ((row.UnitConversion.CurrentUnit == "?") ? row.FormattedName : string.Format("{0} ({1})", row.FormattedName, row.UnitConversion.CurrentUnit));
                SizeF sizeF = gr.MeasureString(text, GUIUtility.DefaultFont);
                // Each row takes 1.5 line heights, the same step Paint uses.
                result.Height += 1.5f * sizeF.Height;
                // Three line heights for checkbox, style swatch and gaps, plus the text. With a
                // height of 16 and text 100 wide: 16*2 + 100 + 16 = 148.
                int num = (int)(sizeF.Height * 2f + sizeF.Width + sizeF.Height);
                if ((float)num > result.Width)
                {
                    result.Width = num;
                }
            }
            // One more line height on the right leaves room for the open/close button, e.g. 148 +
            // 16 = 164.
            result.Width += gr.MeasureString("F", GUIUtility.DefaultFont).Height;
            return result;
        }

        /// <summary>
        /// This method paints the legend so that it starts at the left coordinate (aligned left). 
        /// </summary>
        /// <param name="gr">The Graphics object that should be used for painting.</param>
        /// <param name="left">The X-coordinate of the start of the legend.</param>
        /// <param name="top">The Y-coordinate of the start of the legend.</param>
        /// <param name="drawButton">Whether the Button that opens and closes the legend should be drawn.</param>
        public void PaintFromLeft(Graphics gr, float left, float top, bool drawButton = true)
        {
            // Rows are fetched once and passed to both Size and Paint, so measuring and painting
            // use the same list.
            List<ILegendRow> list = GetRows();
            SizeF size = Size(gr, list);
            Paint(gr, left, top, size, list, drawButton);
        }

        /// <summary>
        /// This method paints the legend so that it ends at the right coordinate (aligned right). 
        /// </summary>
        /// <param name="gr">The Graphics object that should be used for painting.</param>
        /// <param name="right">The X-coordinate of the end of the legend.</param>
        /// <param name="top">The Y-coordinate of the start of the legend.</param>
        /// <param name="drawButton">Whether the Button that opens and closes the legend should be drawn.</param>
        public void PaintFromRight(Graphics gr, float right, float top, bool drawButton = true)
        {
            List<ILegendRow> list = GetRows();
            SizeF size = Size(gr, list);
            // When closed the size is zero, so the button ends up one line height left of right.
            Paint(gr, right - size.Width, top, size, list, drawButton);
        }

        /// <summary>
        /// This method paints the legend so that it starts at the specified coordinates.
        /// </summary>
        /// <param name="gr">The Graphics object that should be used for painting.</param>
        /// <param name="X">The X-coordinate of the start of the legend.</param>
        /// <param name="Y">The Y-coordinate of the start of the legend.</param>
        /// <param name="size">The size of the complete legend.</param>
        /// <param name="rows">All rows of the legend.</param>
        /// <param name="drawButton">Whether the Button that opens and closes the legend should be drawn.</param>
        public void Paint(Graphics gr, float X, float Y, SizeF size, List<ILegendRow> rows, bool drawButton = true)
        {
            float num = Y;
            SizeF size2 = size;
            // The height of "F" in the default font sets every row dimension: checkbox square,
            // swatch, text offset and row step.
            SizeF sizeF = gr.MeasureString("F", GUIUtility.DefaultFont);
            float height = sizeF.Height;
            if (!Open)
            {
                if (drawButton)
                {
                    gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.LegendDown, sizeF.Height, sizeF.Height), X + size2.Width - sizeF.Height, 0f);
                }
                OpenClose = new RectangleF(X + size2.Width - sizeF.Height, 0f, sizeF.Height, sizeF.Height);
                foreach (ILegendRow row in rows)
                {
                    // Hit areas are reset to empty, so no row keeps an area from an earlier open
                    // paint.
                    row.LegendPosition = default(RectangleF);
                    row.LegendCheckbox = default(RectangleF);
                }
                return;
            }
            // Background first, then the brush is switched to black for the row text.
            _br.Color = SumoSettings.CommonColors.Col_Back;
            gr.FillRectangle(_br, X, Y, size2.Width, size2.Height);
            _br.Color = SumoSettings.CommonColors.Col_Black;
            foreach (ILegendRow row2 in rows)
            {
                if (row2.DrawCheckBox)
                {
                    gr.DrawRectangle(_pn, (int)X, (int)num, (int)height, (int)height);
                    if (row2.Visible)
                    {
                        // The two strokes form a tick inside the box, using points at fixed
                        // fractions of the line height.
                        gr.DrawLine(_pn, X + sizeF.Height * 0.2f, num + sizeF.Height * 0.5f, X + sizeF.Height * 0.4f, num + sizeF.Height * 0.8f);
                        gr.DrawLine(_pn, X + sizeF.Height * 0.8f, num + sizeF.Height * 0.2f, X + sizeF.Height * 0.4f, num + sizeF.Height * 0.8f);
                    }
                }
                // Swatch starts at 1.5 line heights, one line height wide; text starts at 3 line
                // heights, matching the width computed in Size.
                row2.DrawStyle(gr, X + height * 1.5f, num, height, height);
                string text = ((row2.UnitConversion.CurrentUnit == "?") ? row2.FormattedName : string.Format("{0} ({1})", row2.FormattedName, row2.UnitConversion.CurrentUnit));
                gr.DrawString(text, GUIUtility.DefaultFont, _br, X + 3f * height, num);
                // Hit area spans the full legend width but only 1.2 line heights, so the space
                // between rows, which are 1.5 apart, belongs to none.
                row2.LegendPosition = new RectangleF(X, num, size2.Width, sizeF.Height * 1.2f);
                row2.LegendCheckbox = new RectangleF(X, num, sizeF.Height, sizeF.Height);
                num += height * 1.5f;
            }
            OpenClose = new RectangleF(X + size2.Width - sizeF.Height, 0f, sizeF.Height, sizeF.Height);
            if (drawButton)
            {
                gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.LegendUp, sizeF.Height, sizeF.Height), OpenClose.Left, OpenClose.Top);
            }
        }
    }
}
