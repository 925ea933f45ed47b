/*
 * Measures and paints a collapsible chart legend with one row per entry: an optional visibility
 * checkbox, an optional left/right switch arrow, a style sample, and the name with its unit. Size
 * computes the box that Paint fills, and the PaintFrom helpers call Size first so the two stay in
 * step. While painting, it stores each row's LegendPosition, LegendCheckbox and LegendSwitchbox
 * and the legend's OpenClose rectangle so mouse handling can hit-test them later.
 */
using System.Drawing;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts
{
    internal class Legend<T> where T : ILegendRow 
    {
        #region Members
        /// <summary>
        /// Shared by every legend instance; Paint sets its colour before each fill or text draw.
        /// </summary>
        static SolidBrush _br = new SolidBrush(Color.White);
        static Pen _pn = new Pen(Color.Black);

        private bool _open = true;
        public bool Open { get { return _open; } set { _open = value; } }
        public bool HasLeftRightSwitch { get; set; }
        public RectangleF OpenClose { get; private set; }
        public ListInterface<ILegendRow, T> Rows { get; private set; }
        #endregion

        #region Public Functions
        public Legend(ListInterface<ILegendRow,T> rows)
        {
            Rows = rows;
        }
        /// <summary>
        /// Returns zero when closed. Each row adds 1.5 text heights, and its width is the text
        /// width plus three text heights for the leading cells. For example, a row measuring 100×13
        /// gives 139; the widest row wins. One letter height is then added, and one more with the
        /// switch, giving 152 or 165 if "F" also measures 13.
        /// </summary>
        public SizeF Size(Graphics gr)
        {
            if (!Open)
                return new Size (0, 0);
            SizeF res = new SizeF(0, 0);
            int i = 0;

            for (i = 0; i < Rows.Count; i++)
            {
                ILegendRow r = Rows[i];                
                // A unit of "?" is shown as no unit; Paint builds the same string, so the two must
                // change together.
                string msg = (r.UnitConversion.CurrentUnit == "?") ? r.FormattedName : string.Format("{0} ({1})", r.FormattedName, r.UnitConversion.CurrentUnit);
                SizeF s = gr.MeasureString(msg, SumoGUITools.GUIUtility.DefaultFont);
                res.Height += 1.5f * s.Height;
                int sz = (int)(s.Height * 2 + s.Width + s.Height);
                if (sz > res.Width)
                    res.Width = sz;
            }
            float ds = gr.MeasureString("F", SumoGUITools.GUIUtility.DefaultFont).Height;
            res.Width += ds;
            if (HasLeftRightSwitch)
                res.Width += ds;
            return res;
        }
        public void PaintFromLeft(Graphics gr, float left, float top, bool drawButton = true)
        {
            SizeF size = Size(gr);
            Paint(gr, left, top, size, drawButton);
        }
        public void PaintFromRight(Graphics gr, float right, float top, bool drawButton = true)
        {
            SizeF size = Size(gr);
            // Right-aligns by moving the left edge back by the measured width.
            Paint(gr, right - size.Width, top, size, drawButton);
        }
        public void Paint(Graphics gr, float X, float Y, SizeF size, bool drawButton = true)
        {
            float y = Y;

            SizeF s;
            int i, il;
            s = gr.MeasureString("F", SumoGUITools.GUIUtility.DefaultFont);
            float ds = s.Height;
            il = (int)ds;
            i = (int)X;
            // With the zero size that Size returns when closed, the button lands one letter height
            // left of X.
            if (!Open)
            {
                //closed: draw only the small square
                if (drawButton)
                    gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.LegendDown, s.Height, s.Height), X + size.Width - s.Height, 0);
                OpenClose = new RectangleF(X + size.Width - s.Height, 0, s.Height, s.Height);
                for (int k = 0; k < Rows.Count; k++)
                {
                    var r = Rows[k];
                    // Emptied rectangles make hit tests on hidden rows find nothing.
                    r.LegendPosition = new RectangleF();
                    r.LegendCheckbox = new RectangleF();
                    r.LegendSwitchbox = new RectangleF();
                }
            }
            else
            {
                //open : draw all legend-components...
                //leave a space for the switch-button

                //background
                _br.Color = SumoSettings.CommonColors.Col_Back;
                gr.FillRectangle(_br, X, Y, size.Width, size.Height);
                _br.Color = SumoSettings.CommonColors.Col_Black;
                // With the switch, the style sample and text move right by one cell to make room
                // for the arrow.
                float offset = HasLeftRightSwitch ? ds : 0;
                for (int k = 0; k < Rows.Count; k++)
                {
                    var r = Rows[k];
                    int ka = (int)y;
                    // Right-side rows swap the two leading cells, moving the checkbox to the
                    // second cell and the arrow to the first.
                    int iOffset = (r.IsRight && HasLeftRightSwitch) ? (int)ds : 0;
                    if (r.DrawCheckBox)
                    {
                        //checkbox
                        gr.DrawRectangle(_pn, i + iOffset, ka, il, il);
                        //first switchbox
                        if (HasLeftRightSwitch)
                        {
                            // For left rows the arrow tip is at 1.6 il with arms back at 1.4 il,
                            // pointing right. For right rows, with iOffset about il, the tip moves
                            // to 0.4 il and the arms to 0.6 il, so it points left in the first
                            // cell.
                            gr.DrawLine(_pn, i + ((float)il) * 1.6f - iOffset * 1.2f, ka + ((float)il) * 0.5f, i + ((float)il) * 1.4f - iOffset * 0.8f, ka + ((float)il) * 0.2f);
                            gr.DrawLine(_pn, i + ((float)il) * 1.6f - iOffset * 1.2f, ka + ((float)il) * 0.5f, i + ((float)il) * 1.4f - iOffset * 0.8f, ka + ((float)il) * 0.8f);
                        }

                        //if active: 2nd mark
                        if (r.Visible)
                        {
                            gr.DrawLine(_pn, +i + iOffset + ((float)il) * 0.2f, ka + ((float)il) * 0.5f, +i + iOffset + ((float)il) * 0.4f, ka + ((float)il) * 0.8f);
                            gr.DrawLine(_pn, +i + iOffset + ((float)il) * 0.8f, ka + ((float)il) * 0.2f, +i + iOffset + ((float)il) * 0.4f, ka + ((float)il) * 0.8f);
                        }
                    }
                    r.DrawStyle(gr, X + ds * 1.5f + offset, y, ds, ds);
                    string str = (r.UnitConversion.CurrentUnit == "?") ? r.FormattedName : string.Format("{0} ({1})", r.FormattedName, r.UnitConversion.CurrentUnit);
                    gr.DrawString(str, SumoGUITools.GUIUtility.DefaultFont, _br, X + 3 * ds + offset, y);
                    r.LegendPosition = new RectangleF(X, y, size.Width, ((float)s.Height) * 1.2f);
                    r.LegendCheckbox = new RectangleF(X + iOffset, y, s.Height, s.Height);
                    // The switchbox mirrors the checkbox: it sits in the second cell for left rows
                    // and the first cell for right rows.
                    r.LegendSwitchbox = HasLeftRightSwitch ? new RectangleF(X + ds - iOffset, y, ds, ds) : RectangleF.Empty;
                    // Uses the same row step as Size, so the rows fill the painted background
                    // exactly.
                    y += ds * 1.5f;
                }

                OpenClose = new RectangleF(X + size.Width - s.Height, 0, s.Height, s.Height);
                if (drawButton)
                    gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.LegendUp, s.Height, s.Height), OpenClose.Left, OpenClose.Top);
            }

        }
        #endregion
    }
}
