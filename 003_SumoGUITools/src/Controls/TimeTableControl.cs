/*
 * Wraps a TimeTable in a double-buffered control with a right-docked DyScrollBar. Painting passes
 * the scroll value to the table as a negative vertical offset, then sets the bar's range from the
 * size the table reports. Mouse and key input reaches the table only once it has a Source, and a
 * true result from the table triggers a repaint. Disposing the control disposes the table as well.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools.LightControls;
using SumoGUITools.Support;

namespace SumoGUITools.Controls
{
    /// <summary>
    /// Hosts a TimeTable with a vertical scrollbar and hands it the control's paint, mouse and
    /// keys.
    /// </summary>
    public class TimeTableControl : UserControl
    {
        public TimeTable Table { get; } = new TimeTable();

        public DyScrollBar VerticalScrollbar { get; } = new DyScrollBar();

        public TimeTableControl()
        {
            DoubleBuffered = true;
            BackColor = ColorTheme.BackColor;
            VerticalScrollbar.Vertical = true;
            VerticalScrollbar.Bounded = true;
            VerticalScrollbar.Dock = DockStyle.Right;
            VerticalScrollbar.Width = 20;
            VerticalScrollbar.AttachedToControl = this;
            // Every scroll repaints, and the new value reaches the table as its paint offset.
            VerticalScrollbar.ValueChanged.RegisterPermanent(VerticalScrollbar_ValueChanged);
            Controls.Add(VerticalScrollbar);
        }

        private void VerticalScrollbar_ValueChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The table gets the client area less the scrollbar's width and one pixel on the right
            // and bottom.
            var area = new RectangleF(0, 0, ClientRectangle.Width - VerticalScrollbar.Width - 1, ClientRectangle.Height - 1);
            Table.Paint(e.Graphics, new Vector2D(0, -VerticalScrollbar.Value), area);
            // As in SumoTreeView: the range is the content height beyond one screen.
            VerticalScrollbar.SmallChange = Table.ItemHeight;
            VerticalScrollbar.ViewArea = area.Height;
            // For example, content 1000 pixels high in a 300-pixel area gives a maximum of 700.
            // Content that fits gives 0.
            VerticalScrollbar.PreferredMaximum = Math.Max(0, Table.TotalSize.Height - area.Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus on a click lets the keys that follow reach ProcessCmdKey.
            Focus();
            if (Table.Source != null && Table.OnMouseDown(e))
            {
                Refresh();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Table.Source != null && Table.OnMouseMove(e))
            {
                Refresh();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (Table.Source != null && Table.OnMouseUp(e))
            {
                Refresh();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (Table.Source != null && Table.ProcessCmdKey(ref msg, keyData))
            {
                Refresh();
                // Returning true marks the key as handled, so it goes no further.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Table.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
