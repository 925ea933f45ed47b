/*
 * Describes one row for DyVerticalLayout: controls placed side by side, a height, a left indent
 * and whether the row stacks from the top or sits in the bottom group.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Creates sub-blocks in vertical layout
    /// </summary>
    class DyLayoutRow
    {
        /// <summary>
        /// Each constructor stores the same settings and differs only in how the row's controls are
        /// supplied.
        /// </summary>
        public DyLayoutRow(Control c, int unscaledHeight, bool fromtop = true, int indentFromLeft = 0)
        {
            UnscaledHeight = unscaledHeight;
            Controls.Add(c);
            FromTop = fromtop;
            IndentFromLeft = indentFromLeft;
        }
        public DyLayoutRow(Control c1, Control c2, int unscaledHeight, bool fromtop = true, int indentFromLeft = 0)
        {
            UnscaledHeight = unscaledHeight;
            Controls.Add(c1);
            Controls.Add(c2);
            FromTop = fromtop;
            IndentFromLeft = indentFromLeft;
        }

        /// <summary>
        /// The array may repeat one control in adjacent slots; DyVerticalLayout then stretches that
        /// control across all of those slots.
        /// </summary>
        public DyLayoutRow(Control[] c, int unscaledHeight, bool fromtop = true, int indentFromLeft = 0)
        {
            UnscaledHeight = unscaledHeight;
            Controls.AddRange(c);
            FromTop = fromtop;
            IndentFromLeft = indentFromLeft;
        }

        /// <summary>
        /// UnscaledHeight and IndentFromLeft are multiplied by DPI.DPIScale at layout time; FromTop
        /// decides whether the row joins the top-stacked or bottom-anchored group.
        /// </summary>
        public int UnscaledHeight { get; set; }        
        public List<Control> Controls { get; private set; } = new List<Control>();
        public bool FromTop { get; set; }
        public int IndentFromLeft { get; set; }
    }    
}
