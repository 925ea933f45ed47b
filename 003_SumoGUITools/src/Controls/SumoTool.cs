/*
 * A control that fills its parent and passes painting, resizing and button presses to a
 * replaceable ISumoToolState. Each paint draws the background, clears the registered buttons, and
 * lets the state draw and register its buttons through RegisterButton; the control then outlines
 * selected and hovered buttons. A click looks up the button under the cursor and passes its code
 * to the state. A 50 ms timer, started on Load, moves the shown progress toward Progress and
 * repaints while animating, while progress is moving, or when hover status changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using SumoGUITools.LightControls;
///-----------------------------------------------------///
#nullable enable
namespace SumoGUITools.Controls
{
    public class SumoTool : UserControl
    {
        private Point _mpos = new Point(0, 0);

        /// <summary>
        /// Target progress, marked volatile so another thread can write it; ShowProgress trails it
        /// in steps.
        /// </summary>
        public volatile float Progress;

        public float ShowProgress { get; set; }

        public float MaxProgressStep { get; set; } = 5;

        /// <summary>
        /// Buttons registered during the last paint; they define the clickable and hover areas
        /// until the next paint.
        /// </summary>
        private RegisteredButtonCollection _regbuttons = new RegisteredButtonCollection(10);

        private ISumoToolState? _state;

        public bool Animated { get; set; }

        /// <summary>
        /// Set while painting, so a nested paint throws instead of re-entering.
        /// </summary>
        private bool _redrawing;

        private IContainer? components = null;
        private System.Windows.Forms.Timer tm;

        /// <summary>
        /// Calls Leave on the old state and Enter on the new one, then repaints; either state may
        /// be null.
        /// </summary>
        public ISumoToolState? State
        {
            get => this._state; set
            {
                this._state?.Leave(this);
                this._state = value;
                this._state?.Enter(this);
                this.Refresh();
            }
        }

        public SumoTool()
        {
            InitializeComponent();

            this.Dock = DockStyle.Fill;

            this.DoubleBuffered = true;
        }



        /// <summary>
        /// Centres the form in the primary screen's working area, with a client width of half the
        /// working width and a client height of two thirds of that, plus the border size. Example:
        /// a working width of 1920 gives a 960×640 client area.
        /// </summary>
        public static void Init(Form form)
        {
            var size = Screen.PrimaryScreen.WorkingArea;
            int pixel = size.Width / 2;

            form.Left = size.Left + (size.Width - pixel) / 2;
            form.Top = size.Top + (size.Height - pixel) / 2;

            var add_w = form.Width - form.ClientRectangle.Width;
            var add_h = form.Height - form.ClientRectangle.Height;

            form.Width = pixel + add_w;
            form.Height = pixel * 2 / 3 + add_h;
        }

        private void SumoTool_Paint(object sender, PaintEventArgs e)
        {
            if (_redrawing)
            {
                throw new Exception("Nested Paint");
            }

            this._redrawing = true;
            try
            {
                e.Graphics.DrawImage(GUIUtility.GetBitmap("background", GUIUtility.Background, this.ClientRectangle.Width, this.ClientRectangle.Height), 0, 0);

                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Cleared before the state paints, so only buttons registered in this pass stay
                // active.
                this._regbuttons.Clear();

                this._state?.Paint(this, e);

                for (int i = 0; i < this._regbuttons.Size; i++)
                {
                    RegisteredButton rb = this._regbuttons[i];

                    if (rb.Selected)
                    {
                        e.Graphics.DrawRectangle(ColorTheme.Selected, rb.Left, rb.Top, rb.Width, rb.Height);
                    }

                    // The Hovered flag is stored so the timer can spot hover changes without
                    // repainting.
                    if (rb.Contains(_mpos.X, _mpos.Y))
                    {
                        rb.Hovered = true;
                        e.Graphics.DrawRectangle(ColorTheme.Hovered, rb.Left, rb.Top, rb.Width, rb.Height);
                    }
                    else
                    {
                        rb.Hovered = false;
                    }
                }

            }
            finally
            {
                this._redrawing = false;
            }
        }

        public void RegisterButton(string str, float left, float top, float width, float height, bool selected = false)
        {
            this._regbuttons.Add(str, left, top, width, height, selected);
        }



        private void SumoTool_MouseMove(object sender, MouseEventArgs e)
        {
            this._mpos = e.Location;
        }

        private void SumoTool_MouseLeave(object sender, EventArgs e)
        {
            // Moves the remembered cursor far outside the control, so no button counts as hovered.
            this._mpos = new Point(-999, -999);
        }

        private void SumoTool_MouseClick(object sender, MouseEventArgs e)
        {
            this._mpos = e.Location;


            var found = this._regbuttons.GetButtonAtPosition(this._mpos);

            if (found != null)
            {
                this._state.ButtonPressed(this, found.Code);
            }
        }

        /// <summary>
        /// ShowProgress rises by at most MaxProgressStep per tick and jumps straight down when
        /// Progress is lower. Example: from 0 toward 12 with step 5 it goes 5, 10, 12. The step
        /// happens even while the control is hidden.
        /// </summary>
        private void tm_Tick(object sender, EventArgs e)
        {
            float last = this.ShowProgress;
            this.ShowProgress = this.ShowProgress < this.Progress - this.MaxProgressStep ? this.ShowProgress + this.MaxProgressStep : this.Progress;

            if (!this.Visible)
            {
                return;
            }


            if (this.Animated || last != this.ShowProgress)
            {
                this.Refresh();
                return;
            }

            // Otherwise repaints only when some button's hover state differs from what the last
            // paint recorded.
            bool rf = false;
            for (int i = 0; i < this._regbuttons.Size; i++)
            {
                RegisteredButton rb = this._regbuttons[i];

                if (rb.Contains(this._mpos.X, this._mpos.Y) != rb.Hovered)
                {
                    rf = true;
                    break;
                }
            }

            if (rf)
            {
                this.Refresh();
            }
        }

        private void SumoTool_Resize(object sender, EventArgs e)
        {
            this._state?.Resize(this);
        }

        private void SumoTool_Load(object sender, EventArgs e)
        {
            tm.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tm = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.tm.Interval = 50;
            this.tm.Tick += new EventHandler(this.tm_Tick);
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Name = "SumoTool";
            this.Load += new EventHandler(this.SumoTool_Load);
            this.Paint += new PaintEventHandler(this.SumoTool_Paint);
            this.MouseClick += new MouseEventHandler(this.SumoTool_MouseClick);
            this.MouseLeave += new EventHandler(this.SumoTool_MouseLeave);
            this.MouseMove += new MouseEventHandler(this.SumoTool_MouseMove);
            this.Resize += new EventHandler(this.SumoTool_Resize);
            this.ResumeLayout(false);
        }
    }
}
