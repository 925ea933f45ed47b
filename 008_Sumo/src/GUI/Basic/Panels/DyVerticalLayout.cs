/*
 * Stacks rows of controls vertically inside a scroll area, filling each row's width evenly among
 * its visible controls. UpdateLayout first measures the visible rows and decides whether a
 * vertical scroll bar is needed. It then places top-anchored rows downward from the scroll offset
 * and pushes bottom-anchored rows against the lower edge. Paddings are applied unscaled, while row
 * heights and indents are scaled by DPI.DPIScale.
 */
using System.Drawing;
using System.Windows.Forms;

using Sumo.Support.DataManipulation;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// Summary description for DyVerticalLayout.
	/// </summary>
	internal class DyVerticalLayout:DyScrollArea
	{
        /// <summary>
        /// Rows in display order; UpdateLayout reads it on each call, so changes take effect only
        /// at the next call.
        /// </summary>
        public System.Collections.Generic.List<DyLayoutRow> Rows { get; private set; }

		/// <summary>
		/// Create a layout area
		/// </summary>
		public DyVerticalLayout()
		{
            Rows = new System.Collections.Generic.List<DyLayoutRow>();
      
            // These paddings are plain pixels: the left and right margins, plus the gap between
            // rows and between controls within a row.
            LayoutPaddingBetween = 5;
            LayoutPaddingLeft = 5;
            LayoutPaddingRight = 5;

            this.SetAutoScrollMargin(0, LayoutPaddingBetween); 

            AutoVertical = false;
            AutoHorizontal = false;
		}

        public int LayoutPaddingLeft { get; set; }
        public int LayoutPaddingRight { get; set; }
        public int LayoutPaddingBetween { get; set; }

      		
        public void UpdateLayout()
        {
            SuspendLayout();

            // Starting above zero by the scroll value makes every row move up as the view scrolls
            // down.
            int top = -AutoVerticalVal + this.LayoutPaddingRight;
            // Each group starts with one gap and gains a scaled height plus a gap per visible row;
            // the two sums give the total content height.
            int topPadding = this.LayoutPaddingBetween;
            int bottomPadding = this.LayoutPaddingBetween;            

            //first, we undock all children
            //after that we add rows which have a visible control to list
            System.Collections.Generic.List<DyLayoutRow> rows = new System.Collections.Generic.List<DyLayoutRow>();
            foreach (DyLayoutRow row in Rows)
            {
                bool visible = false;
                foreach (Control c in row.Controls) 
                { 
                    // Docked controls ignore explicit Location and Size, so every control is
                    // undocked before it is positioned.
                    c.Dock = DockStyle.None; 
                    visible |= c.Visible;                    
                }

                // Rows without any visible control are skipped entirely, which also guarantees at
                // least one visible control per kept row, so the width division below never
                // divides by zero.
                if (!visible) continue;

                rows.Add(row);
                if (row.FromTop)
                {                    
                    topPadding += (int)(row.UnscaledHeight * DPI.DPIScale) + this.LayoutPaddingBetween;
                }
                else
                {
                    bottomPadding += (int)(row.UnscaledHeight * DPI.DPIScale) + this.LayoutPaddingBetween;
                }
            }

            int totalheight = bottomPadding + topPadding;

            bool top1 = true;

            int width;

            //now control if there is scrolling needed
            if (totalheight > this.ClientRectangle.Height)
            {
                //vscrollbar is needed
                VerticalScrollBar.PreferredMaximum = totalheight - this.ClientRectangle.Height;               
                // The scroll range is the height that overflows the client area, and the row width
                // shrinks by the scroll bar's width so nothing sits under it.
                VerticalScrollBar.Visible = true;
                width = this.ClientRectangle.Width - VerticalScrollBar.Width;
            }
            else //hide vscrollbar
            {
                VerticalScrollBar.Visible = false;
                width = this.ClientRectangle.Width;
            }                            

            foreach (DyLayoutRow row in rows)
            {
                //get visible controls
                int count = 0;
                for (int i = 0; i < row.Controls.Count; i++)
                {
                    if (row.Controls[i].Visible) count++;
                }

                // Example: width 300, paddings 5, count 3 and no indent give (300 - 5 - 5 - 2*5) /
                // 3 = 93 pixels per slot; hidden controls leave no slot.
                int w = (width - LayoutPaddingLeft - this.LayoutPaddingRight - (count - 1) * this.LayoutPaddingBetween - (int)(row.IndentFromLeft * DPI.DPIScale)) / count;
                int left = LayoutPaddingLeft + (int)(row.IndentFromLeft * DPI.DPIScale);
                //if this row is from bottom and is the last row and the heights do not fit, we
                //alter the start of the row so that the rows fit (with scrollbar will probably be better)
                if (top1 && (!row.FromTop))
                {
                    // This applies where the first bottom row follows the top rows, or starts the
                    // list. top is pushed down so the bottom group ends at the lower edge, but it
                    // is never pulled up. If the top rows already pass that point, the bottom rows
                    // simply follow them.
                    if (top < this.ClientRectangle.Height - bottomPadding)
                    {
                        top = this.ClientRectangle.Height - bottomPadding;
                    }
                }
                
                //set positions of controls
                for (int i = 0; i < row.Controls.Count; i++)
                {
                    if (row.Controls[i].Visible)
                    {
                        // Adjacent repeats of the same control form one group. Example: two equal
                        // slots with w 93 give 2*93 + 5 = 191 wide, and left then advances past
                        // the whole group.
                        int start = i;
                        //determine group length
                        while ((i < row.Controls.Count - 1) && (row.Controls[start] == row.Controls[i + 1])) i++;                        

                        row.Controls[start].Location = new System.Drawing.Point(left, top);                        
                        row.Controls[start].Size = new Size((i - start + 1) * w + (i - start) * this.LayoutPaddingBetween, (int)(row.UnscaledHeight * DPI.DPIScale));                        
                        left += row.Controls[start].Width + this.LayoutPaddingBetween;
                    }
                }

                //move top position
                top += (int)(row.UnscaledHeight * DPI.DPIScale) + this.LayoutPaddingBetween;
                // Records whether the row just placed was top-anchored, so the bottom-alignment
                // jump happens only at a top-to-bottom transition.
                top1 = row.FromTop;
            }

            this.ResumeLayout(false);
            // Scroll bar state is refreshed after layout resumes, so it reflects the final
            // positions.
            this.UpdateScrollbar();
        }
    }
}
