/*
 * A ListBox that draws its own items, so each row can be bold or recoloured on request and long
 * text is cut with an ellipsis to fit the row width. For every item drawn it raises IsBoldItem
 * with the item index, not bold and ForeColor as defaults, then uses whatever Bold and Color the
 * handlers leave in the arguments.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using System;
using System.Drawing;

namespace Sumo.GUI.Basic.CategoryViewers
{
    internal class DyListBox:System.Windows.Forms.ListBox
    {
        public Font BoldFont;

        public Event<BoldItemEventArgs> IsBoldItem = new Event<BoldItemEventArgs>(true);

        public DyListBox()
            : base()
        {
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.DrawItem += DyListBox_DrawItem;
            // Built from the font at construction time; later changes to Font do not update it.
            BoldFont = new Font(Font, FontStyle.Bold);
        }

        private void DyListBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Skips draw calls that carry no valid item, such as index -1.
            if (e.Index < 0 || e.Index >= this.Items.Count) return;

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            var fonttouse = Font;
            var args = new BoldItemEventArgs(e.Index,false,ForeColor);
            if (IsBoldItem != null)
            {
                IsBoldItem.Invoke(this, args);
                if (args.Bold) fonttouse = BoldFont;
            }
            if (e.State.HasFlag(System.Windows.Forms.DrawItemState.Selected))
            {
                e.Graphics.FillRectangle(SumoSettings.CategoryViewerColors.Br_SelectedBack,e.Bounds);
            }
            else
            {
                e.DrawBackground();
            }

            // The brush is shared, so its colour is set just before each item is drawn.
            SumoSettings.CommonColors.Common_Brush.Color = args.Color;

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            // Cuts the text to the row width and ends it with an ellipsis, so long entries do not
            // run past the edge.
            String o = DConv.LimitLength(e.Graphics,fonttouse,this.Items[e.Index].ToString(),e.Bounds.Width,"…");
            e.Graphics.DrawString(o, fonttouse, SumoSettings.CommonColors.Common_Brush, e.Bounds, sf);
        }
    }
}
