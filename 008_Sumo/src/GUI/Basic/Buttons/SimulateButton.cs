/*
 * Draws a single push button with an icon on the left and a label beside it, and shows a
 * translated tooltip after the cursor rests on it. The mouse handlers move State between normal,
 * hover, pressed and pressed-outside and set a matching BackColor, which repaints the background.
 * The Paint handler then draws the icon, the text, and a border whose pen depends on State. A
 * one-shot timer starts on entry when Tooltip is set and stops on leaving; its tick places the
 * tooltip at the cursor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    class SimulateButton : UserControl
    {
        public Image Icon { get; set; }
        public ButtonState State { get; private set; }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        public string Tooltip { get; set; }

        /// <summary>
        /// Delay timer for the tooltip; the constructor sets its interval from the popup delay
        /// setting.
        /// </summary>
        System.Windows.Forms.Timer _tm = new Timer();
        private System.ComponentModel.IContainer components = null;

        public SimulateButton ()
        {
            DoubleBuffered = true;
            this.State = ButtonState.Normal;

            InitializeComponent();

            _tm.Interval = SumoSettings.GUISettings.PopupDelay;
            _tm.Tick += _tm_Tick;
        }

        void _tm_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tooltip is shown once per entry rather than on every interval.
            _tm.Stop();

            var p = Control.MousePosition;
            // The tooltip is positioned in this control's client coordinates, with the control's
            // full size passed alongside.
            var client = this.PointToClient(p);
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate(Tooltip), 0, 0, Width, Height, client.X, client.Y);
        }

        #region Painting Functions

        private void SimulateButton_Load(object sender, EventArgs e)
        {
            // Runs the enabled-state logic once on load so the initial BackColor matches Enabled.
            SimulateButton_EnabledChanged(sender, e);
        }

        void SimulateButton_Paint (object sender, PaintEventArgs e)
        {
            float DPIRatio = 1;
            if (SumoSettings.GUISettings.DPIHandler != null)
                DPIRatio = SumoSettings.GUISettings.DPIHandler.DPIRatio;

            var gr = e.Graphics;

            float cmax = Height * 0.8f;
            float cmid = Height * 0.5f;
            // Vertical centre of the icon; cmid is the horizontal centre and can change below.
            float cmod = Height * 0.5f;

            gr.SmoothingMode = SmoothingMode.AntiAlias;
            gr.TextRenderingHint = TextRenderingHint.AntiAlias;

            if (Icon != null)
            {
                var ratio = DConv.ScaleItemToBox((float)Icon.Width, Icon.Height, cmax, cmax);
                var ratiow = Icon.Width * ratio;
                var ratioh = Icon.Height * ratio;
                var img = ImageCache.GetBitmap("SimulateButton", Icon, ratiow, ratioh);
                // With no text the icon is centred across the whole width (x 75 for a 150-wide
                // control) instead of in the left Height-wide square (x 20 for Height 40).
                if (string.IsNullOrEmpty(this.Text))
                    cmid = this.ClientRectangle.Width*0.5f;
                gr.DrawImage(img, cmid - ratiow / 2, cmod - ratioh / 2);
            }

            var sf = new StringFormat ();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;

            // The text starts after the icon square, at x Height with width Width minus Height.
            var textRect = new RectangleF (Height, 0, Width - Height, Height);
            gr.DrawString(this.Text, Font, SumoSettings.CommonColors.Br_Black, textRect, sf);

            // Normal draws no border; pressed uses the pressed pen, while hover and
            // pressed-outside use the normal pen.
            if (State != ButtonState.Normal)
            {
                gr.DrawRectangle(State == ButtonState.Pressed ? SumoSettings.ButtonColors.Pen_Pressed : SumoSettings.ButtonColors.Pen_Normal, 0, 0, Width - 1, Height - 1);
            }
        }

        #endregion

        #region Mouse Handling

        private void SimulateButton_MouseEnter(object sender, EventArgs e)
        {
            if (State == ButtonState.Normal)
            {
                State = ButtonState.Hover;
                this.BackColor = SumoSettings.ButtonColors.Col_Hover;
                // The timer is restarted only when there is tooltip text, so the delay counts from
                // the latest entry.
                if (!string.IsNullOrEmpty(this.Tooltip))
                {
                    _tm.Stop();
                    _tm.Start();
                }
            }
        }

        private void SimulateButton_MouseLeave(object sender, EventArgs e)
        {
            if (State == ButtonState.Hover)
            {
                // Stopping here keeps a pending tooltip from appearing after the cursor has gone;
                // only the hover state reaches this line.
                _tm.Stop();
                State = ButtonState.Normal;
                this.BackColor = SumoSettings.ButtonColors.Col_Normal;
            }
        }

        private void SimulateButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                State = ButtonState.Pressed;
                this.BackColor = SumoSettings.ButtonColors.Col_Pressed;
            }
        }

        private void SimulateButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Release always returns to the hover colour; a later MouseLeave brings back the
                // normal colour.
                State = ButtonState.Hover;
                this.BackColor = SumoSettings.ButtonColors.Col_Hover;
            }
        }

        private void SimulateButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.State == ButtonState.Pressed)
            {
                // The bounds include Width and Height. Moving outside while held switches to the
                // pressed-outside colour, and moving back restores the pressed colour.
                if (e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height)
                {
                    State = ButtonState.PressedLeft;
                    this.BackColor = SumoSettings.ButtonColors.Col_PressedLeft;
                }
                else
                    return;
            }
            else if (this.State == ButtonState.PressedLeft)
            {
                if (e.X >= 0 && e.Y >= 0 && e.X <= Width && e.Y <= Height)
                {
                    State = ButtonState.Pressed;
                    this.BackColor = SumoSettings.ButtonColors.Col_Pressed;
                }
                else
                    return;
            }
        }

        private void SimulateButton_EnabledChanged(object sender, EventArgs e)
        {
            if (this.Enabled)
            {
                State = ButtonState.Normal;
                this.BackColor = SumoSettings.ButtonColors.Col_Normal;
            }
            else
            {
                // Both branches reset State, so a disabled control never keeps a pressed or hover
                // border; only the colour differs.
                State = ButtonState.Normal;
                this.BackColor = Color.LightGray;
            }
        }

        #endregion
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
            this.SuspendLayout();
            //
            // SimulateButton
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(1);
            this.Name = "SimulateButton";
            this.Size = new System.Drawing.Size(150, 40);
            this.Load += new System.EventHandler(this.SimulateButton_Load);
            this.EnabledChanged += new System.EventHandler(this.SimulateButton_EnabledChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SimulateButton_Paint);
            this.MouseDown += new MouseEventHandler(this.SimulateButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.SimulateButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.SimulateButton_MouseLeave);
            this.MouseMove += new MouseEventHandler(this.SimulateButton_MouseMove);
            this.MouseUp += new MouseEventHandler(this.SimulateButton_MouseUp);
            this.ResumeLayout(false);

        }
    }
}
