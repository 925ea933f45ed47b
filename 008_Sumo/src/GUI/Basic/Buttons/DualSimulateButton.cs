/*
 * Draws and drives a two-part toggle whose left and right halves each show an icon and a label,
 * with the selected half held in LeftPressed. Text carries both labels, separated by '|'. The
 * mouse handlers track which half is under the cursor in mouseleft and the press state in State,
 * and repaint when either changes. On a left-button release, mouseleft is copied into LeftPressed.
 * The Paint handler reads these three values to shade the selected half, highlight the other half
 * when hovered, and lay out the icons and labels.
 */
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    class DualSimulateButton : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Press states shared by the mouse handlers and the painter; PressedLeft means the button
        /// went down inside the control and the cursor has since moved outside it.
        /// </summary>
        public enum ButtonState
        {
            Normal,
            Pressed,
            PressedLeft,
            Hover
        }

        public ButtonState State { get; private set; }
        /// <summary>
        /// True when the left half is the selected one; it is set on a left-button release and read
        /// on every paint. Setting it directly does not repaint by itself.
        /// </summary>
        public bool LeftPressed { get; set; }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override string Text {
            get {
                return base.Text;
            }
            set {
                // Both labels are taken from Text, so a new value is repainted straight away.
                base.Text = value;
                Invalidate();
            }
        }
        public Image LeftIcon { get; set; }
        public Image RightIcon { get; set; }
        /// <summary>
        /// Whether the cursor was last seen over the left half (x below Width / 2); it starts true,
        /// so the left half counts as hovered before any mouse move.
        /// </summary>
        private bool mouseleft = true;

        public DualSimulateButton ()
        {
            DoubleBuffered = true;
            this.State = ButtonState.Normal;
            this.BackColor = SumoSettings.ButtonColors.Col_Normal;
            this.LeftPressed = false;
            InitializeComponent();
        }

        /// <summary>
        /// Scales the icon to fit a square 80% of the control height and centres it in the
        /// Height-wide square that starts at xoffset, so each half reserves its first Height pixels
        /// for its icon. A null icon draws nothing.
        /// </summary>
        void DrawIcon(Graphics gr, Image icon, float xoffset)
        {
            if (icon == null)
                return;

            float cmax = Height * 0.8f;
            float cmid = Height * 0.5f;
            var ratio = Support.Conversion.DConv.ScaleItemToBox((float)icon.Width, icon.Height, cmax, cmax);
            var ratiow = icon.Width * ratio;
            var ratioh = icon.Height * ratio;
            var img = Support.DataManipulation.ImageCache.GetBitmap("SimulateButton", icon, ratiow, ratioh);
            gr.DrawImage(img, xoffset + cmid - ratiow / 2, cmid - ratioh / 2);
        }

        #region Painting Functions

        void SimulateButton_Paint(object sender, PaintEventArgs e)
        {
            var gr = e.Graphics;
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            gr.TextRenderingHint = TextRenderingHint.AntiAlias;

            var sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;

            // Without a separator the split below would give a single label and lst[1] would not
            // exist, so a fixed pair of labels is put in place first.
            if (!this.Text.Contains('|'))
            {
                this.Text = "set|both";
            }
            // Splits on '|' into the left and right labels; only the first two parts are drawn.
            var lst = Text.Split("|".ToArray());

            if (this.Enabled)
                gr.FillRectangle(SumoSettings.ButtonColors.Br_Normal, 0, 0, Width + 1, Height + 1);
            else
            {
                // Recolours the shared common brush to light gray before using it as the disabled
                // background.
                SumoSettings.CommonColors.Common_Brush.Color = Color.LightGray;
                gr.FillRectangle(SumoSettings.CommonColors.Common_Brush, 0, 0, Width + 1, Height + 1);
            }

            // The hovered half gets state shading only when it is not the selected half; over the
            // selected half this block is skipped, because that half is drawn below anyway.
            if (mouseleft != LeftPressed)
            {
                Brush brush = null;
                switch (State)
                {
                    case ButtonState.Hover:
                        brush = SumoSettings.ButtonColors.Br_Hover;
                        break;
                    case ButtonState.Pressed:
                        brush = SumoSettings.ButtonColors.Br_Pressed;
                        break;
                    case ButtonState.PressedLeft:
                        brush = SumoSettings.ButtonColors.Br_PressedLeft;
                        break;
                    default:
                        brush = SumoSettings.ButtonColors.Br_Normal;
                        break;
                }

                // The left half starts at 0 and the right half at Width / 2; with Width 150 that
                // is 0 or 75, each 75 pixels wide.
                var hlfpos = mouseleft ? 0 : Width/2;
                gr.FillRectangle(brush, hlfpos, 0, Width/2, Height);

                // Outlines the hovered half with the pressed pen while the button is held, and
                // with the normal pen for hover or pressed-outside.
                if (State != ButtonState.Normal)
                {
                    if(State == ButtonState.Pressed)
                        gr.DrawRectangle(SumoSettings.ButtonColors.Pen_Pressed, hlfpos, 0, Width/2 - 1, Height - 1);
                    else
                        gr.DrawRectangle(SumoSettings.ButtonColors.Pen_Normal, hlfpos, 0, Width/2 - 1, Height - 1);
                }
            }

            // The selected half is always filled and outlined after the hover shading, so it stays
            // on top whatever the hover state.
            var pos = LeftPressed ? 0 : Width / 2;
            gr.FillRectangle(SumoSettings.ButtonColors.Br_PressedLeft, pos, 0, Width / 2, Height);
            gr.DrawRectangle(SumoSettings.ButtonColors.Pen_Pressed, pos, 0, Width / 2 - 1, Height - 1);
            DrawIcon(gr, LeftIcon, 0);
            DrawIcon(gr, RightIcon, Width / 2);

            // Each label starts after its half's icon square: with Width 150 and Height 40 the
            // left text box is x 40, width 35, and the right one is x 115, width 35.
            var textRect = new RectangleF(Height, 0, Width / 2 - Height, Height);
            gr.DrawString(lst[0], Font, SumoSettings.CommonColors.Br_Black, textRect, sf);

            textRect = new RectangleF(Height + Width / 2, 0, Width / 2 - Height, Height);
            gr.DrawString(lst[1], Font, SumoSettings.CommonColors.Br_Black, textRect, sf);
        }

        #endregion

        #region Event Handlers

        private void SimulateButton_MouseEnter(object sender, System.EventArgs e)
        {
            // Only an idle button turns to hover, so entering during a press keeps the press
            // state.
            if (State == ButtonState.Normal)
            {
                State = ButtonState.Hover;
                this.Refresh();
            }
        }

        private void SimulateButton_MouseLeave(object sender, System.EventArgs e)
        {
            if (State == ButtonState.Hover)
            {
                State = ButtonState.Normal;
                this.Refresh();
            }
        }

        /// <summary>
        /// Left button only; the chosen half is not committed until release.
        /// </summary>
        private void SimulateButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                State = ButtonState.Pressed;
                this.Refresh();
            }
        }

        private void SimulateButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The half under the cursor at release becomes the selection, decided by the x
                // position alone.
                LeftPressed = mouseleft;

                State = ButtonState.Hover;
                this.Refresh();
            }
        }

        private void SimulateButton_MouseMove(object sender, MouseEventArgs e)
        {
            var ol_mouseleft = mouseleft;
            // Updated on every move, even while pressed, so MouseUp sees the current half.
            mouseleft = (e.X < Width / 2);

            if (this.State == ButtonState.Pressed)
            {
                // The bounds include Width and Height. Leaving them while held switches to
                // PressedLeft, which selects the pressed-outside brush and the normal pen in
                // Paint.
                if (e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height)
                {
                    State = ButtonState.PressedLeft;
                    this.Refresh();
                }
                else
                    return;
            }
            else if (this.State == ButtonState.PressedLeft)
            {
                if (e.X >= 0 && e.Y >= 0 && e.X <= Width && e.Y <= Height)
                {
                    State = ButtonState.Pressed;
                    this.Refresh();
                }
                else
                    return;
            }
            else
            {
                // When not pressed, repaints only when the cursor crosses the midline, since that
                // moves the hover highlight.
                if (ol_mouseleft != mouseleft)
                    this.Refresh();
            }
        }

        private void SimulateButton_EnabledChanged(object sender, System.EventArgs e)
        {
            // Only re-enabling resets the state; the disabled look comes from Paint checking
            // Enabled.
            if (this.Enabled)
            {
                State = ButtonState.Normal;
                this.Refresh();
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
