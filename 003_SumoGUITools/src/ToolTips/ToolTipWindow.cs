/*
 * Creates one borderless topmost form on first use and reuses it for every tip. ShowToolTip sets
 * the text, resizes the form, turns the hot area into screen coordinates, places the form beside
 * the cursor and shows it without taking focus. After that, a 100 ms timer moves the form with the
 * cursor and hides it once the cursor leaves the stored area. Every call that goes through Form
 * creates the window if needed, while IsVisible and HideToolTip never do.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools;

namespace Sumo.GUI.Basic.ToolTips
{
    /// <summary>
    /// The one tooltip window of the program. The area (left, top, right, bottom) and the mouse
    /// position (mx, my) are in the coordinates of the caller's control; the control's screen
    /// origin is the cursor position less (mx, my). The tip follows the cursor and hides itself
    /// once the cursor leaves the area.
    /// </summary>
    public static class ToolTipWindow
    {
        /// <summary>
        /// Shows the screen area of the tip in its text.
        /// </summary>
        public static bool debugArea;

        private static TipForm _form;

        private static TipForm Form => _form ?? (_form = new TipForm());

        public static bool IsVisible => _form != null && _form.Visible;

        /// <summary>
        /// The defaults make a 10-pixel square around the cursor. With the cursor at (500,300), the
        /// area runs from (495,295) to (505,305).
        /// </summary>
        public static void ShowToolTip(string title, string text, int left = -5, int top = -5, int right = 5, int bottom = 5, int mx = 0, int my = 0)
        {
            UpdateToolTip(title, text);
            UpdateToolTipPosition(left, top, right, bottom, mx, my);
            // Relayout has already set the new size, so Follow keeps the whole tip inside the
            // screen.
            Form.Follow();
            if (!Form.Visible)
            {
                Form.Show();
            }
        }

        public static void UpdateToolTip(string title, string text)
        {
            Form.Title = title ?? "";
            Form.Content = text ?? "";
            Form.Relayout();
        }

        public static void UpdateToolTipPosition(int left, int top, int right, int bottom, int mx, int my)
        {
            Point cur = Cursor.Position;
            // Example: the cursor is at (500,300) and the mouse is at (40,10) in the control, so
            // the control's origin is (460,290). An area of (0,0,100,20) then becomes (460,290) to
            // (560,310) on screen.
            Form.Area = Rectangle.FromLTRB(cur.X - mx + left, cur.Y - my + top, cur.X - mx + right, cur.Y - my + bottom);
            Form.Relayout();
        }

        public static void HideToolTip()
        {
            _form?.Hide();
        }

        private class TipForm : System.Windows.Forms.Form
        {
            public string Title = "";
            public string Content = "";
            public Rectangle Area;
            /// <summary>
            /// This is the Windows Forms timer, so it ticks on the UI thread. It runs for the
            /// form's whole life, and Tm_Tick skips the ticks that come while the form is hidden.
            /// </summary>
            private readonly Timer _tm = new Timer();
            private const int Pad = 4;

            public TipForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                TopMost = true;
                StartPosition = FormStartPosition.Manual;
                BackColor = Color.FromArgb(255, 255, 225);
                DoubleBuffered = true;
                _tm.Interval = 100;
                _tm.Tick += Tm_Tick;
                _tm.Start();
            }

            protected override bool ShowWithoutActivation => true;

            private string ShownText => debugArea ? Content + Environment.NewLine + Area : Content;

            /// <summary>
            /// Each read creates a new Font, so every caller wraps it in using.
            /// </summary>
            private Font TitleFont => new Font(GUIUtility.DefaultFont, FontStyle.Bold);

            public void Relayout()
            {
                using (Graphics gr = CreateGraphics())
                using (Font tf = TitleFont)
                {
                    SizeF t = Title == "" ? SizeF.Empty : gr.MeasureString(Title, tf);
                    SizeF c = gr.MeasureString(ShownText, GUIUtility.DefaultFont);
                    // The width is the wider of the two texts and the heights add up, plus 4
                    // pixels on each side. A title of 80x15 over text of 120x30 gives 128x53.
                    Size = new Size((int)Math.Ceiling(Math.Max(t.Width, c.Width)) + 2 * Pad, (int)Math.Ceiling(t.Height + c.Height) + 2 * Pad);
                }
                Invalidate();
            }

            /// <summary>
            /// Puts the tip below and right of the cursor, inside the screen's working area.
            /// </summary>
            public void Follow()
            {
                Point cur = Cursor.Position;
                Rectangle wa = Screen.FromPoint(cur).WorkingArea;
                // Near an edge the tip is pushed back inside the screen. With the cursor at x
                // 1900, a working area ending at 1920 and a width of 128, x becomes min(1916,
                // 1792) = 1792.
                Location = new Point(Math.Max(wa.Left, Math.Min(cur.X + 16, wa.Right - Width)), Math.Max(wa.Top, Math.Min(cur.Y + 16, wa.Bottom - Height)));
            }

            private void Tm_Tick(object sender, EventArgs e)
            {
                if (!Visible)
                {
                    return;
                }
                // Area is in screen coordinates, so it compares directly with the cursor; the
                // right and bottom edges count as outside.
                if (Area.Contains(Cursor.Position))
                {
                    Follow();
                }
                else
                {
                    Hide();
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
                float y = Pad;
                if (Title != "")
                {
                    using (Font tf = TitleFont)
                    {
                        e.Graphics.DrawString(Title, tf, Brushes.Black, Pad, y);
                        // The content starts just below the measured height of the title.
                        y += e.Graphics.MeasureString(Title, tf).Height;
                    }
                }
                e.Graphics.DrawString(ShownText, GUIUtility.DefaultFont, Brushes.Black, Pad, y);
            }
        }
    }
}
